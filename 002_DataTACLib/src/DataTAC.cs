/*
 * Keeps a cached view of a control board's Modbus holding registers and turns it into typed
 * readings and setpoint writes for the rest of the program. LoadDoc reads Config.xml to choose
 * RTU, TCP/IP or a SIM mode, where an in-memory register map loaded from par.bin replaces the
 * link; StartComCB then builds the Modbus object and hooks its events. Reads are asynchronous:
 * request methods ask for register blocks, the Modbus layer caches the replies, and ReadDoneEvent
 * clears their timeouts and asks for the next block that GetNextGroupRegToRead picks from the
 * ReadGroupXX flags. Every getter only looks in that cache, through GetRegisterValueReceived.
 * Writes go straight out through WriteValueToCB or into a queue that WriteRegistersAsynchronous
 * drains, WriteDoneEvent confirms and CheckWriteModbusTimeout retries; in slave mode they are
 * collected into a table that the board reads instead. ComputeExpression evaluates text formulas
 * whose #terms are register values or internal parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Threading;

using ModbusLib;
using System.Xml;
using System.Diagnostics;
using VersionTAC;

namespace DataTACLib
{
    /// <summary>
    /// All register access uses the slave address in m_sModbusAddress, converted with
    /// Convert.ToUInt16 on each call, and passes !MODBUS_MASTER as the from-master flag of the
    /// cache lookup, so the same getters serve both master polling and slave tables. The
    /// DispatcherTimer field ties its Tick to the dispatcher of the thread that constructs the
    /// object.
    /// </summary>
    public class DataTAC
    {
        /// <summary>
        /// GetLanguageCB casts the raw value of register 40420 to this enum, so member order is the
        /// board's numbering: EN is 0 and each next member is one higher; a value past IT still
        /// casts, to an unnamed member.
        /// </summary>
        public enum LANGUAGE_CB
        {
            EN = 0,
            FR,
            DE,
            NL,
            SW,
            DK,
            NO,
            PO, //Spain
            IT,
        };

        /// <summary>
        /// GetTypeCB picks a member from the CID read at start-up; UNDEFINED covers any CID it does
        /// not list, including -1 before the CID has arrived.
        /// </summary>
        public enum TYPE_CB
        {
            UNDEFINED = 0,
            TAC5_DR,
            TAC5_DM,
            TAC5_DG,
            TAC5_DT,
            TAC6,
        }

        /// <summary>
        /// Sentinel shared by ComputeExpression and ComputeOperand to mark a failed evaluation;
        /// their loops compare against it, so a sub-result that happens to equal UInt32.MaxValue is
        /// handled as a failure too.
        /// </summary>
        protected static double EXP_ERROR_CODE = UInt32.MaxValue;
        /// <summary>
        /// ReadRegistersAsynchronous polls groups only while FactoryResetDone is DONE; FactoryRest
        /// and ResetReadingInfo move it back to DOING. The field starts as NOT_DONE, so group
        /// polling stays off until DONE is set through the public property.
        /// </summary>
        public enum FACTORY_RESET
        {
            NOT_DONE = 0,
            DOING,
            DONE,
        }
        protected FACTORY_RESET m_bFactoryResetDone;
        // Config
        protected String m_sDirApp = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
        /// <summary>
        /// Kept after LoadDoc so the parsed Config.xml stays available; it is replaced on each load
        /// of an existing file.
        /// </summary>
        protected XmlDocument m_docConfig;
        /// <summary>
        /// Backing value of RX; GetInfoFeedback sets it true when register 40027 reads 1.
        /// </summary>
        protected Boolean m_bRX;
        /// <summary>
        /// Backing value of BW; GetInfoFeedback sets it true when register 40026 reads 1, and
        /// GetFlowUnit then also looks at register 40031.
        /// </summary>
        protected Boolean m_bBW;
        /// <summary>
        /// Created by LoadDoc for a non-SIM ComType and again by StartComCB; in SIM mode nothing
        /// here creates it, so it can be null, which most paths check before use. Event handlers
        /// are detached from the old instance before each replacement so it no longer calls back
        /// into this object.
        /// </summary>
        public Modbus m_modbus;
        /// <summary>
        /// Set by LoadDoc from ComType, or to TCPIP when HostAddress or HostPort is met while it is
        /// still undefined, else RTU; StartComCB creates the Modbus object of this type.
        /// </summary>
        private Modbus.ModbusType m_modbusType;
        /// <summary>
        /// True: this program polls the board as master. False: the board is master and reads a
        /// register table built by ReadModbusRegisters, while WriteValueToCB puts writes into that
        /// table. Getters pass the negation as the from-master flag of the cached-value lookup.
        /// </summary>
        public bool MODBUS_MASTER { get; set; }

        // Registers interest to save, setted from len in doc 'm_docConfig'. The map add index of register for easy access after read modbus
        protected List<ushort> m_arRegToSave;
        /// <summary>
        /// Parallel to m_arRegToSaveEnd: entry k is the first register of the k-th contiguous run
        /// that BuildRegistersListToSave builds from m_arRegToSave.
        /// </summary>
        protected List<ushort> m_arRegToSaveStart;
        /// <summary>
        /// Last register of each run, already including the high word when the run ends on a 32-bit
        /// entry.
        /// </summary>
        protected List<ushort> m_arRegToSaveEnd;
        /// <summary>
        /// Description per saved register from the Desc attribute; SaveRegisters looks up every
        /// register it writes, so each Num in Config.xml needs a Desc.
        /// </summary>
        protected Dictionary<ushort, String> m_mapRegisterToDesc;
        /// <summary>
        /// A key here marks a register as the low word of a 32-bit value (attribute Type_32); only
        /// the presence of the key is used, the stored 1 is never read.
        /// </summary>
        protected Dictionary<ushort, ushort> m_mapRegisterToType;
        // Slave write buffer
        private List<ushort> m_arRegsNumWriteToMaster = new List<ushort>();
        /// <summary>
        /// With the list above, the pending slave-mode writes as parallel register/value lists; a
        /// 32-bit write adds the low word and then the high word at the next index.
        /// ReadModbusRegisters hands both lists to BuildTableSlave and then clears them.
        /// </summary>
        private List<ushort> m_arRegsValWriteToMaster = new List<ushort>();
        // Master Read buffer
        private Dictionary<int, int> m_mapRegistersAskedToMaster = new Dictionary<int, int>();

        /// <summary>
        /// Enabled when ReadModbusRegisters builds a slave table; timerWaitMaster_Tick disables it
        /// after one 2-second interval, and modbus_ComExceptionEvent disables it on a master write
        /// error.
        /// </summary>
        private DispatcherTimer m_timerWaitMaster = new DispatcherTimer();

        /// <summary>
        /// SetRecTypeCB writes it to 40600 when called without an argument, and GetRecTypeFeedback
        /// compares the board's 40020/40021 value with it; -1 means not set.
        /// </summary>
        protected Int32 m_nRecCID_PS = -1; // <= This parameter set rectangular type for commissioning (used ointernally only with bypass simulation)

        /// <summary>
        /// Default RTU settings; LoadDoc overwrites them from the Port, Baudrate and Parity
        /// attributes, and StartComCB converts the baud rate with Convert.ToInt32, so it must be
        /// numeric.
        /// </summary>
        public String m_sPortRTU = "COM1";
        public String m_sSpeedRTU = "9600";
        public String m_sParityRTU = "NONE";

        /// <summary>
        /// Default TCP/IP target; HostAddress and HostPort in Config.xml replace these.
        /// </summary>
        public String m_sHost = "192.168.0.2";
        public String m_sHostPort = "502";

        /// <summary>
        /// Slave address as text; nearly every method converts it with Convert.ToUInt16, so a
        /// non-numeric or out-of-range value makes those calls throw.
        /// </summary>
        public String m_sModbusAddress = "1";
        /// <summary>
        /// Value passed to VersionTAC.LookForVH by IsValidVH.
        /// </summary>
        protected String m_sFileSN = "";

        //For reading
        protected Int16 m_nCIDFromBoard = -1;
        /// <summary>
        /// Holds the version, boot and SN fields filled by HasValidGeneralDataFromBoardAsynchronous
        /// and GetVersionCB; a negative field means not read yet. Reset(false) replaces the whole
        /// object.
        /// </summary>
        public VersionTAC.VersionTAC m_versionTAC = new VersionTAC.VersionTAC();

        /// <summary>
        /// Time a read or write request was first sent, per register; CheckReadModbusTimeout and
        /// CheckWriteModbusTimeout compare these with the clock, and ReadDoneEvent and
        /// WriteDoneEvent remove entries when the answer comes.
        /// </summary>
        protected Dictionary<ushort, DateTime> m_mapRegisterToTimeRead = new Dictionary<ushort, DateTime>();
        protected Dictionary<ushort, DateTime> m_mapRegisterToTimeWrite = new Dictionary<ushort, DateTime>();
        /// <summary>
        /// Retry counts per register for the same checks; an entry is removed when the register
        /// answers, when a new read command starts its own timeout, or when the retries are used
        /// up.
        /// </summary>
        protected Dictionary<ushort, short> m_mapRegisterToRetryRead = new Dictionary<ushort, short>();
        protected Dictionary<ushort, short> m_mapRegisterToRetryWrite = new Dictionary<ushort, short>();

        /// <summary>
        /// Write queue used by WriteValueToControlBoard, as parallel lists with a shared index; a
        /// 32-bit value takes two entries, the low word at the register and the high word at
        /// register+1. An entry leaves the queue only when WriteDoneEvent confirms it,
        /// CheckWriteModbusTimeout gives up on it, or slave mode flushes it.
        /// </summary>
        protected List<ushort> m_arRegistersToWrite = new List<ushort>();
        protected List<Int32> m_arValuesToWrite = new List<Int32>();

        /// <summary>
        /// Next case of GetNextGroupRegToRead: -1 before the first reset, 0 after a reset or wrap,
        /// and k+1 after case k was taken. ReadModbusRegisters tracks read timeouts only while it
        /// is above 0.
        /// </summary>
        protected Int16 m_nIndexGroupToRead = -1;
        /// <summary>
        /// Register whose arrival marks the polling cycle complete; GetNextGroupRegToRead sets it
        /// to 43004 whenever it takes a case, and ReadDoneEvent compares arrivals with it.
        /// </summary>
        protected ushort m_nLastRegisterPolled = 0;
        /// <summary>
        /// Exposed as ALL_REGISTERD_POLLED; cleared by the reset paths and set once
        /// m_nLastRegisterPolled is seen in the cache or in a read answer.
        /// </summary>
        protected Boolean m_bAllRegistersLogged = false;
        /// <summary>
        /// One flag per register group, set by the matching ReadGroupXX method.
        /// GetNextGroupRegToRead returns the group's blocks while its flag is set and clears the
        /// flag when it hands out the group's last block, so each request reads the group once.
        /// </summary>
        private Boolean m_bReadGroupST = false;
        private Boolean m_bReadGroupIO = false;
        private Boolean m_bReadGroupCL = false;
        private Boolean m_bReadGroupBS = false;
        private Boolean m_bReadGroupAS = false;
        private Boolean m_bReadGroupTS = false;
        private Boolean m_bReadGroupSL = false;
        private Boolean m_bReadGroupSM = false;
        private Boolean m_bReadGroupPS = false;
        private Boolean m_bReadGroupAP = false;

        /// <summary>
        /// Time slot and day chosen by ReadGroupTS; when both are 0 or more the TS group reads only
        /// that slot's 10 registers instead of the whole schedule.
        /// </summary>
        private Int16 m_nReadIndexTS = -1;
        private Int16 m_nReadIndexDay = -1;

        /// <summary>
        /// Read from register 40101 by GetInfoFeedback; GetMeasuredUnitFactorConversion uses it as
        /// the 100 % base for flow values in SIM mode.
        /// </summary>
        private Int16 m_nMaxAirflow = -1;

        // For simu mode
        private Dictionary<ushort, ushort> m_mapRegisterToValueSim = new Dictionary<ushort, ushort>();
        /// <summary>
        /// Starts true, so before LoadDoc every getter reads the empty simulation map and gets 0;
        /// LoadDoc clears it except for ComType SIM. While it is true no Modbus traffic happens and
        /// writes go to the map.
        /// </summary>
        private Boolean m_bSimMode = true;

        /// <summary>
        /// Named values set through the internal-value methods; ComputeExpression resolves a #term
        /// from here before it tries a register, so an id that is also a register number takes the
        /// stored text.
        /// </summary>
        protected Dictionary<string, string> m_mapInternalParameters = new Dictionary<string, string>();

        /// <summary>
        /// The directory comes from the assembly CodeBase; the "file:\" prefix (or "file:" under
        /// Mono) is removed so it can be used as a file system path.
        /// </summary>
        public DataTAC()
        {
            // Example: a directory of "file:\C:\App" becomes "C:\App" (6 characters removed); one
            // that starts with "file:" but not "file:\" loses 5.
            if (m_sDirApp.IndexOf("file:") == 0)
                m_sDirApp = m_sDirApp.Remove(0, m_sDirApp.IndexOf("file:\\") == 0 ? 6 : 5);

            // Master mode is the default until StartComCB is called with false.
            MODBUS_MASTER = true;
            m_timerWaitMaster.Tick += new EventHandler(timerWaitMaster_Tick);
            // The tick handler only turns the timer off, so each enable lasts one 2-second
            // interval.
            m_timerWaitMaster.Interval = new TimeSpan(0, 0, 2);

            // Sets every version and SN field to -1 and clears cached values and slave buffers, so
            // the board identity must be read again before polling starts.
            Reset(false);
        }

        public void Bootload()
        {
            // Communication is ended first so the serial port is free for the external loader;
            // read/write tracking and the write queue are cleared with it.
            EndCom();
            Process p = new Process();
            ProcessStartInfo info = new ProcessStartInfo();
            info.WorkingDirectory = m_sDirApp;
            // The loader name gets a _TAC6 suffix when the CID maps to TAC6, and it runs from the
            // application folder. Its arguments always use 9600 baud whatever m_sSpeedRTU holds,
            // and pass the EEPROM file with -x except for CID 26006.
            info.FileName = "Modloader" + (GetTypeCB() == TYPE_CB.TAC6 ? "_TAC6" : "");

            //Create our Process to start.
            if (m_nCIDFromBoard != 26006)
                info.Arguments = String.Format(" serial {0} 9600 {1} -p {2} -x {3}", m_sPortRTU, m_sModbusAddress, m_versionTAC.FILE_APP_NAME, m_versionTAC.FILE_EEPROM_NAME);
            else
                info.Arguments = String.Format(" serial {0} 9600 {1} -p {2}", m_sPortRTU, m_sModbusAddress, m_versionTAC.FILE_APP_NAME);

            p.StartInfo = info;
            p.Start();

            // WaitForExit blocks the calling thread until the loader ends; communication is not
            // restarted here, so StartComCB has to be called again afterwards.
            p.WaitForExit();  
        }

        /// <summary>
        /// Copies source into target recursively, creating target and every subfolder and
        /// overwriting files of the same name; each copied file is logged to the console.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // CreateDirectory does nothing when the folder already exists, so repeated copies into
            // the same target work.
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
                fi.CopyTo(System.IO.Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Loads Config.xml from the application folder; the Boolean result of LoadDoc is dropped,
        /// so a missing file gives no sign here.
        /// </summary>
        public void LoadConfig()
        {
            LoadDoc(m_sDirApp + @"\Config.xml");
        }

        /// <summary>
        /// The register lists are reset before the existence check, so a missing file leaves them
        /// empty and returns false without touching the transport. The file is applied only when it
        /// has exactly one Config element; otherwise true is returned with nothing applied.
        /// XmlDocument.Load throws on malformed XML and Convert.ToUInt16 throws on a bad Num.
        /// </summary>
        public virtual Boolean LoadDoc(String sFile)
        {
            m_arRegToSave = new List<ushort>();
            m_mapRegisterToDesc = new Dictionary<ushort, string>();
            m_mapRegisterToType = new Dictionary<ushort, ushort>();

            if (!File.Exists(sFile))
                return false;

            m_docConfig = new XmlDocument();

            m_docConfig.Load(sFile);
            XmlNodeList xmlNodeAll = m_docConfig.GetElementsByTagName("Config");
            XmlNode xmlNodeRoot = null;

            // Config part
            if (xmlNodeAll.Count == 1)
            {
                xmlNodeRoot = xmlNodeAll.Item(0);
                // Attributes are applied in document order: HostAddress or HostPort chooses TCP/IP
                // only while no type is set yet, so a ComType that comes later still overrides it.
                for (int i = 0; xmlNodeRoot != null && i < xmlNodeRoot.Attributes.Count; i++)
                {
                    if (xmlNodeAll.Item(0).Attributes[i].Name == "ComType")
                    {
                        if (xmlNodeAll.Item(0).Attributes[i].Value == "TCP/IP")
                            m_modbusType = Modbus.ModbusType.TCPIP;
                        else if (xmlNodeAll.Item(0).Attributes[i].Value == "RTU")
                            m_modbusType = Modbus.ModbusType.RTU;
                        else if (xmlNodeAll.Item(0).Attributes[i].Value == "SIM")
                            m_modbusType = Modbus.ModbusType.SIM;
                    }
                    else if (xmlNodeAll.Item(0).Attributes[i].Name == "Port")
                        m_sPortRTU = xmlNodeAll.Item(0).Attributes[i].Value;
                    else if (xmlNodeAll.Item(0).Attributes[i].Name == "Baudrate")
                        m_sSpeedRTU = xmlNodeAll.Item(0).Attributes[i].Value;
                    else if (xmlNodeAll.Item(0).Attributes[i].Name == "Parity")
                        m_sParityRTU = xmlNodeAll.Item(0).Attributes[i].Value;
                    else if (xmlNodeAll.Item(0).Attributes[i].Name == "HostAddress")
                    {
                        m_sHost = xmlNodeAll.Item(0).Attributes[i].Value;
                        if (m_modbusType == Modbus.ModbusType.UNDEFINED)
                            m_modbusType = Modbus.ModbusType.TCPIP;
                    }
                    else if (xmlNodeAll.Item(0).Attributes[i].Name == "HostPort")
                    {
                        m_sHostPort = xmlNodeAll.Item(0).Attributes[i].Value;
                        if (m_modbusType == Modbus.ModbusType.UNDEFINED)
                            m_modbusType = Modbus.ModbusType.TCPIP;
                    }
                    else if (xmlNodeAll.Item(0).Attributes[i].Name == "Address")
                        m_sModbusAddress = xmlNodeAll.Item(0).Attributes[i].Value;
                }

                // No ComType and no host attribute: RTU.
                if (m_modbusType == Modbus.ModbusType.UNDEFINED)
                    m_modbusType = Modbus.ModbusType.RTU;

                // Handlers are removed from the previous instance so a reload does not leave it
                // raising events into this object.
                if (m_modbus != null)
                {
                    m_modbus.m_modbusEventHandler.RaiseComWriteMultiFromMasterEvent -= new EventHandler<ComWriteMultiFromMasterEventArgs>(modbus_ComWriteMultiFromMasterEventArgs);
                    m_modbus.m_modbusEventHandler.RaiseComExceptionEvent -= new EventHandler<ComExceptionEventArgs>(modbus_ComExceptionEvent);
                }

                // SIM mode loads the register map from par.bin and creates no Modbus object, so an
                // instance made by an earlier load stays in m_modbus. LoadParSim opens the file
                // with FileMode.Open, which throws when par.bin is missing.
                m_bSimMode = false;
                if (m_modbusType == Modbus.ModbusType.SIM)
                {
                    m_bSimMode = true;
                    m_mapRegisterToValueSim.Clear();
                    LoadParSim(m_sDirApp + @"\par.bin");
                }
                else
                {
                    m_modbus = Modbus.CreateModbus(m_modbusType);
                    m_modbus.SetOffsetAddress(40001);
                    m_modbus.m_modbusEventHandler.RaiseComWriteMultiFromMasterEvent += new EventHandler<ComWriteMultiFromMasterEventArgs>(modbus_ComWriteMultiFromMasterEventArgs);
                    m_modbus.m_modbusEventHandler.RaiseComExceptionEvent += new EventHandler<ComExceptionEventArgs>(modbus_ComExceptionEvent);
                }

                // Each child of RegistersToSave adds one register. Desc and Type_32 attach to the
                // last Num added, so Num must come first in each element, and a repeated Num makes
                // the dictionary Add throw.
                xmlNodeAll = m_docConfig.GetElementsByTagName("RegistersToSave");
                xmlNodeRoot = null;

                if (xmlNodeAll.Count == 1)
                {
                    xmlNodeRoot = xmlNodeAll.Item(0);

                    for (int i = 0; xmlNodeRoot != null && i < xmlNodeRoot.ChildNodes.Count; i++)
                    {
                        XmlNode curDevice = xmlNodeRoot.ChildNodes.Item(i);

                        // Comments, text nodes and elements without attributes are skipped.
                        if (curDevice == null || curDevice.Attributes == null || curDevice.Attributes.Count == 0)
                            continue;

                        for (int j = 0; curDevice != null && j < curDevice.Attributes.Count; j++)
                        {
                            if (curDevice.Attributes[j].Name == "Num")
                                m_arRegToSave.Add(Convert.ToUInt16(curDevice.Attributes[j].Value));
                            else if (curDevice.Attributes[j].Name == "Desc")
                                m_mapRegisterToDesc.Add(m_arRegToSave[m_arRegToSave.Count - 1], curDevice.Attributes[j].Value);
                            else if (curDevice.Attributes[j].Name == "Type_32")
                                m_mapRegisterToType.Add(m_arRegToSave[m_arRegToSave.Count - 1], 1);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads and decodes the board identity in steps, one request per call. While the CID is
        /// unknown it asks for whichever of the blocks 40003-40009, 48004-48006 and 49154-49157 is
        /// not cached yet and returns false; once all three are cached it decodes CID, application
        /// and boot versions and the four SN words. After the CID is positive the block is skipped
        /// and the result comes from the stored fields with bRes still true.
        /// </summary>
        public Boolean HasValidGeneralDataFromBoardAsynchronous()
        {
            Boolean bRes = true;
            if (m_nCIDFromBoard < 0)
            {
                Int16 nValue = 0;
                Int16 nValue2 = 0;

                // While more than one write is queued no read is requested, but the decoding below
                // still runs on whatever is cached.
                if (!WritingRegister()) // check that we are not waiting to write something
                { // read register that we have all information to start : CID, version APP, version BOOT and Serial Number
                    // The request covers 40003 to 40009 (start 40003, count 7); the next checks
                    // run only once it is answered, so the blocks are asked for one call at a
                    // time.
                    if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40009, ref nValue, !MODBUS_MASTER)) // Check this reg because it is the last read by CB
                    {
                        ReadModbusRegisters(Convert.ToUInt16(m_sModbusAddress), 40003, 7);
                        return false;
                    }

                    // Start 48004, count 3: registers 48004 to 48006.
                    if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 48006, ref nValue2, !MODBUS_MASTER)) // Check this reg because it is the last read by CB, for boot version
                    {
                        ReadModbusRegisters(Convert.ToUInt16(m_sModbusAddress), 48004, 3);
                        return false;
                    }

                    // Start 49154, count 4: the four SN words 49154 to 49157.
                    if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 49157, ref nValue2, !MODBUS_MASTER)) // Check this reg because it is the last of the serial number
                    {
                        ReadModbusRegisters(Convert.ToUInt16(m_sModbusAddress), 49154, 4);
                        return false;
                    }
                }

                // nValue16 is set to -2 before each read, but GetRegisterValueReceived zeroes its
                // output first, so a missing register stores 0 in the field, not -2.
                Int16 nValue16 = -2;

                if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40003, ref m_nCIDFromBoard, !MODBUS_MASTER))
                    m_nCIDFromBoard = -1; // not arrived yet: asked for again on the next call

                // In SIM, Simulation board does not have CID, we put common CID : App15.40
                if (m_nCIDFromBoard == 0 && m_bSimMode)
                    m_nCIDFromBoard = 26006;

                nValue16 = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40005, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.VER_MAJ = nValue16;

                nValue16 = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40006, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.VER_MIN = nValue16;

                nValue16 = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40007, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.VER_REV = nValue16;

                nValue16 = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40009, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.VER_BUILD = nValue16;

                nValue16 = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 48004, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.BOOT_MAJ = nValue16;

                nValue16 = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 48005, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.BOOT_MIN = nValue16;

                nValue16 = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 48006, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.BOOT_REV = nValue16;

                nValue16 = -2;
                // Only the four SN reads feed bRes; missing version or boot registers leave 0 in
                // their fields without failing the call.
                bRes &= GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 49154, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.SN1 = nValue16;

                nValue16 = -2;
                bRes &= GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 49155, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.SN2 = nValue16;

                nValue16 = -2;
                bRes &= GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 49156, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.SN3 = nValue16;

                nValue16 = -2;
                bRes &= GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 49157, ref nValue16, !MODBUS_MASTER);
                m_versionTAC.SN4 = nValue16;
            }

            // There is still no data from board
            return (m_nCIDFromBoard > 0
                && m_versionTAC.VER_MAJ >= 0 && m_versionTAC.VER_MIN >= 0 && m_versionTAC.VER_REV >= 0 && m_versionTAC.VER_BUILD >= 0) && bRes;
        }

        /// <summary>
        /// True when no SN word is positive, which includes the -1 left by Reset before anything
        /// was read.
        /// </summary>
        public bool IsBoardSNNull()
        {
            return m_versionTAC.SN1 <= 0 && m_versionTAC.SN2 <= 0 && m_versionTAC.SN3 <= 0 && m_versionTAC.SN4 <= 0;
        }

        /// <summary>
        /// Stores the lookup result in m_versionTAC.VH as a side effect; an empty string or "0.0"
        /// counts as not valid.
        /// </summary>
        public bool IsValidVH(String sBoardSN)
        {
            m_versionTAC.VH = m_versionTAC.LookForVH(m_sFileSN, sBoardSN, 2);

            return m_versionTAC.VH != "" && m_versionTAC.VH != "0.0";
        }

        /// <summary>
        /// Sends the four SN words through WriteValueToCB, not the queue: as master each is written
        /// at once without timeout tracking, as slave they wait in the table buffer, and in SIM
        /// mode they go into the map.
        /// </summary>
        public void WriteToBoardSN()
        {
            WriteValueToCB(m_versionTAC.SN1, 49154, false);
            WriteValueToCB(m_versionTAC.SN2, 49155, false);
            WriteValueToCB(m_versionTAC.SN3, 49156, false);
            WriteValueToCB(m_versionTAC.SN4, 49157, false);
        }

        /// <summary>
        /// Returned by GetComfortMode, where FREECOOLING and FREE_COOLING come from different
        /// register combinations.
        /// </summary>
        public enum VALUE_COMFORT
        {
            OFF = 0,
            HEATING,
            COOLING,
            FREECOOLING,
            FREE_COOLING,
        };

        /// <summary>
        /// All three registers must be cached, else OFF. Heating wins when bit 8 of 40168 is set or
        /// 40098 is 1. Otherwise bit 10 of 40168 or 40098 equal to 2 gives COOLING with the bypass
        /// output 40084 at 0 and FREE_COOLING with it non-zero, while neither of these with the
        /// bypass non-zero gives FREECOOLING. Example: 40168 = 0x0400, 40098 = 0, 40084 = 0 gives
        /// COOLING; the same with 40084 = 1 gives FREE_COOLING.
        /// </summary>
        public VALUE_COMFORT GetComfortMode()
        {
            VALUE_COMFORT eComfortMode = VALUE_COMFORT.OFF;
            Int16 nData = 0;
            Int16 nData2 = 0;
            Int16 nData3 = 0;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40098, ref nData2, !MODBUS_MASTER)/* comfort HEAT,COOL,Freecool_,Free_Cool_*/
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40168, ref nData, !MODBUS_MASTER) /*control coil : heat,cool,Freecool,Free_cool*/
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40084, ref nData3, !MODBUS_MASTER)/* output bypass*/)
                return eComfortMode;

            if (((nData >> 8) & 0X0001) == 1 || nData2 == 1)
                eComfortMode = VALUE_COMFORT.HEATING;
            else if (((((nData >> 10) & 0X0001) == 1) || nData2 == 2) && nData3 == 0)
                eComfortMode = VALUE_COMFORT.COOLING; 
            else if (!(((nData >> 10) & 0X0001) == 1) && nData2 != 2 && nData3!= 0)
                eComfortMode = VALUE_COMFORT.FREECOOLING;
            else if (((((nData >> 10) & 0X0001) == 1) || nData2 == 2) && nData3 != 0) 
                eComfortMode = VALUE_COMFORT.FREE_COOLING;

            return eComfortMode;
        }

        /// <summary>
        /// Returns true at once in SIM mode without creating a link. Otherwise it replaces
        /// m_modbus, re-attaching both event handlers, and opens it: RTU with port, baud and
        /// parity, TCP/IP with host and port. Initialize must return 1; any other return gives
        /// false and leaves the unopened object in m_modbus.
        /// </summary>
        public Boolean StartComCB(bool bModbusMaster = true)
        {
            if (m_bSimMode)
                return true;

            MODBUS_MASTER = bModbusMaster;

            if (m_modbus != null)
            {
                m_modbus.m_modbusEventHandler.RaiseComWriteMultiFromMasterEvent -= new EventHandler<ComWriteMultiFromMasterEventArgs>(modbus_ComWriteMultiFromMasterEventArgs);
                m_modbus.m_modbusEventHandler.RaiseComExceptionEvent -= new EventHandler<ComExceptionEventArgs>(modbus_ComExceptionEvent);
            }

            m_modbus = Modbus.CreateModbus(m_modbusType);
            m_modbus.SetOffsetAddress(40001);
            m_modbus.m_modbusEventHandler.RaiseComWriteMultiFromMasterEvent += new EventHandler<ComWriteMultiFromMasterEventArgs>(modbus_ComWriteMultiFromMasterEventArgs);
            m_modbus.m_modbusEventHandler.RaiseComExceptionEvent += new EventHandler<ComExceptionEventArgs>(modbus_ComExceptionEvent);

            ushort[] arSlaveAddress = null;
            // As slave the link answers only for this board's address, and cached values and
            // pending slave writes from an earlier session are discarded.
            if (!MODBUS_MASTER)
            {
                arSlaveAddress = new ushort[1];
                arSlaveAddress[0] = Convert.ToUInt16(m_sModbusAddress);
                m_modbus.ResetReceivedValues();
                m_arRegsValWriteToMaster.Clear();
                m_arRegsNumWriteToMaster.Clear();
            }
            if (m_modbus.m_modbusType == Modbus.ModbusType.RTU)
            {
                if (m_modbus.Initialize(m_sPortRTU, Convert.ToInt32(m_sSpeedRTU), m_sParityRTU, arSlaveAddress) != 1)
                    return false;
            }
            else if (m_modbus.m_modbusType == Modbus.ModbusType.TCPIP)
            {
                if (m_modbus.Initialize(m_sHost, Convert.ToInt32(m_sHostPort), true, null) != 1)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Requests 40005 to 40009 (count 5) unless several writes are queued, then decodes from
        /// the cache; replies arrive later, so the version fields update on a following call.
        /// </summary>
        public void ReadVersionCBAsynchronous()
        {
            if (!WritingRegister())
                ReadModbusRegisters(Convert.ToUInt16(m_sModbusAddress), 40005, 5);

            GetVersionCB();
        }
        
        /// <summary>
        /// Single read path for cached values. In SIM mode the value comes from the map, truncated
        /// to 16 bits, and the call always succeeds, a missing register giving 0. Otherwise it is
        /// false when there is no link or the Modbus layer has not cached the register. nValue is
        /// zeroed first, so every caller's preset such as -2 is replaced and a missing register
        /// reads as 0.
        /// </summary>
        private bool GetRegisterValueReceived(ushort nAddress, ushort nRegister, ref Int16 nValue, bool bFromMaster = false, bool bCheckWriting = false)
        {
            nValue = 0;

            if (m_bSimMode)
            {
                nValue = (Int16)GetSimValue(nRegister, false);
                return true;
            }

            if (m_modbus ==null || !m_modbus.GetRegisterValueReceived(nAddress, nRegister, ref nValue, bFromMaster, bCheckWriting))
                return false;

            return true;
        }

        /// <summary>
        /// Stops at the first register not cached, so fields before it are already updated while
        /// later ones keep their old values.
        /// </summary>
        public bool GetVersionCB()
        {
            Int16 nData = 0;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40005, ref nData, !MODBUS_MASTER))
                return false;
            m_versionTAC.VER_MAJ = nData;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40006, ref nData, !MODBUS_MASTER))
                return false;
            m_versionTAC.VER_MIN = nData;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40007, ref nData, !MODBUS_MASTER))
                return false;
            m_versionTAC.VER_REV = nData;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40009, ref nData, !MODBUS_MASTER))
                return false;
            m_versionTAC.VER_BUILD = nData;

            return true;
        }

        public enum TYPE_SENSOR
        {
            CO2 = 0,
            RH,
            VOC,
            dPa,
        }

        /// <summary>
        /// GetModbusComError maps these members in order to registers 40112 to 40116.
        /// </summary>
        public enum TYPE_SENSOR_MODBUS
        {
            AF = 0,
            CP1,
            CP2,
            CA1,
            CA2,
        }

        /// <summary>
        /// With bVersionInfoOnly only CID, application version and SN fields go back to -1; boot
        /// fields and communication state stay. A full reset then replaces m_versionTAC, so the -1
        /// values land on the discarded object and the new one keeps its own initial values; it
        /// also clears cached Modbus values and slave buffers.
        /// </summary>
        public virtual void Reset(Boolean bVersionInfoOnly)
        {
            m_nCIDFromBoard = -1;
            m_versionTAC.VER_MAJ = -1;
            m_versionTAC.VER_MIN = -1;
            m_versionTAC.VER_REV = -1;
            m_versionTAC.VER_BUILD = -1;

            m_versionTAC.SN1 = -1;
            m_versionTAC.SN2 = -1;
            m_versionTAC.SN3 = -1;
            m_versionTAC.SN4 = -1;

            if (bVersionInfoOnly)
                return;

            m_versionTAC = new VersionTAC.VersionTAC();

            if (m_modbus != null)
                m_modbus.ResetReceivedValues();
            m_arRegsValWriteToMaster.Clear();
            m_arRegsNumWriteToMaster.Clear();
        }

        /// <summary>
        /// Values 1 to 11 of register 40087 as read by GetControlType, which rejects any other
        /// value; the comment list below gives the same order.
        /// </summary>
        public enum CONTROLED_BY
        {
            ERROR = 1,
            FIREALARM,
            VIEWER,
            CBR,
            VIEWSCHED,
            MBSCHED,
            MB40201,
            BYPASS,
            BOOST,
            MB40204,
            KNX,
        }
        // 1: Error
        // 2: Fire alarm
        // 3: CB viewer
        // 4: CBR
        // 5: CB viewer schedule
        // 6:      MB schedule
        // 7: M40201
        // 8: bypass
        // 9: boost
        //10: MB40204
        //11: KNX
        
        public Boolean SetRecTypeCB(Int32 nRecType = -1)
        {
            // A negative argument falls back to m_nRecCID_PS. The type is queued as a 32-bit write
            // at 40600, so 40600 and 40601 both join the write queue; in SIM mode the parameter
            // file for the type is loaded instead. The result is always true.
            if (!m_bSimMode)
                WriteValueToControlBoard((nRecType < 0) ? m_nRecCID_PS : nRecType, 40600, true);
            else
                ReloadSimParDef((nRecType < 0) ? m_nRecCID_PS : nRecType);

            return true;
        }

        /// <summary>
        /// Queues 1 at 40251, then ResetReadingInfo stops group polling by setting FactoryResetDone
        /// to DOING; WriteDoneEvent runs ResetReadingInfo again when the board confirms 40251.
        /// </summary>
        public void FactoryRest()
        {
            WriteValueToControlBoard(1, 40251, false);

            ResetReadingInfo();
        }

        /// <summary>
        /// Reads the 32-bit type from 40020 (low) and 40021 (high) and compares it with
        /// m_nRecCID_PS; if either half is missing it requests both and returns false. Example: low
        /// 0x0010 and high 0x0001 give 0x10010 = 65552. A false result does not tell a mismatch
        /// from a value still on its way.
        /// </summary>
        public Boolean GetRecTypeFeedback()
        {
            Int16 nDataLow = -1;
            Int16 nDataHigh = -1;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40020, ref nDataLow, !MODBUS_MASTER)
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40021, ref nDataHigh, !MODBUS_MASTER))
            {
                ReadModbusRegisters(Convert.ToUInt16(m_sModbusAddress), 40020, 2);
                return false; // not arrived yet
            }

            // Both halves go through ushort, so a low word at or above 0x8000 is not
            // sign-extended.
            return (((ushort)nDataLow) + ((ushort)nDataHigh << 16) == m_nRecCID_PS);
        }

        /// <summary>
        /// Same combination as GetRecTypeFeedback, without requesting anything; -1 when either half
        /// is not cached.
        /// </summary>
        public Int32 GetRecType()
        {
            Int16 nDataLow = -1;
            Int16 nDataHigh = -1;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40020, ref nDataLow, !MODBUS_MASTER) || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40021, ref nDataHigh, !MODBUS_MASTER))
                return -1;

            Int32 nRecType = ((ushort)nDataLow) + ((ushort)nDataHigh << 16);
            
            return nRecType;
        }

        /// <summary>
        /// All four registers must be cached; only then are BW and RX updated and true returned.
        /// m_nMaxAirflow is reset to -1 first; it stays -1 when an earlier register is missing,
        /// because the chain stops there, and becomes 0 when only 40101 is missing.
        /// </summary>
        public Boolean GetInfoFeedback()
        {
            Int16 nValue = -1;
            Int16 nBW = -1;
            Int16 nComStatus = -1;

            m_nMaxAirflow = -1;
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40026, ref nBW, !MODBUS_MASTER) // reg 16421: bypass control
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40027, ref nValue, !MODBUS_MASTER) // reg 16422: counter flow type 1=%, L/s, m³/h
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40055, ref nComStatus, !MODBUS_MASTER) // reg 44056: HMI set point on com status
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40101, ref m_nMaxAirflow, !MODBUS_MASTER))
                return false;

            BW = (nBW == 1);
            RX = (nValue == 1);

            return true;
        }

        /// <summary>
        /// True when bypass control 40026 is 1 and 40607 is 0, or when 40608 is 1; false also when
        /// any of the three is not cached.
        /// </summary>
        public Boolean BW_NO_SENSOR()
        {
            Int16 nBW = -1;
            Int16 nByp = -1;
            Int16 nBS_NO_SENSOR = -1;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40026, ref nBW, !MODBUS_MASTER) // reg 16421: bypass control
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40607, ref nByp, !MODBUS_MASTER)
                || !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40608, ref nBS_NO_SENSOR, !MODBUS_MASTER))
                return false;

            return (nBW == 1 && nByp == 0) || nBS_NO_SENSOR == 1;
        }

        /// <summary>
        /// Entry point of the polling cycle, also called from ReadDoneEvent after each answer.
        /// Nothing is sent until FactoryResetDone is DONE, the link can send and the CID is known.
        /// In SIM mode it only refreshes the derived simulation registers; otherwise it re-asks
        /// registers whose read was interrupted by a write and then sends at most one group block.
        /// Both arguments are overwritten by GetNextGroupRegToRead before use.
        /// </summary>
        public virtual void ReadRegistersAsynchronous(ushort nStartRegister = 0 , short nQRegister = 0)
        {
            // Do not read register while getting board info (This save a lot of time)
            if (FactoryResetDone != FACTORY_RESET.DONE 
                || (m_modbus != null && m_modbus.CanSend() != 1)
                || m_nCIDFromBoard < 0)
                return;

            if (m_bSimMode)
            {
                AdaptSimPar();
                return;
            }

            // Read answers of Writings register 
            ushort nAddress = Convert.ToUInt16(m_sModbusAddress);
            List<ushort> arRegValRequestedBeforeRead = m_modbus.GetRegValRequestedBeforeRead(nAddress); // Read process may have been interupt to write something, We need to read then the register requested
            if (arRegValRequestedBeforeRead.Count > 0)
            {
                foreach (ushort nRegister in arRegValRequestedBeforeRead)
                    ReadModbusRegisters(nAddress, nRegister, 1);
            }

            // Read a group or a register that has been asked
            Int16 nOldIndexGroupToRead = m_nIndexGroupToRead;
            // Each pass advances one case of GetNextGroupRegToRead; cases whose group flag is off
            // return an empty block and the loop goes on. The alarm case has no flag, so a pass
            // reaches a block there at the latest. Example: after ResetReadingInfo with no flags,
            // cases 0 to 24 come back empty and case 25 sends 40300 count 5; the next call wraps
            // to 0 and reaches the alarms again.
            do
            {
                GetNextGroupRegToRead(ref nStartRegister, ref nQRegister);
                // Stops when a pass wraps back to case 0 from a start that was already 0.
                if (m_nIndexGroupToRead == 0 && nOldIndexGroupToRead == m_nIndexGroupToRead)
                    break;

                if (nStartRegister != 0 && nQRegister != 0)
                {
                    ReadModbusRegisters(nAddress, nStartRegister, nQRegister);
                    return;
                }
            } while (nStartRegister == 0 || nQRegister == 0);
        }

        /// <summary>
        /// As master it sends a read request with function code 3; as slave it instead builds the
        /// table the master will read, using the pending slave writes, empties those buffers and
        /// starts the wait timer. Read timestamps are kept only while group polling is active
        /// (index above 0), so identity reads made before polling are not checked for timeouts.
        /// </summary>
        private void ReadModbusRegisters(ushort nAddress, ushort nStartRegister, Int16 nQRegister)
        {
            if (m_modbus == null)
                return;

            if (MODBUS_MASTER)
                m_modbus.ReadReg(nAddress, nStartRegister, nQRegister, 3);
            else
            {//Slave Mode

                m_modbus.BuildTableSlave(nAddress, nStartRegister, nQRegister, m_arRegsNumWriteToMaster, m_arRegsValWriteToMaster);
                m_arRegsNumWriteToMaster.Clear();
                m_arRegsValWriteToMaster.Clear();

                m_timerWaitMaster.IsEnabled = true; // Wait Master to retrieve the table
            }

            // A register already waiting keeps its original timestamp, so repeating a request does
            // not extend its timeout; a register that starts a new wait loses any old retry count.
            for (Int16 i = 0; i < nQRegister && m_nIndexGroupToRead > 0; i++)
            {
                if (!m_mapRegisterToTimeRead.ContainsKey((ushort)(nStartRegister + i)))
                {
                    m_mapRegisterToTimeRead.Add((ushort)(nStartRegister + i), DateTime.Now);
                    // Neww read command, New timeout
                    if (m_mapRegisterToRetryRead.ContainsKey((ushort)(nStartRegister + i)))
                        m_mapRegisterToRetryRead.Remove((ushort)(nStartRegister + i));
                }
            }
        }
        
        /// <summary>
        /// Turns m_nIndexGroupToRead into one register block per call. Each else-if compares the
        /// index with the next value of nGroupTest, so case k matches index k and the index then
        /// becomes k+1 whether or not a block was given. A group spanning several cases keeps its
        /// flag set until its last case, which clears it. Past the last case the index wraps to 0
        /// and no block is returned.
        /// </summary>
        protected virtual void GetNextGroupRegToRead(ref ushort nStartRegister, ref Int16 nQRegister)
        {
            // Check register of the last group retrieved (we are sure that all register form a group arrive in order)
            Int16 nValue = 0;

            // Before choosing, checks whether the register that ends the cycle is already cached,
            // which marks all registers as logged. It calls m_modbus directly, which
            // ReadRegistersAsynchronous does only outside SIM mode.
            if (!m_bAllRegistersLogged && m_nLastRegisterPolled > 0 && m_modbus.GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), m_nLastRegisterPolled, ref nValue, false))
                m_bAllRegistersLogged = true;

            // 0 and 0 mean no block, and the caller then tries the next case.
            nStartRegister = 0;
            nQRegister = 0;

            Int16 nGroupTest = 0;

            if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupST)
                {
                    nStartRegister = 40020;
                    nQRegister = 12;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupST)
                {
                    nStartRegister = 40050;
                    nQRegister = 61;
                    m_bReadGroupST = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupIO)
                {
                    nStartRegister = 40111;
                    nQRegister = 6;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupIO)
                {
                    nStartRegister = 40150;
                    nQRegister = 42;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupIO)
                {
                    nStartRegister = 40172;
                    nQRegister = 1;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupIO)
                {
                    nStartRegister = 40186;
                    nQRegister = 4;
                    m_bReadGroupIO = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupCL)
                {
                    nStartRegister = 40200;
                    nQRegister = 6;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupCL)
                {
                    nStartRegister = 40220;
                    nQRegister = 11;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupCL)
                {
                    nStartRegister = 40254;
                    nQRegister = 6;
                    m_bReadGroupCL = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupBS)
                {
                    nStartRegister = 40400;
                    nQRegister = 8;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupBS)
                {
                    nStartRegister = 40420;
                    nQRegister = 39;
                    m_bReadGroupBS = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupAS)
                {
                    nStartRegister = 40500;
                    nQRegister = 61;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupAS)
                {
                    nStartRegister = 40561;
                    nQRegister = 49;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupTS)
                {
                    if (m_nReadIndexTS >= 0 && m_nReadIndexDay >= 0)
                    {
                        // Single slot: day 2, slot 3 gives 41000 + 2*60 + 3*10 = 41150, count 10.
                        // Days are 60 registers apart and slots 10, so the full read in blocks of
                        // 60 from 41000 to 41360 covers 7 days of 6 slots.
                        nStartRegister = (ushort)(41000 + m_nReadIndexDay * 10 * 6 + m_nReadIndexTS * 10);
                        nQRegister = 10;

                        // A single-slot read ends the TS group here; the following TS cases also
                        // require a negative index, so they are skipped.
                        m_bReadGroupTS = false;

                    }
                    else
                    {
                        nStartRegister = 41000;
                        nQRegister = 60;
                    }
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                // Remaining blocks of a full schedule read; the last one clears the flag.
                if (m_bReadGroupTS && (m_nReadIndexTS < 0 || m_nReadIndexDay < 0))
                {
                    nStartRegister = 41060;
                    nQRegister = 60;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupTS && (m_nReadIndexTS < 0 || m_nReadIndexDay < 0))
                {
                    nStartRegister = 41120;
                    nQRegister = 60;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupTS && (m_nReadIndexTS < 0 || m_nReadIndexDay < 0))
                {
                    nStartRegister = 41180;
                    nQRegister = 60;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupTS && (m_nReadIndexTS < 0 || m_nReadIndexDay < 0))
                {
                    nStartRegister = 41240;
                    nQRegister = 60;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupTS && (m_nReadIndexTS < 0 || m_nReadIndexDay < 0))
                {
                    nStartRegister = 41300;
                    nQRegister = 60;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupTS && (m_nReadIndexTS < 0 || m_nReadIndexDay < 0))
                {
                    nStartRegister = 41360;
                    nQRegister = 60;
                    m_bReadGroupTS = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupSL)
                {
                    nStartRegister = 41500;
                    nQRegister = 13;
                    m_bReadGroupSL = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupSM)
                {
                    nStartRegister = 41800;
                    nQRegister = 12;
                    m_bReadGroupSM = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                // The AS group's third block comes after SL and SM in case order, so its flag
                // stays set across cases 11, 12 and 22 and is cleared only here.
                if (m_bReadGroupAS)
                {
                    nStartRegister = 43000;
                    nQRegister = 6;
                    m_bReadGroupAS = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupPS)
                {
                    nStartRegister = 40600;
                    nQRegister = 15;
                    m_bReadGroupPS = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {
                if (m_bReadGroupAP)
                {
                    nStartRegister = 40700;
                    nQRegister = 23;
                    m_bReadGroupAP = false;
                }
            }
            else if (m_nIndexGroupToRead == nGroupTest++)
            {// last group : alarms list
                // The alarm block has no flag and is returned on every pass; GetActiveAlarmList
                // decodes these 5 registers.
                nStartRegister = 40300;
                nQRegister = 5;
            }
            else
            {// last one

                // Returns before the lines below, so the index stays 0 and m_nLastRegisterPolled
                // is unchanged.
                m_nIndexGroupToRead = 0;
                return;
            }

            // Set for every matched case, including those that gave no block.
            m_nLastRegisterPolled = 43004;
            m_nIndexGroupToRead = nGroupTest;
        }

        /// <summary>
        /// Sends every queued entry on each call, not just one, when the link can send. The first
        /// send stamps the write time and later resends leave it, so the timeout counts from the
        /// first attempt. The cached value is dropped before each write so getters see the register
        /// as not arrived until the board answers.
        /// </summary>
        public virtual void WriteRegistersAsynchronous()
        {
            if (m_modbus == null || (m_arRegistersToWrite.Count <= 0) || m_modbus.CanSend() != 1)
                return;

            for (int i = 0; i < m_arRegistersToWrite.Count; i++) // Let 1 register exposed to know that writing operation are in process
            {
                ushort nRegister = m_arRegistersToWrite[i];
                int nValue = m_arValuesToWrite[i];

                if (!m_mapRegisterToTimeWrite.ContainsKey(nRegister)) // Just update timeout : not a new write register command
                    m_mapRegisterToTimeWrite.Add(nRegister, DateTime.Now);

                m_modbus.RemoveRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegister);
                WriteValueToCB(nValue, nRegister, false);
            }

            // In slave mode WriteValueToCB has moved each entry into the table buffer, so the
            // queue is emptied at once and no confirmation is waited for.
            if (!MODBUS_MASTER)
            {
                m_arRegistersToWrite.Clear();
                m_arValuesToWrite.Clear();
            }
        }

        /// <summary>
        /// Counts entries, not registers: one queued 16-bit write gives false, while a 32-bit write
        /// (two entries) or two writes give true. Read requests elsewhere are held back only when
        /// this is true.
        /// </summary>
        public virtual Boolean WritingRegister()
        {
            return m_arRegistersToWrite.Count > 1;
        }

        public FACTORY_RESET FactoryResetDone
        {
            get { return m_bFactoryResetDone; }
            set { m_bFactoryResetDone = value; }
        }

        /// <summary>
        /// The argument must be a ComWriteDoneEventArgs; any other EventArgs type makes the cast
        /// throw. Only the first queue entry for the register is removed, with its timeout and
        /// retry data, so a 32-bit write is confirmed half by half. A confirmed 40251 restarts
        /// reading, as after a factory reset.
        /// </summary>
        public virtual void WriteDoneEvent(EventArgs arEventWriteDone)
        {
            if (arEventWriteDone == null)
                return;

            ComWriteDoneEventArgs writeDone = (ComWriteDoneEventArgs)arEventWriteDone;
            ushort nRegister = writeDone.Register;

            for (int i = 0; i < m_arRegistersToWrite.Count; i++)
            {
                if (m_arRegistersToWrite[i] == nRegister)
                {
                    m_arRegistersToWrite.RemoveAt(i);
                    m_arValuesToWrite.RemoveAt(i);
                    m_mapRegisterToTimeWrite.Remove(nRegister);
                    m_mapRegisterToRetryWrite.Remove(nRegister);
                    break;
                }
            }

            if (writeDone.Register == 40251)
                ResetReadingInfo();
        }

        private void modbus_ComExceptionEvent(object sender, ComExceptionEventArgs e)
        {
            // Only in slave mode, and only for error codes -9 to -1 with this exact message, are
            // the cache, slave write buffers and wait timer cleared, so the next table starts from
            // nothing.
            if (!MODBUS_MASTER)
            {
                if (e.ErrorCode > -10 && e.ErrorCode < 0 && e.Message == "Master 0x10 error")
                {
                    m_modbus.ResetReceivedValues();
                    m_arRegsValWriteToMaster.Clear();
                    m_arRegsNumWriteToMaster.Clear();
                    m_timerWaitMaster.IsEnabled = false;
                }
            }
        }

        private void modbus_ComWriteMultiFromMasterEventArgs(object sender, EventArgs e)
        {
            // Ignored in master mode and for any slave address other than this board's.
            if (e == null || MODBUS_MASTER)
                return;

            ComWriteMultiFromMasterEventArgs arEvent = (ComWriteMultiFromMasterEventArgs)e;
            if (arEvent.SlaveAddress == Convert.ToUInt16(m_sModbusAddress))
            {
                Dictionary<int, int> mapRegValRec = arEvent.mapRegValRec;
            }
        }

        private void timerWaitMaster_Tick(object sender, EventArgs e)
        {
            // One-shot: switching the timer off on its first tick ends the wait.
            m_timerWaitMaster.IsEnabled = false;
        }

        /// <summary>
        /// Restarts the read cycle: read timeouts and retries are dropped, the case index goes to
        /// 0, group flags are cleared and FactoryResetDone becomes DOING, which stops
        /// ReadRegistersAsynchronous until DONE is set again. Write timeouts and the write queue
        /// are kept.
        /// </summary>
        public virtual void ResetReadingInfo()
        {
            // Reset time out 
            m_mapRegisterToTimeRead.Clear();
            m_mapRegisterToRetryRead.Clear();
            m_nIndexGroupToRead = 0;
            m_bAllRegistersLogged = false;

            FactoryResetDone = FACTORY_RESET.DOING;

            ResetGroupToRead(); 
        }

        /// <summary>
        /// Clears every group request and sets the TS indexes back to -1, so the next TS request
        /// reads the whole schedule unless it passes indexes.
        /// </summary>
        public void ResetGroupToRead()
        {
            m_bReadGroupST = false;
            m_bReadGroupIO = false;
            m_bReadGroupCL = false;
            m_bReadGroupBS = false;
            m_bReadGroupAS = false;
            m_bReadGroupTS = false;
            m_bReadGroupSL = false;
            m_bReadGroupSM = false;
            m_bReadGroupPS = false;
            m_bReadGroupAP = false;
            m_nReadIndexTS = -1;
            m_nReadIndexDay = -1;
        }

        public void ReadGroupST(Boolean bRead)
        {
            m_bReadGroupST = bRead;
        }
        public void ReadGroupIO(Boolean bRead)
        {
            m_bReadGroupIO = bRead;
        }
        public void ReadGroupCL(Boolean bRead)
        {
            m_bReadGroupCL = bRead;
        }
        public void ReadGroupBS(Boolean bRead)
        {
            m_bReadGroupBS = bRead;
        }
        public void ReadGroupAS(Boolean bRead)
        {
            m_bReadGroupAS = bRead;
        }
        /// <summary>
        /// With both indexes 0 or more only that slot is read; the -1 defaults read all slots.
        /// </summary>
        public void ReadGroupTS(Boolean bRead, Int16 nIndexTS = -1, Int16 nIndexDay = -1)
        {
            m_bReadGroupTS = bRead;
            m_nReadIndexTS = nIndexTS;
            m_nReadIndexDay = nIndexDay;
        }
        public void ReadGroupSL(Boolean bRead)
        {
            m_bReadGroupSL = bRead;
        }
        public void ReadGroupSM(Boolean bRead)
        {
            m_bReadGroupSM = bRead;
        }
        public void ReadGroupPS(Boolean bRead)
        {
            m_bReadGroupPS = bRead;
        }
        public void ReadGroupAP(Boolean bRead)
        {
            m_bReadGroupAP = bRead;
        }

        /// <summary>
        /// Called with the register/value pairs of an answer. Each register leaves read-timeout
        /// tracking, and the cycle is marked complete when m_nLastRegisterPolled arrives. Unless
        /// several writes are queued it asks for the next block, so polling keeps itself going one
        /// answer at a time.
        /// </summary>
        public virtual void ReadDoneEvent(Dictionary<int, int> mapRegValRec)
        {
            if (mapRegValRec == null)
                return;

            foreach (var kvp in mapRegValRec)
            {
                ushort nRegister = (ushort)kvp.Key;

                if (m_mapRegisterToTimeRead.ContainsKey(nRegister))
                    m_mapRegisterToTimeRead.Remove(nRegister);

                if (m_mapRegisterToRetryRead.ContainsKey(nRegister))
                    m_mapRegisterToRetryRead.Remove(nRegister);

                m_bAllRegistersLogged |= (nRegister == m_nLastRegisterPolled);
            }

            if (!WritingRegister())
                ReadRegistersAsynchronous();// New data has arrived, prepare next register to read 
        }
        
        /// <summary>
        /// Re-asks every register waiting more than 6 seconds, up to 3 retries; on the fourth
        /// expiry it stops tracking it and puts it in arRegisterFailed. Example: a register that
        /// never answers is re-read at about 6, 12 and 18 seconds and reported at about 24. True
        /// when nothing failed on this call; a null link counts as no failure.
        /// </summary>
        public bool CheckReadModbusTimeout(ref Queue<ushort> arRegisterFailed)
        {
            if (m_modbus == null)
                return true;

            arRegisterFailed.Clear();

            // One copy is iterated and the other edited, so m_mapRegisterToTimeRead can be
            // replaced afterwards without changing a collection during enumeration.
            Dictionary<ushort, DateTime> mapRegisterToTimeCopyRead = new Dictionary<ushort, DateTime>(m_mapRegisterToTimeRead);
            Dictionary<ushort, DateTime> mapRegisterToTimeRead = new Dictionary<ushort, DateTime>(mapRegisterToTimeCopyRead);

            foreach (var kvp in mapRegisterToTimeCopyRead)
            {
                if ((DateTime.Now - kvp.Value).TotalSeconds > 6)
                {
                    ushort nReg = kvp.Key;
                    Int16 nRetry = 0;
                    if (m_mapRegisterToRetryRead.ContainsKey(nReg))
                    {
                        nRetry = m_mapRegisterToRetryRead[nReg];
                        m_mapRegisterToRetryRead.Remove(nReg);
                    }
                    m_mapRegisterToRetryRead.Add(nReg, (Int16)(nRetry + 1));

                    if (nRetry + 1 <= 3)
                    {// Retry a new time to read this register
                        // m_mapRegisterToTimeRead still holds the register during this loop, so
                        // ReadModbusRegisters keeps its retry count; the new time goes into the
                        // edited copy.
                        ReadModbusRegisters(Convert.ToUInt16(m_sModbusAddress), nReg, 1);
                        mapRegisterToTimeRead[nReg] = DateTime.Now;
                    }
                    else
                    {// Stop retry and log failure
                        m_mapRegisterToRetryRead.Remove(nReg);
                        mapRegisterToTimeRead.Remove(nReg);

                        arRegisterFailed.Enqueue(nReg);
                    }
                }
            }

            // The edited copy becomes the tracking map, without failed registers and with the new
            // retry times.
            m_mapRegisterToTimeRead = new Dictionary<ushort, DateTime>(mapRegisterToTimeRead);

            return arRegisterFailed.Count == 0;
        }

        /// <summary>
        /// Resends queued writes older than 5 seconds, up to 3 retries, then removes them from the
        /// queue, reports them in arRegisterFailed and tells the Modbus layer with WriteTimeout.
        /// Register 40601, the high word of a 32-bit write at 40600, never times out: it is just
        /// dropped from the queue. True when no register failed on this call.
        /// </summary>
        public Boolean CheckWriteModbusTimeout(ref Queue<ushort> arRegisterFailed)
        {
            if (m_modbus == null)
                return true;

            arRegisterFailed.Clear();

            Dictionary<ushort, DateTime> mapRegisterToTimeCopy = new Dictionary<ushort, DateTime>(m_mapRegisterToTimeWrite);

            // Check if some ones are write timeout
            foreach (var kvp in mapRegisterToTimeCopy)
            {
                ushort nReg = kvp.Key;

                if (nReg == 40601) // We don"t need to respond to the request of the new set of par, it creates timeout because the process is very long when the board waits for answer
                {// Remove it form list

                    // Every queue entry for 40601 is removed; i-- keeps the index on the element
                    // that moved into the removed slot.
                    for (int i = 0; i < m_arRegistersToWrite.Count; i++)
                    {
                        if (m_arRegistersToWrite[i] == nReg)
                        {
                            m_arRegistersToWrite.RemoveAt(i);
                            m_arValuesToWrite.RemoveAt(i);
                            i--;
                        }
                    }

                    continue;
                }

                if ((DateTime.Now - kvp.Value).TotalSeconds > 5)                
                {
                    if (!m_arRegistersToWrite.Contains(nReg))
                    {// No longer queued (slave mode hands the queue to the table at once): not written again
                        m_mapRegisterToTimeWrite.Remove(nReg);
                        m_mapRegisterToRetryWrite.Remove(nReg);
                        continue;
                    }

                    Int16 nRetry = 0;
                    if (m_mapRegisterToRetryWrite.ContainsKey(nReg))
                    {
                        nRetry = m_mapRegisterToRetryWrite[nReg];
                        m_mapRegisterToRetryWrite.Remove(nReg);
                    }
                    m_mapRegisterToRetryWrite.Add(nReg, (Int16)(nRetry + 1));

                    // Example: the first expiry makes the count 1 and resends; the fourth makes it
                    // 4 and gives up.
                    if (nRetry + 1 <= 3)
                    {// Retry a new time to write this register

                        // The timestamp restarts, so the next check waits another 5 seconds for
                        // this retry.
                        m_mapRegisterToTimeWrite[nReg] = DateTime.Now;

                        m_modbus.RemoveRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg);// To indicate that it is not arrived yet

                        int nValueToSave = 0;
                        for (int i = 0; i < m_arRegistersToWrite.Count; i++)
                        {
                            if (m_arRegistersToWrite[i] == nReg)
                            {
                                nValueToSave = m_arValuesToWrite[i];
                                break;
                            }
                        }

                        // No waiting for send
                        WriteValueToCB(nValueToSave, nReg, false);
                    }
                    else
                    {// Stop retry and log failure
                        m_mapRegisterToRetryWrite.Remove(nReg);
                        m_mapRegisterToTimeWrite.Remove(nReg);

                        arRegisterFailed.Enqueue(nReg);

                        // All entries for the register leave the queue, so a later value for it
                        // needs a new write.
                        for (int i = 0; i < m_arRegistersToWrite.Count; i++)
                        {
                            if (m_arRegistersToWrite[i] == nReg)
                            {
                                m_arRegistersToWrite.RemoveAt(i);
                                m_arValuesToWrite.RemoveAt(i);
                                i--;
                            }
                        }

                        m_modbus.WriteTimeout(Convert.ToUInt16(m_sModbusAddress), nReg);
                    }
                }
            }

            return arRegisterFailed.Count == 0;
        }

        /// <summary>
        /// Queued write path. In SIM mode the value goes straight into the map. Otherwise a
        /// register already queued gets its value replaced in place, else it is appended, a 32-bit
        /// value split into low and high words at register and register+1. Sending starts here only
        /// when the queue was empty before; otherwise the new entries go out with the next
        /// WriteRegistersAsynchronous.
        /// </summary>
        protected void WriteValueToControlBoard(Int32 nValue, ushort nRegister, Boolean b32)
        {
            // when master check for message coming, this write process is deactivated
            if (m_bSimMode)
            {
                SetSimValue(nRegister, nValue, b32);
                return;
            }

            bool bStartReadingWriting = m_arRegistersToWrite.Count == 0;

            Int32 nIndexReg = -1;
            // Finds the first queued entry for the register; later matches are not looked at.
            for (int i = 0; nIndexReg < 0 && i < m_arRegistersToWrite.Count; i++)
                nIndexReg = m_arRegistersToWrite[i] == nRegister ? i : nIndexReg;

            if (!b32) // 16 bits
            {
                if (nIndexReg >= 0)
                    m_arValuesToWrite[nIndexReg] = nValue;
                else
                {
                    m_arRegistersToWrite.Add(nRegister);
                    m_arValuesToWrite.Add(nValue);
                }
            }
            else if (b32)
            {
                // Example: 0x00012345 gives low 0x2345 and high 0x0001; the Int16 casts turn a
                // word of 0xFFFF into -1, which the queue stores as an Int32.
                Int16 nLowValue = (Int16)(nValue & 0xFFFF);
                Int16 nHighValue = (Int16)((nValue >> 16) & 0xFFFF);

                if (nIndexReg >= 0)
                {
                    // An existing 32-bit entry is expected to have its high word at the next
                    // index, as the append branch below lays them out.
                    m_arValuesToWrite[nIndexReg] = nLowValue;
                    m_arValuesToWrite[nIndexReg + 1] = nHighValue;
                }
                else
                {
                    m_arRegistersToWrite.Add((ushort)nRegister);
                    m_arValuesToWrite.Add(nLowValue);

                    m_arRegistersToWrite.Add((ushort)(nRegister + 1));
                    m_arValuesToWrite.Add(nHighValue);
                }
            }

            if (bStartReadingWriting)
                WriteRegistersAsynchronous(); // Start only if the last register has been sent
        }
        
        /// <summary>
        /// Direct write path, used by the queue and by several commands. In SIM mode the map is
        /// updated, and a write to 40251 or 40600 reloads the parameter file for the current type.
        /// As master the value is sent at once, a 32-bit value as two writes. As slave it goes into
        /// the table buffers, replacing a pending value for the same register, and reaches the
        /// board when ReadModbusRegisters next builds the table.
        /// </summary>
        public virtual void WriteValueToCB(Int32 nValue, ushort nRegister, Boolean b32)
        {

            if (m_bSimMode)
            { // Simulation
                SetSimValue(nRegister, nValue, b32);
                if (nRegister == 40251 || nRegister == 40600)
                {
                    // The type is read before 40251 clears the map, so the reload still knows
                    // which file to use.
                    Int32 nCurrentType = GetSimValue(40600, true);
                    if (nRegister == 40251)
                        m_mapRegisterToValueSim.Clear();
                    ReloadSimParDef(nCurrentType);
                }
            }
            else
            { // Communication with control board

                if (MODBUS_MASTER)
                { // if we are Master Mouse is master
                    if (!b32)
                        m_modbus.WriteReg(Convert.ToUInt16(m_sModbusAddress), nRegister, (Int16)nValue);
                    else
                        WriteValue32ToCB(nValue, nRegister);
                }
                else
                { // Mouse is slave
                    Int16 nIndexReg = -1;

                    // Stops at the first match; a mismatch keeps the index at -1.
                    for (int i = 0; nIndexReg < 0 && i < m_arRegsNumWriteToMaster.Count; i++)
                        nIndexReg = (Int16)(m_arRegsNumWriteToMaster[i] == nRegister ? i : -1);

                    if (!b32)
                    {
                        if (nIndexReg < 0)
                        {
                            m_arRegsNumWriteToMaster.Add(nRegister);
                            m_arRegsValWriteToMaster.Add((UInt16)nValue);
                        }
                        else
                            m_arRegsValWriteToMaster[nIndexReg] = (UInt16)nValue;
                    }
                    else
                    {
                        // Same split as the queued path, stored as unsigned words; a pending
                        // 32-bit entry is expected to have its high word right after it.
                        Int16 nLowValue = (Int16)(nValue & 0xFFFF);
                        Int16 nHighValue = (Int16)((nValue >> 16) & 0xFFFF);

                        if (nIndexReg < 0)
                        {
                            m_arRegsNumWriteToMaster.Add(nRegister);
                            m_arRegsValWriteToMaster.Add((UInt16)nLowValue);

                            m_arRegsNumWriteToMaster.Add((ushort)(nRegister + 1));
                            m_arRegsValWriteToMaster.Add((UInt16)nHighValue);
                        }
                        else
                        {
                            m_arRegsValWriteToMaster[nIndexReg] = (UInt16)nLowValue;
                            m_arRegsValWriteToMaster[nIndexReg + 1] = (UInt16)nHighValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the low word and then the high word as two separate writes. For 40600 it also
        /// calls ReloadSimParDef, which returns at once unless SIM mode is on.
        /// </summary>
        public void WriteValue32ToCB(int nValue, ushort nRegister)
        {
            if (nRegister == 40600)
                ReloadSimParDef(nValue);

            if (m_modbus == null)
                return;

            Int16 nValue16Low = (Int16)(nValue & 0xFFFF);
            m_modbus.WriteReg(Convert.ToUInt16(m_sModbusAddress), nRegister, nValue16Low);

            Int16 nValue16High = (Int16)((nValue >> 16) & 0xFFFF);
            m_modbus.WriteReg(Convert.ToUInt16(m_sModbusAddress), (ushort)(nRegister + 1), nValue16High);
            return;
        }
        
        /// <summary>
        /// Loads the first file in the folder named after the CID whose name starts with the type
        /// number. Example: folder "C:\App\26006" (12 characters) and type 123456 match a file
        /// "C:\App\26006\123456..." because the number begins at index 13. Directory.GetFiles
        /// throws when the folder is missing.
        /// </summary>
        private void ReloadSimParDef(Int32 nTypeREC)
        {
            if (!m_bSimMode)
                return;

            string sDirCID = String.Format(@"{0}\{1}", m_sDirApp, m_nCIDFromBoard);
            foreach (string curFile in Directory.GetFiles(sDirCID))
            {
                if (curFile.IndexOf(String.Format("{0}", nTypeREC)) == sDirCID.Length + 1)
                {
                    LoadParSim(curFile);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches the CID folder for a file whose name is six characters followed by "_UNIT X
        /// SIZE EXTRA(IMPELLER).BIN", compared upper-case, and returns those six characters as a
        /// number, or -1 when none matches. GLOBAL TOP becomes unit GLOBAL with TOP before the
        /// impeller, and GLOBAL LP drops the X part.
        /// </summary>
        public Int32 FindRecTypeFromSimPar(String sTypeX, String sTypeUnit, String sSize, String sTypeImpeller)
        {
            string sCurrentExtraType = "";
            if (sTypeUnit.ToUpper() == "GLOBAL TOP")
            {
                sTypeUnit = "GLOBAL";
                sCurrentExtraType = "TOP ";
            }
            else if (sTypeUnit.ToUpper() == "GLOBAL LP")
                sTypeX = "";

            // Example: unit Global, X RX, size 10, impeller EC gives "_GLOBAL RX 10 (EC).BIN";
            // with an empty X the double space stays in the pattern.
            String sFileNameSearch = String.Format("_{0} {1} {2} {3}({4}).bin", sTypeUnit, sTypeX, sSize, sCurrentExtraType, sTypeImpeller).ToUpper();

            String sDirCID = String.Format(@"{0}\{1}", m_sDirApp, m_nCIDFromBoard);
            foreach (string curFile in Directory.GetFiles(sDirCID))
            {
                // Index folder length + 7 skips the separator and the six characters;
                // Convert.ToInt32 throws if those six are not a number.
                if (curFile.ToUpper().IndexOf(sFileNameSearch) == sDirCID.Length + 7)
                {
                    return Convert.ToInt32(curFile.Substring(sDirCID.Length + 1, 6));
                }
            }

            return -1;
        }

        public void SetKitCA(Boolean bKitCA)
        {
            // Two queued writes with opposite values: a kit writes 1 to 40607 and 0 to 40608, no
            // kit the reverse.
            WriteValueToControlBoard(bKitCA ? 1 : 0, 40607, false); // disable bypass
            WriteValueToControlBoard(bKitCA ? 0 : 1, 40608, false); // set kit CA
        }

        /// <summary>
        /// Ends the link, then in SIM mode saves the map to par.bin in the 4-byte big-endian format
        /// LoadParSim reads, and clears all read/write tracking, the write queue and the group
        /// requests. Example: register 40020 (0x9C54) with value 5 is written as 9C 54 00 05.
        /// </summary>
        public virtual void EndCom()
        {
            if (m_modbus != null)
                m_modbus.EndCom();

            if (m_bSimMode && m_mapRegisterToValueSim.Count > 0)
            {
                var myList = m_mapRegisterToValueSim.ToArray();
                using (FileStream fs = new FileStream(m_sDirApp + "\\par.bin", FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    foreach (KeyValuePair<ushort, ushort> kp in myList)
                    {
                        byte[] data = {
                            (byte)((kp.Key >> 8) & 0xFF),(byte)(kp.Key & 0xFF),
                            (byte)((kp.Value >> 8) & 0xFF),(byte)(kp.Value & 0xFF),
                            };

                        fs.Write(data, 0, data.Length);
                    }
                }
            }

            m_mapRegisterToTimeRead.Clear();
            m_mapRegisterToTimeWrite.Clear();
            m_mapRegisterToRetryRead.Clear();
            m_mapRegisterToRetryWrite.Clear();

            m_arRegistersToWrite.Clear();
            m_arValuesToWrite.Clear();

            m_nIndexGroupToRead = 0;
            m_bAllRegistersLogged = false;

            ResetGroupToRead();
        }       

        public Boolean CB_24V()
        {
            // True for CIDs 26000 and 26001; HasFieldBusExtender tests the same two values.
            return (m_nCIDFromBoard == 26000 || m_nCIDFromBoard == 26001);// VCFBAdapter
        }

        /// <summary>
        /// Builds a string of '0'/'1' characters, bit 0 of each register first, from 40300 to
        /// 40304, stopping at 78 bits so the last register adds 14. Example: 40300 = 0x0005 starts
        /// the string with "1010000000000000". A register not cached is skipped, so the later bits
        /// move forward and the string is shorter.
        /// </summary>
        public string GetActiveAlarmList()
        {
            string sAlarmList = "";

            int nCount = 5;
            Int16 nValue = -2;
            ushort nStartReg = 40300;
            for (int i = 0; i < nCount; i++)
            {
                if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(nStartReg + i), ref nValue, !MODBUS_MASTER))
                    continue;

                for (int j = 0; j < 16; j++)
                {
                    if (i * 16 + j + 1 > 78)
                        break;

                    sAlarmList += (((nValue >> j) & 1) == 1 ? '1' : '0');
                }
            }

            return sAlarmList;
        }

        public bool HasFieldBusExtender()
        {
            return m_nCIDFromBoard == 26000 || m_nCIDFromBoard == 26001;// VCFBAdapter
        }

        public bool TestHMI()
        {
            // True only for CID 26006.
            return (m_nCIDFromBoard == 26006); // CID App 15=26006
        }

        public Boolean GetLayout(ref Int16 nValue)
        {
            return GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40614, ref nValue, !MODBUS_MASTER, true);
        }

        /// <summary>Customer IDs that GetCustomerID returns and the program gives an icon of its own.</summary>
        public enum CUSTOMER_ID
        {
            OEM_HYDRONIC_GENERIC = 0,
            OEM_ZENRILIX,
            OEM_EVTENEX,
            OEM_GENERIC_DX,
            OEM_HYDRONIC_FANCOIL,
            OEM_GENERIC_DX_L,
            OEM_GENERIC_DX_H,
            OEM_GENERIC_FOOD,
            OEM_HYDRONIC_FANCOIL_ZGP,
        }

        /// <summary>The fan numbers that the fan getters take: 1 supply, 3 exhaust.</summary>
        public static class AIR_HANDLING_UNIT
        {
            public const Int16 SUPPLY = 1;
            public const Int16 EXHAUST = 3;
        }

        public Boolean GetCustomerID(ref Int32 nValue)
        {
            // Combines 44000 (low) and 44001 (high) into one 32-bit value; false if either is
            // missing.
            return GetRegisterValue(ref nValue, 44000, true);
        }

        /// <summary>
        /// Slot start times are stored as hour*100 + minute at 41000 + day*60 + slot*10. Example:
        /// 1430 gives minute 30 here and hour 14 in GetTimeSlotHour; zero or negative values, such
        /// as -1 for an unset slot, are returned unchanged.
        /// </summary>
        public Boolean GetTimeSlotMinute(ref Int16 nValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(41000 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), ref nValue, !MODBUS_MASTER, true))
                return false;
            nValue = (nValue > 0) ? (Int16)(nValue % 100) : nValue;
            return true;
        }

        public Boolean GetTimeSlotHour(ref Int16 nValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(41000 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), ref nValue, !MODBUS_MASTER, true))
                return false;
            nValue = (nValue > 0) ? (Int16)(nValue / 100) : nValue;
            return true;
        }

        /// <summary>
        /// GetOperatingMode and the time-slot getters cast the raw register value, so a value
        /// outside this list still yields an unnamed member.
        /// </summary>
        public enum OPERATING_MODE
        {
            UNDEFINED = -1,
            OFF = 0,
            CA,
            LS,
            CPf,
            CPs,
            CAs,
            TQ,
            InitPa,
            DEFROST, // the program's panel takes no input while the unit defrosts
        }

        public Boolean GetTimeSlotWorkingMode(ref OPERATING_MODE operatingMode, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            Int16 nValue = (Int16)operatingMode;
            // The mode sits one register after the slot's start time; when it is missing, false is
            // returned and operatingMode is left unchanged.
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(41001 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), ref nValue, !MODBUS_MASTER, true))
                return false;
            operatingMode = (OPERATING_MODE)nValue;
            return true;
        }

        public void SetTimeSlotWorkingMode(OPERATING_MODE operatingMode, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            WriteValueToControlBoard((Int16)operatingMode, (ushort)(41001 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), false);
        }

        public Boolean GetTimeSlotSetpoint(ref Int16 nValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            // The setpoint is 3 registers after the slot start; heat and cool setpoints follow at
            // +5 and +6.
            return GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(41003 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), ref nValue, !MODBUS_MASTER, true);
        }
        public void SetTimeSlotSetpoint(Int16 nValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            WriteValueToControlBoard(nValue, (ushort)(41003 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), false);
        }

        public Boolean GetTimeSlotSetpointHeat(ref double dValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            Int16 nValue = -2;
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(41005 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), ref nValue, !MODBUS_MASTER, true))
                return false;
            // Tenths: 215 reads as 21.5.
            dValue = nValue / 10.0;
            return true;
        }
        public void SetTimeSlotSetpointHeat(double dValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            // Multiplying by 10 and casting truncates toward zero: 21.55 becomes 215.
            WriteValueToControlBoard((Int32)(dValue * 10), (ushort)(41005 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), false);
        }

        public Boolean GetTimeSlotSetpointCool(ref double dValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            Int16 nValue = -2;
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(41006 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), ref nValue, !MODBUS_MASTER, true))
                return false;
            dValue = nValue / 10.0;
            return true;
        }

        public void SetTimeSlotSetpointCool(double dValue, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            WriteValueToControlBoard((Int32)(dValue * 10), (ushort)(41006 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), false);
        }

        public void SetTimeSlotStart(Int16 nHour, Int16 nMinute, Int16 nIndexTimeSlot, Int16 nIndexDay)
        {
            // Example: 7:05 is written as 705; a negative hour or minute writes -1.
            WriteValueToControlBoard(((nHour < 0 ||nMinute < 0) ? -1 : nHour * 100 + nMinute), (ushort)(41000 + nIndexDay * 10 * 6 + nIndexTimeSlot * 10), false);
        }

        /// <summary>
        /// GetSeasonPeriod and SetSeasonPeriod place each feature 4 registers apart from 41800, by
        /// its numeric value.
        /// </summary>
        public enum SEASON_FEATURE
        {
            UNDEFINED = -1,
            BYPASS = 0,
            HEATING = 1,
            COOLING = 2,
        }

        // This function retrieve the date start and date stop
        public Boolean GetSeasonPeriod(SEASON_FEATURE seasonFeature, ref Int16 nDayStart, ref Int16 nMonthStart, ref Int16 nDayEnd, ref Int16 nMonthEnd)
        {
            nDayStart = nMonthStart = nDayEnd = nMonthEnd = 0;
            // Example: COOLING (2) uses 41808 to 41811 for start day, start month, end day and end
            // month.
            ushort nRegDayStart = (ushort)(41800 + (4 * (int)seasonFeature));
            ushort nRegMonthStart = (ushort)(41800 + (4 * (int)seasonFeature) + 1);
            ushort nReDayEnd = (ushort)(41800 + (4 * (int)seasonFeature) + 2);
            ushort nRegMonthEnd = (ushort)(41800 + (4 * (int)seasonFeature) + 3);
            // && stops at the first missing register, so later outputs stay 0.
            return GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegDayStart, ref nDayStart, !MODBUS_MASTER, true)
                && GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegMonthStart, ref nMonthStart, !MODBUS_MASTER, true)
                && GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReDayEnd, ref nDayEnd, !MODBUS_MASTER, true)
                && GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegMonthEnd, ref nMonthEnd, !MODBUS_MASTER, true);
        }

        // Set start and end date
        public void SetSeasonPeriod(SEASON_FEATURE seasonFeature, Int16 nDayStart, Int16 nMonthStart, Int16 nDayEnd, Int16 nMonthEnd)
        {
            ushort nRegDayStart = (ushort)(41800 + (4 * (int)seasonFeature));
            ushort nRegMonthStart = (ushort)(41800 + (4 * (int)seasonFeature) + 1);
            ushort nReDayEnd = (ushort)(41800 + (4 * (int)seasonFeature) + 2);
            ushort nRegMonthEnd = (ushort)(41800 + (4 * (int)seasonFeature) + 3);

            // Four queued writes; they go out together if the queue was empty before.
            WriteValueToControlBoard(nDayStart, nRegDayStart, false);
            WriteValueToControlBoard(nMonthStart, nRegMonthStart, false);
            WriteValueToControlBoard(nDayEnd, nReDayEnd, false);
            WriteValueToControlBoard(nMonthEnd, nRegMonthEnd, false);
        }

        // parameters
        public Boolean GetLanguageCB(ref LANGUAGE_CB languageCB)
        {
            // EN is returned with false when 40420 is not cached.
            languageCB = LANGUAGE_CB.EN;

            ushort nReg = 40420;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            languageCB = (LANGUAGE_CB)nValue;

            return true;
        }

        public Boolean GetOperatingModeSet(ref OPERATING_MODE operatingMode)
        {
            operatingMode = OPERATING_MODE.OFF;

            ushort nReg = 40426;
            Int16 nValue = -2;

            // Reads 40426, unlike GetOperatingMode, which reads 40108.
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            operatingMode = (OPERATING_MODE)nValue;

            return true;
        }

        public Int16 GetCT()
        {
            ushort nReg = 40024;
            Int16 nValue = -2;

            // The result is ignored, so 0 comes back when 40024 is not cached.
            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true);

            return nValue;            
        }

        public Boolean GetTimeCB(ref Int16 nSeconds, ref Int16 nMinutes, ref Int16 nHours, ref Int16 nDay, ref Int16 nMonth, ref Int16 nYear, ref Int16 nWeekday)
        {
            ushort nRegSeconds = 40400;
            ushort nRegMinutes = 40401;
            ushort nRegHours = 40402;
            ushort nRegDay = 40403;
            ushort nRegMonth = 40404;
            ushort nRegYear = 40405;
            ushort nRegWeekday = 40406;
            
            // Single & runs every read even after a failure, so each output is filled (0 when
            // missing) and the result is true only if all seven are cached.
            return GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegSeconds, ref nSeconds, !MODBUS_MASTER, true)
                & GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegMinutes, ref nMinutes, !MODBUS_MASTER, true)
                & GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegHours, ref nHours, !MODBUS_MASTER, true)
                & GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegDay, ref nDay, !MODBUS_MASTER, true)
                & GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegMonth, ref nMonth, !MODBUS_MASTER, true)
                & GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegYear, ref nYear, !MODBUS_MASTER, true)
                & GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegWeekday, ref nWeekday, !MODBUS_MASTER, true);
        }

        public void SetTimeHourCB(Int16 nValue)
        {
            // Queued write; seconds and weekday have no setter here.
            WriteValueToControlBoard(nValue, 40402, false);
        }

        public void SetTimeMinuteCB(Int16 nValue)
        {
            WriteValueToControlBoard(nValue, 40401, false);
        }

        public void SetTimeDayCB(Int16 nValue)
        {
            WriteValueToControlBoard(nValue, 40403, false);
        }

        public void SetTimeMonthCB(Int16 nValue)
        {
            WriteValueToControlBoard(nValue, 40404, false);
        }

        public void SetTimeYearCB(Int16 nValue)
        {
            WriteValueToControlBoard(nValue, 40405, false);
        }

        public void SetMaintenancePeriod(Boolean b3MonthOr12, Boolean bSet)
        {
            // Writes 40458 when b3MonthOr12 is true and 40457 otherwise; bSet false writes 0, true
            // writes the constant cast to Int16, 8553 or 2138. It uses the direct write path, so
            // as master it is sent at once without timeout tracking.
            WriteValueToCB(b3MonthOr12 ? (Int16)(8553.6 * (bSet ? 1 : 0)) : (Int16)(2138.4 * (bSet ? 1 : 0)), (ushort)(b3MonthOr12 ? 40458 : 40457), false);
        }

        public Int16 GetMaintenancePeriodSet(Boolean b3MonthOr12)
        {
            ushort nReg = (ushort)(b3MonthOr12 ? 40458 : 40457);
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int32 GetMaintenancePeriodActual(Boolean b3MonthOr12)
        {
            int nValue = 0;

            // 32-bit read of 40109/40110 when true and 40096/40097 otherwise; 0 when not cached.
            GetRegisterValue(ref nValue, (ushort)(b3MonthOr12 ? 40109 : 40096), true);

            return nValue;
        }

        public Int32 GetMaintenancePeriodRest(Boolean b3MonthOr12)
        {
            // Remaining days, never negative, rounded half up. Example: set 8553 and actual 553
            // give 8000 / 24 = 333.3, returned as 333.
            return (Int32)((Math.Max(0, GetMaintenancePeriodSet(b3MonthOr12) - GetMaintenancePeriodActual(b3MonthOr12)) / 24.0) + .5);// Convert to day;
        }

        public void ResetMaintenanceHours(Boolean b3MonthOr12)
        {
            // Direct write of 1 to 40261 when true, 40260 otherwise.
            WriteValueToCB(1, (ushort)(b3MonthOr12 ? 40261 : 40260), false);
        }

        public Int16 GetDelatPaAlarm(Int16 nFlow)
        {
            // Fan 1 uses 40104; any other number uses 40105.
            ushort nRegDeltaPa = (ushort)(nFlow == 1 ? 40104 : 40105);
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)nRegDeltaPa, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetPaAl()
        {
            ushort nRegPaAL = 40431;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)nRegPaAL, ref nValue, !MODBUS_MASTER, false);

            return nValue;            
        }

        public void SetPaAl(Boolean bSet)
        {
            WriteValueToCB(bSet ? 1 : 0, 40431, false);
        }

        public void DoPaAlInit()
        {
            WriteValueToCB(1, 40253, false);
        }

        public void DoReset()
        {
            WriteValueToCB(1, 40250, false);
        }

        /// <summary>
        /// Like the other single-register getters here, it returns 0 when the register is not
        /// cached, because the cache lookup replaces the -2 preset.
        /// </summary>
        public Int16 GetPVTStatus()
        {
            ushort nReg = 40086;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetCTStatus()
        {
            ushort nReg = 40085;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetBypassStatus()
        {
            ushort nReg = 40084;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetBypassPos()
        {
            ushort nReg = 40091;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        /// <summary>
        /// Selects the conversion in GetMeasuredUnitFactorConversion; members not handled there
        /// convert with factor 1.
        /// </summary>
        public enum VALUE_TYPE
        {
            NONE = 0,
            AIRFLOW,
            FAN_SETPOINT_SUP,
            FAN_SETPOINT_EXH,
            PRESSURE,
            PRESSURE_CP,
            TEMPERATURE,
            PERCENT, // %
            VOLT,
            HOUR,
            MINUTE,
            SECOND,
            YEAR,
            MONTH,
            DAY,
            DAY_FROM_HOURS, // DAY_FROM_SECONDS
            RPM,
            TENTH_RPM,
        }
        
        /// <summary>
        /// Reads one register, or two as a 32-bit value when b32 is set. Outside SIM mode, 40100
        /// and 40101 are forced to 0 and 100 when the flow unit is %. Example: low 0xFFFF (-1 as
        /// Int16) and high 0 give 65535, since both halves go through ushort.
        /// </summary>
        public Boolean GetRegisterValue(ref Int32 nValue, ushort nRegister, Boolean b32)
        {
            nValue = 0;

            Int16 nValue16 = -2;
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nRegister, ref nValue16, !MODBUS_MASTER))
                return false;

            if (!SIM_MODE)
            {
                string sFlowUnit = "";
                if (nRegister == 40100 && GetFlowUnit(ref sFlowUnit) && sFlowUnit == "%")
                    nValue16 = 0;
                else if (nRegister == 40101 && GetFlowUnit(ref sFlowUnit) && sFlowUnit == "%")
                    nValue16 = 100;
            }
            nValue = nValue16;

            if (b32)
            {
                Int16 nValueHigh16 = -2;
                if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(nRegister + 1), ref nValueHigh16, !MODBUS_MASTER))
                    return false;

                nValue = ((ushort)nValue16) + ((ushort)nValueHigh16 << 16);
            }
            return true;
        }
        
        /// <summary>
        /// Tenths of a degree from 40155; GetT2 to GetT8 do the same at 40156 to 40162. 0.0 when
        /// not cached.
        /// </summary>
        public double GetT1()
        {
            ushort nReg = 40155;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue / 10.0;
        }

        public double GetT2()
        {
            ushort nReg = 40156;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue / 10.0;
        }

        public double GetT3()
        {
            ushort nReg = 40157;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue / 10.0;
        }

        public double GetT4()
        {
            ushort nReg = 40158;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return nValue / 10.0;
        }

        public double GetT5()
        {
            ushort nReg = 40159;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return nValue / 10.0;
        }

        public double GetT6()
        {
            ushort nReg = 40160;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return nValue / 10.0;
        }

        public double GetT7()
        {
            ushort nReg = 40161;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return nValue / 10.0;
        }
        
        public double GetT8()
        {
            ushort nReg = 40162;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return nValue / 10.0;
        }

        /// <summary>
        /// Reads 40108, the same register GetOperatingMode casts to OPERATING_MODE.
        /// </summary>
        public Int16 GetAFdPA()
        {
            ushort nReg = 40108;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return nValue;
        }

        public Int16 GetSetpointOwner()
        {
            ushort nReg = 40443;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return nValue;
        }

        public OPERATING_MODE GetOperatingMode()
        {
            ushort nReg = 40108;
            // The -1 preset is replaced by 0 when 40108 is not cached, so a missing value reads as
            // OFF, not UNDEFINED.
            Int16 nValue = -1;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            return (OPERATING_MODE)nValue;
        }

        public Boolean GetFixedOperatingMode(OPERATING_MODE operationMode)
        {
            // False only for LS, CPf and CPs.
            return (operationMode != OPERATING_MODE.LS && operationMode != OPERATING_MODE.CPf && operationMode != OPERATING_MODE.CPs);
        }
        
        public Boolean GetControlType(ref CONTROLED_BY controledBy) // This value indicates what interface, scheduling, error...has 'Control Right' on unit
        {
            ushort nReg = 40087;
            Int16 nValue = -2;
            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            // 0, which a missing register reads as, is out of range, so false also covers a value
            // not cached yet.
            if (nValue < 1 || nValue > 11)
                return false;

            controledBy = (CONTROLED_BY)nValue;
            return true;
        }

        public void UserStart(Int16 nSelAuto, Int16 nSelSpeed, Int16 nSelBoost)
        {
            // Three queued writes in this order; queue order is send order in
            // WriteRegistersAsynchronous.
            WriteValueToControlBoard(nSelBoost, 40228, false);
            WriteValueToControlBoard(nSelAuto, 40202, false); // set selAUto => reinit 40204
            WriteValueToControlBoard(nSelSpeed, 40203, false);// set Speed Min Nominal Max =>  reinit 40205
        }

        public void UserSpeed(Int16 nSelSpeed)
        {
            WriteValueToControlBoard(nSelSpeed, 40203, false); // set Speed Min Nominal Max
        }

        public void UserAuto(Int16 nSelAuto)
        {
            WriteValueToControlBoard(nSelAuto, 40202, false); // set selAUto
        }
        public void UserBoost(Int16 nSelBoost)
        {
            WriteValueToControlBoard(nSelBoost, 40228, false);
        }

        public void EnableComfort(Boolean bHeat, Boolean bCool)
        {
            // Inverted: enabling writes 0 and disabling 1, matching IsUserHeatEnabled and
            // IsUserCoolEnabled, which read 0 as enabled.
            WriteValueToControlBoard(bHeat ? 0 : 1, 40230, false);
            WriteValueToControlBoard(bCool ? 0 : 1, 40229, false);
        }

        public Boolean IsUserHeatEnabled(ref Boolean bEnabled)
        {
            bEnabled = false;
            ushort nReg = 40230;
            Int16 nValue = -2;
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            bEnabled = (nValue == 0);

            return true;
        }

        public Boolean IsUserCoolEnabled(ref Boolean bEnabled)
        {
            bEnabled = false;
            ushort nReg = 40229;
            Int16 nValue = -2;
            Boolean bHeat = false;
            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true) || !IsUserHeatEnabled(ref bHeat))
                return false;

            // Cool counts as enabled only when heat is disabled and 40229 is 0; false if either
            // register is missing.
            bEnabled = !bHeat && (nValue == 0);

            return true;
        }

        public Boolean GetChangeOver(ref Int16 nValue)
        {
            ushort nReg = 40589; // ModbusChangeOver / CABusyHC/C active True/False
            nValue = -2;

            return GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true);
        }

        public Boolean UserStartFeedback(ref Int16 nSelAuto, ref Int16 nSelSpeed, ref Int16 nSelBoost)
        {
            ushort nReg = 40202;// set selAUto => reinit 40204
            // Each read runs even after a failure, so all three outputs are filled.
            Boolean bRes = GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nSelAuto, !MODBUS_MASTER, true);
            nReg = 40203;// set Speed Min Nominal Max =>  reinit 40205
            bRes &= GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nSelSpeed, !MODBUS_MASTER, true);
            nReg = 40228; // setting boost with start command
            bRes &= GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nSelBoost, !MODBUS_MASTER, true);
            return bRes;
        }

        public Int16 GetModbusComError(TYPE_SENSOR_MODBUS typeSensor)
        {
            ushort nReg = 0;
            // An unknown member returns -2 without reading.
            switch (typeSensor)
            {
                case TYPE_SENSOR_MODBUS.AF:
                    nReg = 40112;
                    break;
                case TYPE_SENSOR_MODBUS.CP1:
                    nReg = 40113;
                    break;
                case TYPE_SENSOR_MODBUS.CP2:
                    nReg = 40114;
                    break;
                case TYPE_SENSOR_MODBUS.CA1:
                    nReg = 40115;
                    break;
                case TYPE_SENSOR_MODBUS.CA2:
                    nReg = 40116;
                    break;
                default:
                    return -2;
            }

            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetInK2()
        {
            ushort nReg = 40153;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetInK3()
        {
            ushort nReg = 40154;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetVminLS()
        {
            ushort nReg = 40438;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetVmaxLS()
        {
            ushort nReg = 40439;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetQatVminLS()
        {
            ushort nReg = 40440;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetQatVmaxLS()
        {
            ushort nReg = 40441;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutKWin()
        {
            ushort nReg = 40186;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutKWout()
        {
            ushort nReg = 40187;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutKWext()
        {
            ushort nReg = 40188;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutEBA()
        {
            ushort nReg = 40174;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutEBA_REV()
        {
            // TAC6 boards report this on 40175, all others on 40174.
            ushort nReg = (ushort)(GetTypeCB() != TYPE_CB.TAC6 ? 40174 : 40175);
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutKWext10()
        {
            ushort nReg = 40174;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutEBA_COOL()
        {
            ushort nReg = 40175;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetOutNV()
        {
            ushort nReg = 40172;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public double GetSetpointFan(Int16 nFan)
        {
            // Fan 1 reads 40056 and any other fan 40057, and the raw value is divided by the
            // setpoint factor. Example: when the unit is V the factor is 10, so 123 becomes 12.3.
            ushort nReg = (ushort)(nFan == 1 ? 40056 : 40057);
            Int16 nValue = -2;
            
            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            Boolean bInteger = false;

            return nValue / GetMeasuredUnitFactorConversion(nFan == 1 ? VALUE_TYPE.FAN_SETPOINT_SUP : VALUE_TYPE.FAN_SETPOINT_EXH, ref bInteger);
        }

        public Boolean HasModulatingBypass()
        {
            ushort nReg = 40025;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            // True only for 1; a missing register reads 0.
            return nValue == 1;
        }

        public Boolean HasKWin() // In register M44023 (KWout contact)  1: KWout , 2: IBA
        {
            ushort nReg = 40022;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue == 1;
        }

        /// <summary>
        /// All four 40550 checks must succeed, else false with bPostheater false. The 40023 reads
        /// inside HasIBA and HasKWout do not affect the return value.
        /// </summary>
        public Boolean HasPostheater(ref Boolean bPostheater)
        {
            bPostheater = false;
            Boolean bEBA, bEBA_REV, bKWext, bKWext10;
            bEBA = bEBA_REV = bKWext = bKWext10 = false;

            if (!HasEBA(ref bEBA) || !HasEBA_REV(ref bEBA_REV) || !HasKWext(ref bKWext) || !HasKWext10(ref bKWext10))
                return false;

            bPostheater = HasIBA() || bEBA || bEBA_REV || HasKWout() || bKWext || bKWext10;
            return true;
        }

        public Boolean HasPostcooler(ref Boolean bPostcooler)
        {
            bPostcooler = false;
            Boolean bEBA_COOl, bEBA_REV;
            bEBA_COOl = bEBA_REV = false;

            if (!HasEBA_COOL(ref bEBA_COOl) || !HasEBA_REV(ref bEBA_REV))
                return false;

            bPostcooler = bEBA_COOl || bEBA_REV;
            return true;
        }

        public Boolean HasKWout()
        {
            // 40023 is shared: 1 means KWout here, 2 means IBA in HasIBA.
            ushort nReg = 40023;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue == 1;
        }

        public Boolean HasIBA()
        {
            ushort nReg = 40023;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue == 2;
        }

        /// <summary>
        /// The 40550 codes overlap between these helpers: 3 counts as EBA and EBA_COOL, 6 as
        /// EBA_COOL and KWext, 11 as EBA_COOL and KWext10.
        /// </summary>
        public Boolean HasEBA(ref Boolean bEBA) // M43410 =1or 3 or 8
        {
            bEBA = false;
            ushort nReg = 40550;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            bEBA = (nValue == 1 || nValue ==3 || nValue == 8);

            return true;
        }

        public Boolean HasEBA_REV(ref Boolean bEBA_REV) // M43410 =4
        {
            bEBA_REV = false;
            ushort nReg = 40550;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            // Codes 4 and 9 count as EBA_REV.
            bEBA_REV = (nValue == 4 || nValue == 9);

            return true;
        }

        public Boolean HasEBA_COOL(ref Boolean bEBA_COOL) // M43410 =2 or3 or 6
        {
            bEBA_COOL = false;
            ushort nReg = 40550;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            bEBA_COOL = (nValue == 2 || nValue == 3 || nValue == 6 || nValue == 11);

            return true;
        }

        public Boolean HasKWext(ref Boolean bKWext) // M43410 =5 6
        {
            bKWext = false;
            ushort nReg = 40550;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            bKWext = (nValue == 5 || nValue == 6);

            return true;
        }

        public Boolean HasKWext10(ref Boolean bKWext10) // M43410 =10 11
        {
            bKWext10 = false;
            ushort nReg = 40550;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            bKWext10 = (nValue == 10 || nValue == 11);

            return true;
        }

        public Boolean IsFlat(ref Boolean bFlat)
        {
            bFlat = false;
            ushort nReg = 40560;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            // Any value above 1 counts as flat.
            bFlat = (nValue > 1);

            return true;
        }

        /// <summary>
        /// Starts at % and returns true with it when 40028 is 1 (a missing 40028 reads 0 and does
        /// not match), or when BW is set and 40031 is 0. Otherwise 40585 decides: 1 gives l/s and
        /// anything else m³/h; if 40585 is not cached the result is false and the unit stays %.
        /// </summary>
        public Boolean GetFlowUnit(ref string sFlowUnit) // BW No Sensor, #21264 just for filter, no more m³/h, l/s
        {
            sFlowUnit = "%";

            ushort nReg = 40028;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            if (nValue == 1) // '%'
                return true;

            if (BW)
            {
                nReg = 40031;
                Int16 nValueBP = -2;

                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValueBP, !MODBUS_MASTER, false);
                if (nValueBP == 0)
                    return true;
            }

            nReg = 40585;
            Int16 nValueExt = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValueExt, !MODBUS_MASTER, true))
                return false;

            if (nValueExt == 1) // l/s
                sFlowUnit = "l/s";
            else
                sFlowUnit = "m³/h";

            return true;
        }

        /// <summary>
        /// In CPs or CPf mode the flow unit applies to one fan chosen by the setpoint owner 40443:
        /// owner 0 for fan 3, owner 1 for fan 1. Otherwise 40055 selects m³/h (0), Pa (1), Pa or V
        /// by 40611 (2), % (3) or l/s (4), and an empty string for anything else; a missing 40055
        /// reads 0 and gives m³/h.
        /// </summary>
        public string GetFlowSetpointUnit(Int16 nFan)
        {
            OPERATING_MODE opeMode = GetOperatingMode();
            // When the mode in 40108 reads OFF, the mode set in 40426 is used; if that is not
            // cached it becomes OFF again.
            if (opeMode == OPERATING_MODE.OFF)
                GetOperatingModeSet(ref opeMode); // Unit is OFF: use the operating mode set, read during the start.

            if ((opeMode == OPERATING_MODE.CPs || opeMode == OPERATING_MODE.CPf) && ((GetSetpointOwner() == 0 && nFan == 3) || (GetSetpointOwner() == 1 && nFan == 1)))
            {
                string sFlow = "";
                GetFlowUnit(ref sFlow);
                return sFlow;
            }

            ushort nReg = 40055; // setpoint unit sup
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            if (nValue == 0)
                return "m³/h";
            else if (nValue == 1)
                return "Pa";
            else if (nValue == 2)
            {// TAC6 only : Selector setpoint feedback continous unit

                nValue = -2;
                GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40611, ref nValue, !MODBUS_MASTER, true);

                // Any non-zero 40611 means Pa; 0, also when not cached, means V.
                if (nValue != 0)
                    return "Pa";

                return "V";
            }
            else if (nValue == 3)
                return "%";
            else if (nValue == 4)
                return "l/s";
            else
                return "";
        }

        public double GetComfortSetpointT()
        {
            ushort nReg = 40059;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);
            // Tenths, as for the other setpoint getters.
            return nValue / 10.0;
        }

        public Int16 GetComfortReference()
        {
            ushort nReg = 40102;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Int16 GetSpeedRX()
        {
            ushort nReg = 40189;
            Int16 nValue = -2;

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, false);

            return nValue;
        }

        public Boolean GetQFans(ref Int16 nQFans)
        {
            ushort nReg = 40423;
            nQFans = -2;

            // nQFans becomes 0 and false is returned when 40423 is missing.
            return GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nQFans, !MODBUS_MASTER, true);
        }

        public Boolean GetHeatSP(ref double dSP)
        {
            dSP = 0;
            ushort nReg = 40425;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            dSP = nValue / 10.0;

            return true;
        }

        public void SetHeatSP(double dValue)
        {
            // Stored in tenths; 40447 and 40454 below use the same scale.
            WriteValueToControlBoard((Int32)(dValue * 10), 40425, false);
        }

        public void SetCoolSP(double dValue)
        {
            WriteValueToControlBoard((Int32)(dValue * 10), 40447, false);
        }

        public void SetFreecoolSP(double dValue)
        {
            WriteValueToControlBoard((Int32)(dValue * 10), 40454, false);
        }

        public Boolean GetCoolSP(ref double dSP)
        {
            dSP = 0;
            ushort nReg = 40447;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            dSP = nValue / 10.0;

            return true;
        }

        public Boolean GetFreecoolingT(ref double dSP)
        {
            dSP = 0;
            ushort nReg = 40454;
            Int16 nValue = -2;

            if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER, true))
                return false;

            dSP = nValue / 10.0;

            return true;
        }

        /// <summary>
        /// Level 1 reads 40575 and level 2 reads 40576, -1 when missing; any other level reads
        /// nothing and returns the -2 preset.
        /// </summary>
        public int AccessCode(Int16 nLevel)
        {
            Int16 nValue = -2;
            if (nLevel == 1 && !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40575, ref nValue, !MODBUS_MASTER, true))
                return -1;

            if (nLevel == 2 && !GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), 40576, ref nValue, !MODBUS_MASTER, true))
                return -1;

            return nValue;
        }

        /// <summary>
        /// Fan 1 reads 40065 to 40068, any other fan 40073 to 40076, into flow, Pa, PWM and RPM in
        /// that order; a missing register leaves 0. Only flow is converted, and its factor differs
        /// from 1 only in SIM mode with a % or l/s unit.
        /// </summary>
        public void GetFanInfo(Int16 nFan, ref Int16 nFlow, ref Int16 nPa, ref Int16 nPWM, ref Int16 nRPM) // m³/h
        {
            //  Get the update register from modbus
            //** 43300	40065	Airflow actual Sup
            //** 43301	40073	Airflow actual Exh
            //43302	40066	Fan parameters Sup / PosInBypass (40067)
            //43303	40074	Fan parameters Exh
            //43304	40081/40082

            Int32 nReg = (nFan == 1 ? 40065 : 40073); // Input registers

            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)nReg, ref nFlow, !MODBUS_MASTER);
            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(nReg + 1), ref nPa, !MODBUS_MASTER);
            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(nReg + 2), ref nPWM, !MODBUS_MASTER);
            GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), (ushort)(nReg + 3), ref nRPM, !MODBUS_MASTER);

            Boolean bInteger = false;
            nFlow = (Int16)(nFlow / GetMeasuredUnitFactorConversion(VALUE_TYPE.AIRFLOW, ref bInteger)); // For postsales unit only %, no need for m3/h,l/s
        }

        /// <summary>
        /// Like ResetReadingInfo but also drops write timeouts and retries, and leaves
        /// FactoryResetDone unchanged.
        /// </summary>
        public virtual void ResetTimeout()
        {
            m_mapRegisterToTimeRead.Clear();
            m_mapRegisterToTimeWrite.Clear();
            m_mapRegisterToRetryRead.Clear();
            m_mapRegisterToRetryWrite.Clear();
            m_nIndexGroupToRead = 0;
            m_bAllRegistersLogged = false;

            ResetGroupToRead();
        }

        /// <summary>
        /// Groups m_arRegToSave, in list order, into runs of consecutive registers, a 32-bit entry
        /// taking two. A run breaks when the next entry does not follow directly, or once it spans
        /// 120 registers. Example: 40001, 40002, 40004 (32-bit), 40006, 40010 give runs
        /// 40001-40002, 40004-40006 and 40010-40010. The list needs ascending order; any other step
        /// also breaks the run.
        /// </summary>
        protected virtual void BuildRegistersListToSave()
        {
            // we need to create list of group of register
            m_arRegToSaveStart = new List<ushort>();
            m_arRegToSaveEnd = new List<ushort>();

            for (Int32 i = 0; i < m_arRegToSave.Count; )
            {
                Int32 nStart = -1, nEnd = 0;
                Int32 nStartTag = i;
                for (; i < m_arRegToSave.Count; i++)
                {
                    if (nStart == -1)
                        nStart = i;
                    nEnd = i;
                    // A 32-bit predecessor expects the next entry 2 higher, a 16-bit one 1 higher;
                    // on a gap the current entry is left to start the next run.
                    if (i > nStartTag && (m_arRegToSave[i - 1] != m_arRegToSave[i] - (m_mapRegisterToType.ContainsKey(m_arRegToSave[i - 1])? 2 :1 )))
                    {
                        nEnd--; break;
                    }
                    // The 120-register cap ends the run on the entry at i; the next run begins after it.
                    if (m_arRegToSave[nEnd] - m_arRegToSave[nStart] + 1 >= 120)
                    {
                        i++; break;
                    }
                }

                m_arRegToSaveStart.Add(m_arRegToSave[nStart]);
                // A run that ends on a 32-bit entry ends on its high word, so that word is read too.
                m_arRegToSaveEnd.Add((ushort)(m_arRegToSave[nEnd] + (m_mapRegisterToType.ContainsKey(m_arRegToSave[nEnd]) ? 1 : 0)));
            }
        }

        public TYPE_CB GetTypeCB()
        {
            // Maps the CID to a board family; anything not listed, including -1, is UNDEFINED.
            if (m_nCIDFromBoard == 26000)
                return TYPE_CB.TAC5_DG;
            else if (m_nCIDFromBoard == 26001)
                return TYPE_CB.TAC5_DT;
            else if (m_nCIDFromBoard == 26002)
                return TYPE_CB.TAC5_DM;
            else if (m_nCIDFromBoard == 26005)
                return TYPE_CB.TAC5_DR;
            else if (m_nCIDFromBoard == 26006)
                return TYPE_CB.TAC6;

            return TYPE_CB.UNDEFINED;
        }

        /// <summary>
        /// Writes a header "SN;&lt;sn&gt;;VS;&lt;maj.min.rev.build&gt;;d/m/y h:m:s" with unpadded
        /// date fields, then one "register;desc;value" line per cached register of each run.
        /// Registers not cached are skipped, and a 32-bit entry is written once with both words
        /// combined. Any exception, a missing Desc included, closes the file and returns false, so
        /// the file may be left partly written.
        /// </summary>
        public Boolean SaveRegisters(String sFile)
        {
            System.IO.StreamWriter writer = null;
            try
            {
                // An existing file is overwritten. The folder of sFile is created if it is missing.
                if (File.Exists(sFile))
                    writer = new System.IO.StreamWriter(sFile, false);
                else
                {
                    // Creates the folder so File.CreateText does not fail on a missing path.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFile)));
                    // Create a file to write to.
                    writer = File.CreateText(sFile);
                }

                // Runs are rebuilt on every save from the list LoadDoc filled.
                BuildRegistersListToSave();

                String sCurrentVersion = String.Format("{0}.{1}.{2}.{3}", m_versionTAC.VER_MAJ, m_versionTAC.VER_MIN,
                                m_versionTAC.VER_REV, m_versionTAC.VER_BUILD);

                String sSerialNumber = m_versionTAC.GetSerialNumberFromRegisters();
                writer.WriteLine(String.Format("SN;{0};VS;{1};{2}/{3}/{4} {5}:{6}:{7}", sSerialNumber, sCurrentVersion,
                    DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
                Int16 nValue16, nValue16High;
                int nValue32;
                ushort nRegister;
                ushort nAdress = Convert.ToUInt16(m_sModbusAddress);
                for (int i = 0; m_arRegToSaveStart != null && i < m_arRegToSaveStart.Count; i++)
                {
                    ushort nStartReg = m_arRegToSaveStart[i];
                    Int16 nQReg = (Int16)(m_arRegToSaveEnd[i] - nStartReg + 1);

                    for (int j = 0; j < nQReg; j++)
                    {
                        nRegister = (ushort)(nStartReg + j);
                        nValue16 = 0;
                        if (!GetRegisterValueReceived(nAdress, nRegister, ref nValue16, !MODBUS_MASTER))
                            continue;

                        if (m_mapRegisterToType.ContainsKey(nRegister))
                        {
                            // The high word is consumed with its low word; if it is missing, the
                            // register is skipped entirely.
                            j++; // Go to the next register
                            nValue16High = 0;
                            if (!GetRegisterValueReceived(nAdress, (ushort)(nRegister+1), ref nValue16High, !MODBUS_MASTER))
                                continue;

                            // Example: low 0x0001 and high 0x0002 give 131073.
                            nValue32 = (ushort)nValue16 + ((ushort)nValue16High << 16);
                        }
                        else
                            nValue32 = nValue16;

                        writer.WriteLine(String.Format("{0};{1};{2}", nRegister, m_mapRegisterToDesc[nRegister], nValue32));
                    }
                }

                writer.Close();
            }
            catch (Exception e)
            {
                if (writer != null)
                    writer.Close();
                Console.WriteLine("The file could not be written:");
                Console.WriteLine(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the divisor from raw register value to displayed value (multiply for the
        /// reverse) and whether the display is a whole number. Temperature, volt, tenth RPM and fan
        /// setpoints in V use 10; pressure CP and fan setpoints in Pa use 100 divided by register
        /// 43003, or by 500 when it is missing; DAY_FROM_HOURS uses 24. In SIM mode flow values in
        /// % use the max airflow / 100 and in l/s about 3.6. Everything else uses 1.
        /// </summary>
        public double GetMeasuredUnitFactorConversion(VALUE_TYPE valueType, ref Boolean bInteger)
        {
            bInteger = true;
            double dFactorConv = 1;

            // For the fan setpoint types this asks GetFlowSetpointUnit, which reads several
            // registers; fan 1 is used for the supply type and fan 3 for all others, PRESSURE_CP
            // included.
            if (valueType == VALUE_TYPE.TEMPERATURE || valueType == VALUE_TYPE.VOLT || valueType == VALUE_TYPE.TENTH_RPM
                || ((valueType == VALUE_TYPE.FAN_SETPOINT_SUP || valueType == VALUE_TYPE.FAN_SETPOINT_EXH)
                && GetFlowSetpointUnit(valueType == VALUE_TYPE.FAN_SETPOINT_SUP ? (Int16)1 : (Int16)3) == "V")) // int16 -> /10 ou *10
            {
                bInteger = false;
                dFactorConv = 10.0;
            }
            else if ((valueType == VALUE_TYPE.PRESSURE_CP || valueType == VALUE_TYPE.FAN_SETPOINT_SUP || valueType == VALUE_TYPE.FAN_SETPOINT_EXH)
                && GetFlowSetpointUnit(valueType == VALUE_TYPE.FAN_SETPOINT_SUP ? (Int16)1 : (Int16)3) == "Pa")
            {// int16 -> /1 ou *1
                bInteger = false;

                ushort nReg = 43003;
                Int16 nValue = -2;

                if (!GetRegisterValueReceived(Convert.ToUInt16(m_sModbusAddress), nReg, ref nValue, !MODBUS_MASTER))
                    nValue = 500;

                // Example: 43003 = 250 gives 0.4, so a raw 100 shows as 250 Pa; a missing 43003
                // gives 0.2.
                dFactorConv = 100.0 / nValue;
            }
            else if (valueType == VALUE_TYPE.DAY_FROM_HOURS)
            {
                dFactorConv = 24;
            }
            else if (m_bSimMode)
            {// In simu mode, value read from par.bin are not converte yet
                if ((valueType == VALUE_TYPE.AIRFLOW) || (valueType == VALUE_TYPE.FAN_SETPOINT_SUP) || (valueType == VALUE_TYPE.FAN_SETPOINT_EXH))
                {
                    string sUnit = GetFlowSetpointUnit(valueType == VALUE_TYPE.FAN_SETPOINT_SUP ? (Int16)1 : (Int16)3);
                    // For AIRFLOW the unit comes from GetFlowUnit, overwriting the setpoint unit;
                    // fan setpoints keep the setpoint unit.
                    Boolean bIsFlowUnit = valueType == VALUE_TYPE.AIRFLOW && GetFlowUnit(ref sUnit); // FAN setpk value depend on flow or Pa 
                    if (bIsFlowUnit || (valueType == VALUE_TYPE.FAN_SETPOINT_SUP || valueType == VALUE_TYPE.FAN_SETPOINT_EXH))
                    {
                        // Example: max airflow 400 gives factor 4, so a raw 200 shows as 50 %.
                        if (sUnit == "%")
                            dFactorConv = m_nMaxAirflow / 100.0;
                        else if (sUnit == "l/s")
                            dFactorConv = 3.5999971200023038; //3600/1000;
                    }
                }
            }

            return dFactorConv;
        }

        public int ConvertExpressionToDataValue(string sEditedValue, DataTAC.VALUE_TYPE valueType)
        {
            Boolean bInteger = false;
            return (int)(Convert.ToDouble(sEditedValue) * GetMeasuredUnitFactorConversion(valueType, ref bInteger));
        }
        
        /// <summary>
        /// Raw value to display text: factor 1 gives the integer as is; an integer type is rounded
        /// half up (50 as DAY_FROM_HOURS gives 50/24 = 2.08, shown as 2); other types show one
        /// decimal, so 215 as TEMPERATURE gives 21.5.
        /// </summary>
        public string ConvertDataValueToExpression(DataTAC.VALUE_TYPE valueType, int nValue)
        {
            Boolean bInteger = false;
            double dFactorConv = GetMeasuredUnitFactorConversion(valueType, ref bInteger);
            if (dFactorConv == 1)
                return String.Format("{0}", nValue);
            else if (bInteger)
                return String.Format("{0}", (int)((nValue / dFactorConv) + .5));
            else
                return String.Format("{0:0.0}", (nValue / dFactorConv));
        }

        /// <summary>
        /// Reads 4-byte records, register then value, each big-endian, merging into the map so a
        /// later record for the same register wins. A trailing record shorter than 4 bytes is
        /// ignored, and FileShare.None refuses sharing while the file is open.
        /// </summary>
        public void LoadParSim(String sFile)
        {
            // Open the stream and read it back.
            using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                while (true)
                {
                    Byte[] buffer = new Byte[4];
                    if (fs.Read(buffer, 0, buffer.Length) != buffer.Length)
                        break;
                    ushort nReg = 0, nValue = 0;
                    // Example: bytes 9C 54 00 05 give register 40020 with value 5.
                    nReg = (ushort)(((ushort)buffer[0] << 8) + (ushort)buffer[1]);
                    nValue = (ushort)(((ushort)buffer[2] << 8) + (ushort)buffer[3]);

                    if (m_mapRegisterToValueSim.ContainsKey(nReg))
                        m_mapRegisterToValueSim[nReg] = nValue;
                    else
                        m_mapRegisterToValueSim.Add(nReg, nValue);
                }
            }
        }

        /// <summary>
        /// Always stores the low word at nReg; the high word goes to nReg+1 only when b32 is set.
        /// Example: 0x00012345 stores 0x2345 and, for 32 bits, 0x0001 at the next register; -1
        /// stores 0xFFFF.
        /// </summary>
        public void SetSimValue(ushort nReg, Int32 nValue, Boolean b32)
        {
            ushort nValueLow = (ushort)(nValue & 0xFFFF);
            ushort nValueHigh = (ushort)((nValue >> 16) & 0xFFFF);

            if (m_mapRegisterToValueSim.ContainsKey(nReg))
                m_mapRegisterToValueSim[nReg] = nValueLow;
            else
                m_mapRegisterToValueSim.Add(nReg, nValueLow);

            if (b32)
            {
                if (m_mapRegisterToValueSim.ContainsKey((ushort)(nReg + 1)))
                    m_mapRegisterToValueSim[(ushort)(nReg + 1)] = nValueHigh;
                else
                    m_mapRegisterToValueSim.Add((ushort)(nReg + 1), nValueHigh);
            }
        }

        /// <summary>
        /// A missing register reads as 0. For 32 bits the high word is shifted into an Int32, so a
        /// high word of 0x8000 or more gives a negative result: high and low of 0xFFFF give -1.
        /// </summary>
        public Int32 GetSimValue(ushort nReg, Boolean b32)
        {
            Int32 nValue = 0;
            ushort nValueLow = 0;
            if (m_mapRegisterToValueSim.ContainsKey(nReg))
                nValueLow = m_mapRegisterToValueSim[nReg];

            if (!b32)
                nValue = nValueLow;
            else
            {
                ushort nValueHigh = 0;
                if (m_mapRegisterToValueSim.ContainsKey((ushort)(nReg + 1)))
                    nValueHigh = m_mapRegisterToValueSim[(ushort)(nReg + 1)];

                nValue = nValueLow + (nValueHigh << 16);
            }
            return nValue;
        }

        /// <summary>
        /// Runs on every ReadRegistersAsynchronous call in SIM mode and derives the status
        /// registers the getters read from the simulation setting registers, so the map acts like a
        /// board: command registers 40250-40252 are cleared, 40020 gets the type from 40600, flags
        /// and units are copied, and the calendar follows the local clock.
        /// </summary>
        private void AdaptSimPar()
        {
            if (!m_bSimMode)
                return;

            // 40250: 0
            // 40251: 0
            // 40252: 0
            SetSimValue(40250, 0, false);
            SetSimValue(40251, 0, false);
            SetSimValue(40252, 0, false);

            // 40020. type of appliance -> CID
            SetSimValue(40020, GetSimValue(40600, true), true); // type of appliance

            // 40022.KWin :                  BypassModulOrStatus -> TACDigiObj -> Bypass -> EnumCOut = BYPASSSTATUS
            // No real mapping -> use 40602 Bypass
            SetSimValue(40022, GetSimValue(40602, false), false);

            // 40023.KWout                   BypassModulOrStatus -> TACDigiObj -> Bypass -> EnumCOut = BYPASSMODUL or KWOUT
            // 40023.IBA :                  BypassModulOrStatus -> TACDigiObj -> Bypass -> EnumCOut = BYPASSMODUL or IBA
            // No real mapping, but easier -> use 40603 Bypass
            SetSimValue(40023, GetSimValue(40603, false), false);

            // 40024.CT                      BypassModulOrStatus -> TACLSObj       -> OperVar       -> CTSupp.Status 
            // No real mapping -> use 40604 Bypass
            SetSimValue(40024, GetSimValue(40604, false), false);

            // 40025.BypassModul Modulation -> BypassModulOrStatus -> TACDigiObj    -> Bypass(MOD/STATUS) 
            // No real mapping -> use 40605 Bypass
            SetSimValue(40025, GetSimValue(40605, false), false);

            // Fan type: 40028.VSD/PC          -> FanCntrlType -> VSD
            //           40606.FSM = 0
            //           40031.VSD/BypassPos-> FanCntrlType -> Position
            //           40607.BypassSwitch = 0
            // With Kit1: 40027.ctom² type     -> Airflow      -> CountTypeAirflow
            //           40608.Kit CA = 0
            SetSimValue((ushort)40027, GetSimValue(40606, false) > 0 ? 1 : 0, false);
            SetSimValue(40028, GetSimValue(40608, false), false);
            SetSimValue(40030, GetSimValue(40606, false), false);
            SetSimValue(40031, GetSimValue(40607, false), false);

            // Free heat and free cool in operation mode must be updated
            if (GetSimValue(40426, false) == 1 && GetSimValue(40608, false) == 1)
            {
                SetSimValue(40426, (ushort)6, false);
            }
            else if (GetSimValue(40426, false) == 6 && GetSimValue(40608, false) == 0)
            {
                SetSimValue(40426, (ushort)1, false);
            }

            // Set Airflow unit according to sensor type and simulation stype
            if (GetSimValue(40608, false) == 0 /* => kit cacio (TAC6) */  && GetSimValue(40426, false) != 4) // CA MODE
            { // % or m³/h
                SetSimValue((ushort)40055, GetSimValue(40585, false) == 0 ? 0 : 4, false);
            }
            else if (GetSimValue(40608, false) == 1 /* => kit ca (TAC6) */  && GetSimValue(40426, false) != 4) // CA MODE
            { // m³/h
                SetSimValue((ushort)40055, (ushort)3, false);
            }
            else if (GetSimValue(40426, false) == 4) // LS
            { // Pa or V
                SetSimValue((ushort)40055, 2, false);
            }

            //40532.BWnosensor  KitCACIOObj -> KitCACio("1": by the presence of KIT CA CIO")
            if (GetSimValue(40022, false) == 1 || GetSimValue(40023, false) == 1 || GetSimValue(40550, false) == 5 || GetSimValue(40550, false) == 6 || GetSimValue(40550, false) == 10 || GetSimValue(40550, false) == 11)
                SetSimValue(40532, 1, false);

            //40400-40407.Calendar          -> TACLSObj             -> finally External3Priority data sent via the Main
            DateTime now;
            now = DateTime.Now;
            SetSimValue((ushort)40400, now.Second, false);
            SetSimValue((ushort)40401, now.Minute, false);
            SetSimValue((ushort)40402, now.Hour, false);
            SetSimValue((ushort)40403, now.Day, false);
            SetSimValue((ushort)40404, now.Month, false);
            SetSimValue((ushort)40405, now.Year, false);
            // Weekdays run from Monday = 0, which keeps the default, to Sunday = 6. After the
            // calendar, 40087 is fixed at 3, which GetControlType reads as VIEWER.
            int DayWeek = 0;
            if (now.DayOfWeek == DayOfWeek.Tuesday) { DayWeek = 1; }
            else if (now.DayOfWeek == DayOfWeek.Wednesday) { DayWeek = 2; }
            else if (now.DayOfWeek == DayOfWeek.Thursday) { DayWeek = 3; }
            else if (now.DayOfWeek == DayOfWeek.Friday) { DayWeek = 4; }
            else if (now.DayOfWeek == DayOfWeek.Saturday) { DayWeek = 5; }
            else if (now.DayOfWeek == DayOfWeek.Sunday) { DayWeek = 6; }
            SetSimValue((ushort)40406, DayWeek, false);
            
            //40087.ControlType  "2": Fire alarm
            SetSimValue((ushort)40087, 3, false);
        }

        /// <summary>
        /// Evaluates a text formula to an Int32, or to EXP_ERROR_CODE cast to Int32 on failure.
        /// Literals are first turned into raw values for valueType. Then the first '+' (subtraction
        /// becomes adding a negative), else '*', else '/' splits the whole expression into left and
        /// right parts evaluated recursively, so + binds loosest; that part is replaced by its
        /// result and the loop repeats. In Boolean mode + is OR, * is AND, comparisons take the
        /// place of /, and results are 1 or 0.
        /// </summary>
        public Int32 ComputeExpression(String sExpression, Boolean bBoolean = false, VALUE_TYPE valueType = VALUE_TYPE.NONE)
        {
            // An empty or blank expression counts as 0, not as an error.
            sExpression = sExpression.Trim(); // Remove all the empty char at the begin and the end
            if (sExpression.Length == 0)
                return 0;

            sExpression = sExpression.Replace(" ", "");
            // Two-character comparisons become single letters so every operator is one character;
            // s, l and d therefore cannot appear in expressions with another meaning.
            sExpression = sExpression.Replace(">=", "s");
            sExpression = sExpression.Replace("<=", "l");
            sExpression = sExpression.Replace("!=", "d");

            Boolean bInteger = false;
            // NONE gives factor 1, which skips the conversion pass; the recursive calls use NONE,
            // so literals are converted only once.
            double dFactorConv = GetMeasuredUnitFactorConversion(valueType, ref bInteger);

            // First we convert all number into data number for the type of data
            char cDigit;
            Boolean bRegOperator = false;
            string sNumAlone = "";
            // A run of digits is converted when the next character is read, e.g. "(21)" as
            // TEMPERATURE becomes "(210)"; digits right after '#' are a register number and stay
            // as they are. After a replacement i jumps past the new text.
            for (short i = 0; dFactorConv != 1.0 && i < sExpression.Length; i++)
            {
                cDigit = sExpression[i];

                if (cDigit == '#') // next decoded number is a register
                    bRegOperator = true;
                else if ((cDigit == '0') || (cDigit == '1') || (cDigit == '2') || (cDigit == '3') || (cDigit == '4') || (cDigit == '5') || (cDigit == '6') || (cDigit == '7') || (cDigit == '8') || (cDigit == '9'))
                {
                    if (!bRegOperator)
                        sNumAlone += cDigit;
                }
                else
                {
                    bRegOperator = false;
                    if (sNumAlone != "")
                    {// new word to analyse
                        string sAvant = sExpression.Substring(0, i - sNumAlone.Length);
                        string sApres = sExpression.Substring(i);
                        // In Boolean mode the literal is kept as an integer instead of being
                        // scaled.
                        sNumAlone = String.Format("{0}", bBoolean ? Convert.ToInt32(sNumAlone) : ConvertExpressionToDataValue(sNumAlone, valueType));
                        sExpression = String.Format("{0}{1}{2}", sAvant, sNumAlone, sApres);
                        i = (short)(sAvant.Length + sNumAlone.Length);
                        sNumAlone = "";
                    }
                }
            }

            dFactorConv = 1;

            // Subtraction becomes adding a negative: "5-3" turns into "5+-3", and the replacements
            // below undo the extra '+' after another operator or at the very start, so "2*-3" and
            // "-4+1" keep their meaning.
            sExpression = sExpression.Replace("-", "+-");
            sExpression = sExpression.Replace("++-", "+-");
            sExpression = sExpression.Replace("*+-", "*-");
            sExpression = sExpression.Replace("/+-", "/-");
            sExpression = sExpression.Replace("=+-", "=-");
            sExpression = sExpression.Replace(">+-", ">-");
            sExpression = sExpression.Replace("<+-", "<-");
            sExpression = sExpression.Replace("s+-", "s-");
            sExpression = sExpression.Replace("l+-", "l-");
            sExpression = sExpression.Replace("d+-", "d-");
            if (sExpression.IndexOf("+-") == 0)
                sExpression = sExpression.Substring(1); // No + before number
    
            double dResult = 0;
            int pos = 0;

            // Each pass evaluates one operator and rewrites the expression; the loop ends when no
            // operator is left or a step fails.
            while (pos >= 0 && dResult != EXP_ERROR_CODE)// Calculation every (*)
            {
                int nAfter = 0;
                int nBefore = 0;
                double dLeft = 0;
                double dRight = 0;
                // An operator at index 0 is a sign, not an operation, which is why pos must be
                // above 0.
                pos = sExpression.IndexOf('+', 0);
                if (pos > 0)
                {
                    // Preset to the error value so a failed operand leaves the pass failed.
                    dResult = EXP_ERROR_CODE;
                    // Without parentheses each operand runs to the end of the string in its
                    // direction and is evaluated recursively, so "2*3+4" computes 2*3 first and
                    // then adds 4.
                    dLeft = ComputeOperand(sExpression, pos, ref nBefore, true, bBoolean); // this call may modify pos because of the 
                    dRight = ComputeOperand(sExpression, pos, ref nAfter, false, bBoolean);

                    if (dLeft != EXP_ERROR_CODE && dRight != EXP_ERROR_CODE)
                    {
                        if (!bBoolean)
                            dResult = dLeft + dRight;
                        else
                        {
                            // OR: a non-zero sum gives 1.
                            if (dLeft + dRight != 0)
                                dResult = 1;
                            else
                                dResult = 0;
                        }
                    }
                }
                else
                {
                    pos = sExpression.IndexOf('*', 0);
                    if (pos > 0)
                    {
                        dResult = EXP_ERROR_CODE;
                        dLeft = ComputeOperand(sExpression, pos, ref nBefore, true, bBoolean);
                        dRight = ComputeOperand(sExpression, pos, ref nAfter, false, bBoolean);

                        if (dLeft != EXP_ERROR_CODE && dRight != EXP_ERROR_CODE)
                        {
                            if (!bBoolean)
                                dResult = dLeft * dRight;
                            else
                            {
                                // AND: a non-zero product gives 1.
                                if (dLeft * dRight != 0)
                                    dResult = 1;
                                else
                                    dResult = 0;
                            }
                        }
                    }
                    else if (!bBoolean)
                    {
                        pos = sExpression.IndexOf('/', 0);
                        if (pos > 0)
                        {
                            dResult = EXP_ERROR_CODE;
                            dLeft = ComputeOperand(sExpression, pos, ref nBefore, true, bBoolean);
                            dRight = ComputeOperand(sExpression, pos, ref nAfter, false, bBoolean);

                            // Division by zero leaves the error value.
                            if (dLeft != EXP_ERROR_CODE && dRight != EXP_ERROR_CODE && dRight!=0)
                                dResult = dLeft / dRight;
                        }
                    }
                    else
                    {// No / on bool
                        // Picks the leftmost of =, >, <, s (>=), l (<=) and d (!=).
                        pos = sExpression.IndexOf('=', 0);

                        int nMin = pos;
                        int nPosY = sExpression.IndexOf('>', 0);

                        nMin = (nPosY >= 0 && (nPosY < nMin || nMin < 0)) ? nPosY : nMin;
                        int nPosL = sExpression.IndexOf('<', 0);

                        nMin = (nPosL >= 0 && (nPosL < nMin || nMin < 0)) ? nPosL : nMin;
                        int nPosS = sExpression.IndexOf('s', 0);

                        nMin = (nPosS >= 0 && (nPosS < nMin || nMin < 0)) ? nPosS : nMin;
                        int nPosI = sExpression.IndexOf('l', 0);

                        nMin = (nPosI >= 0 && (nPosI < nMin || nMin < 0)) ? nPosI : nMin;
                        int nPosD = sExpression.IndexOf('d', 0);
                        
                        nMin = (nPosD >= 0 && (nPosD < nMin || nMin < 0)) ? nPosD : nMin;
                        // Only a comparison after index 0 is evaluated, as for the arithmetic
                        // operators.
                        if (nMin > 0)
                        {
                            dResult = EXP_ERROR_CODE;
                            dLeft = ComputeOperand(sExpression, nMin, ref nBefore, true, bBoolean);
                            dRight = ComputeOperand(sExpression, nMin, ref nAfter, false, bBoolean);

                            if (dLeft != EXP_ERROR_CODE && dRight != EXP_ERROR_CODE)
                            {
                                if (nMin == pos)
                                    dResult = dLeft == dRight ? 1 : 0;
                                else if (nMin == nPosY)
                                    dResult = dLeft > dRight ? 1 : 0;
                                else if (nMin == nPosL)
                                    dResult = dLeft < dRight ? 1 : 0;
                                else if (nMin == nPosS)
                                    dResult = dLeft >= dRight ? 1 : 0;
                                else if (nMin == nPosI)
                                    dResult = dLeft <= dRight ? 1 : 0;
                                else if (nMin == nPosD)
                                    dResult = dLeft != dRight ? 1 : 0;
                            }
                            // pos is set so the replacement step below runs; without a comparison
                            // it keeps what IndexOf('=') returned.
                            pos = nMin;
                        }
              
                    }
                }
    
                // nBefore and nAfter are the operand bounds from ComputeOperand; the text outside
                // them is kept around the result. Example: "(3+4)*2" first replaces "(3+4)" with
                // 7, giving "7*2".
                if (pos >= 0 && dResult != EXP_ERROR_CODE)// Replacing a*b by the result
                {
                    string sAvant = sExpression, sApres = sExpression;

                    if (nBefore > 0)
                        sAvant = sAvant.Substring(0, nBefore);
                    else
                        sAvant = "";

                    if (nAfter <= sApres.Length)
                        sApres = sApres.Substring(nAfter);
                    else
                        sApres = "";

                    sExpression = String.Format("{0}{1}{2}", sAvant, dResult, sApres);
                }
                else if (pos < 0)
                {// we replce #40039 by the value take in the m_modbusRead if data available in the cb
                    // No operator left: if a '#' remains, the text after it is the id. Example:
                    // "#40155" is replaced by the cached value of 40155, or 0 if it is not cached.
                    int pos2 = sExpression.IndexOf('#', 0);
                    int nIntValue = 0;
                    if (pos2 >= 0)
                    {
                        short nMult = 1;
                        // Any '-' left in the text makes the value negative, as in "-#40155".
                        if (sExpression.IndexOf('-', 0) >= 0)
                        {
                            nMult = -1;
                        }

                        sExpression = sExpression.Substring(pos2 + 1);

                        // Internal parameters take precedence over registers; an id that is
                        // neither a parameter nor a number makes Convert.ToUInt16 throw.
                        if (m_mapInternalParameters.ContainsKey(sExpression))
                            nIntValue = Convert.ToInt32(m_mapInternalParameters[sExpression]);
                        else
                            GetRegisterValue(ref nIntValue, Convert.ToUInt16(sExpression), Is32bitsRegister(Convert.ToUInt16(sExpression)));

                        sExpression =String.Format("{0}", nIntValue * nMult);
                    }
                }
            }

            if (dResult != EXP_ERROR_CODE)
            {
                // Division results are truncated toward zero: "7/2" gives 3.
                return (Int32)Convert.ToDouble(sExpression);
            }

            return (Int32)EXP_ERROR_CODE;
        }
        
        private Boolean Is32bitsRegister(ushort nRegister)
        {
            // Registers whose value continues in the next register; ComputeExpression reads these
            // as 32-bit.
            return (nRegister == 40020 
                || nRegister == 40050 
                || nRegister == 40081 
                || nRegister == 40096 
                || nRegister == 40109 
                || nRegister == 40537 
                || nRegister == 40540 
                || nRegister == 40600);
        }

        public void ClearInternalValues()
        {
            m_mapInternalParameters.Clear();
        }
        
        public void UpdateInternalValues(Dictionary<string, string> mapInternalValues)
        {
            foreach (var kvp in mapInternalValues)
            {
                if (m_mapInternalParameters.ContainsKey(kvp.Key))
                    m_mapInternalParameters[kvp.Key] = kvp.Value;
                else
                    m_mapInternalParameters.Add(kvp.Key, kvp.Value);
            }
        }

        public void RemoveInternalValue(String sID)
        {
            if (m_mapInternalParameters.ContainsKey(sID))
                m_mapInternalParameters.Remove(sID);
        }
        
        public Dictionary<string, string> GetInternalValues()
        {
            // Returns a copy, so changes to it do not reach the stored values.
            return new Dictionary<string, string>(m_mapInternalParameters);
        }

        public Boolean IsInternalValue(string sID)
        {
            return m_mapInternalParameters.ContainsKey(sID);
        }
        
        public void SetInternalValue(string sID, string sValue)
        {
            if (m_mapInternalParameters.ContainsKey(sID))
                m_mapInternalParameters[sID] = sValue;
            else
                m_mapInternalParameters.Add(sID, sValue);
        }
        
        public string GetInternalValue(string sID)
        {
            // Empty string when the id is unknown.
            return m_mapInternalParameters.ContainsKey(sID) ? m_mapInternalParameters[sID] : "";
        }

        /// <summary>
        /// Collects the operand on one side of the operator at posOperator, left when bLeft and
        /// right otherwise. Characters are gathered outward until the string ends or a parenthesis
        /// is met, then evaluated with ComputeExpression. nIndexStart receives the operand's outer
        /// boundary for the caller's replacement: the first index of a left operand and the index
        /// just past a right one.
        /// </summary>
        private double ComputeOperand(String sExpression, int posOperator, ref int nIndexStart, Boolean bLeft, Boolean bBoolean)
        {
            /// "3*(4+2)+9" : 
            /// #1 : let me search for '+' to add 2
            /// #2 : let me search for '*' to miltiply 3 and 6
            /// limitation : Only one pair of parenthesses permited and one numer between them
            short i = 1; // to adapt for after or before
            // nNeg sets the scan direction: index posOperator - i*nNeg walks left for 1 and right
            // for -1. nTrigo corrects the final boundary.
            short nNeg = 1; // to adapt iboth before and after
            short nTrigo = 1; // adapt for <, -, (,) charecter
            short nParenthesesStart = -1;
            if (!bLeft)
            {
                nNeg = -1;
                nTrigo = 0; // In case after its (*2
            }
            char cNext = ' ';
            string sNumber = "";
            while ((posOperator - (i * nNeg)) < sExpression.Length && (posOperator - (i * nNeg)) >= 0)
            {
                cNext = sExpression[(posOperator - (i * nNeg))];
                if (cNext == '(' || cNext == ')')
                {
                    short posOppenning = 0; // counter of '(' in '(' or ')' in ')'
                    short posClosing = 1; // Start Changing '(' or ')'
                    double dResult = EXP_ERROR_CODE;
                    // A '(' to the left or a ')' to the right means the operator is inside a
                    // group: the text between the operator and the parenthesis is the operand.
                    if (((cNext == '(') && bLeft) || ((cNext == ')') && !bLeft))
                    {
                        // detect parenteses to calculate it separatly
                        string sBefore;
                        if (bLeft)
                            sBefore = sExpression.Substring(posOperator - ((i - 1) * nNeg), (i - 1));
                        else
                            sBefore = sExpression.Substring(posOperator + 1, (i - 1));
                        // Decreasing nTrigo moves the boundary onto the parenthesis, so the
                        // caller's replacement removes the parenthesis together with the operand.
                        nTrigo--; // number is before ( , remove number lenght
                        dResult = ComputeExpression(sBefore, bBoolean);
                        if (dResult == (Int32)EXP_ERROR_CODE)
                            return EXP_ERROR_CODE;
                        sNumber = String.Format("{0:0.0}", dResult);
                        break;
                    }

                    // Otherwise the operand itself is a group: scan on to the matching
                    // parenthesis, counting nested ones, and evaluate the text inside.
                    while ((posOperator - (i * nNeg) - (posClosing * nNeg)) < sExpression.Length && (posOperator - (i * nNeg) - (posClosing * nNeg)) >= 0)
                    {
                        char cPos = sExpression[(posOperator - (i * nNeg) - (posClosing * nNeg))];
                        if ((cPos == ')' && bLeft) || (cPos == '(' && !bLeft))
                            posOppenning++;
                        else if ((cPos == '(' && bLeft) || (cPos == ')' && !bLeft))
                        {// check for an exact match
                            if (posOppenning == 0)
                            {
                                // search sring for first parenthese: the text just inside the brackets
                                var sNumberTmp = sExpression.Substring(bLeft ? (posOperator - i - posClosing + 1) : (posOperator + i + 1), posClosing - 1);

                                dResult = ComputeExpression(sNumberTmp, bBoolean);
                                if (dResult == (Int32)EXP_ERROR_CODE)
                                    return EXP_ERROR_CODE;
                                // The terms scanned before the group stay in the operand, beside its value.
                                sNumber = bLeft ? String.Format("{0:0.0}", dResult) + sNumber : sNumber + String.Format("{0:0.0}", dResult);

                                // Boundary just beyond the group, so the caller replaces the whole
                                // group.
                                nParenthesesStart = (short)(bLeft ? (posOperator - i - posClosing) : (posOperator - ((i + 1) * nNeg) + posClosing));
                                break;
                            }
                            posOppenning--;
                        }
                        posClosing++;
                    }

                    if (dResult != EXP_ERROR_CODE)
                        break; // The expression has been found
                    return dResult; // problem has been found in calculation
                }

                // Spaces are skipped; any other character, another operator included, becomes part
                // of the operand.
                if (cNext != ' ')
                    sNumber = bLeft ? cNext + sNumber : sNumber + cNext;

                i++;
            }

            double dFinalResult = ComputeExpression(sNumber, bBoolean);
            if (dFinalResult == (Int32)EXP_ERROR_CODE)
                return EXP_ERROR_CODE;
            // Example: in "2*3+4" with '+' at 3, the left scan ends at i = 4 and gives boundary 3
            // - (4 - 1) = 0, and the right scan ends at i = 2 and gives 3 + 2 = 5, the string
            // length.
            nIndexStart = nParenthesesStart >= 0 ? nParenthesesStart : posOperator - ((i - nTrigo) * nNeg);
            return dFinalResult;
        }

        public Boolean RX
        {
            // Set by GetInfoFeedback from register 40027.
            get { return m_bRX; }
            set { m_bRX = value; }
        }

        public Boolean BW
        {
            get { return m_bBW; }
            set { m_bBW = value; }
        }

        public Boolean ALL_REGISTERD_POLLED
        {
            // Exposes m_bAllRegistersLogged; callers may also set it.
            get { return m_bAllRegistersLogged; }
            set { m_bAllRegistersLogged = value; }
        }

        public bool SIM_MODE
        {
            // Read-only; it changes only through LoadDoc.
            get { return m_bSimMode; }
        }
    }
}
