using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Data.SqlClient;
using System.Threading;
using System.Xml;
using ModbusLib;

namespace DataQCLib {
    /* ---------------------- DataQC ---------------------- */
    // classe de gestion des programmes d'essais de type QC
    public class DataQC : DataTACLib.DataTAC {
        /// <summary>
        /// Account name and password that every method joins with the server and database names
        /// from the QC udl file to build its SQL Server connection string.
        /// </summary>
        private string m_gDB_QC_User = "EDNAQC"; // Database user
        private string m_gDB_QC_Pswd = "<password>";
        /// <summary>
        /// Account used in the same way for the label database, which ProcessBarCodes queries for
        /// the unit's CID and customer.
        /// </summary>
        private string m_gDB_LabelSN_User = "sa"; // Database user
        private string m_gDB_LabelSN_Pswd = "<password>"; //

        /// <summary>
        /// Set from the RedoStep attribute of the Config element in LoadDoc; only the text 1 makes
        /// it true, and it is only exposed through REDO_STEP.
        /// </summary>
        private bool m_bRedoStep = false;
        /// <summary>
        /// Set from the PrintLabel attribute of the Config element in LoadDoc, true only for the
        /// text 1, and exposed through PRINT_LABEL.
        /// </summary>
        private bool m_bPrintLabel = false;

        /// <summary>
        /// While false, GetNextGroupRegToRead hands out no register group. RestoreParamAfterQC and
        /// ReadRegistersToSaveAsynchronous clear it; CheckRestoredValues, ResetReadingInfo, EndCom
        /// and ResetTimeout set it again.
        /// </summary>
        private bool m_bCanReadAsync = true; // boolean de validation
        /// <summary>
        /// Makes sure register 40228 is written with 1 only once per barcode session.
        /// WriteDoneEvent sets it after the write to 40549 is confirmed, and GetNextGroupRegToRead
        /// sets it when 40548 and 40549 both read 0. ProcessBarCodes clears it.
        /// </summary>
        private bool m_bBoostReset = false;
        /// <summary>
        /// Once true, GetNextGroupRegToRead skips the groups from 40400 upward. It becomes true
        /// only at the 40600 group, and only when a full poll was logged, the boost was reset and
        /// all pending restore values were read. Any WriteValueCB call clears it.
        /// </summary>
        private bool m_bAllRegistersParLogged = false; //containing only regs with value different from 70000
        /// <summary>
        /// Call counter that CheckRestoredValues uses to pace re-reads and re-queued writes of a
        /// register that does not yet hold its expected value.
        /// </summary>
        private Int16 m_nReadCriticalParamQ = 0; // double lecture des registres à valeur critique
        /// <summary>
        /// Number of complete waiting cycles CheckRestoredValues has spent on the current
        /// mismatching register; at 3 the register is reported as failed.
        /// </summary>
        private Int16 m_nReadCriticalParamQRetry = 0;

        protected string m_sFileParamDir = ""; // répertoire du fichier excel de paramètres
        protected string m_sFileParamDirTarget = ""; // répertoire des images&manuals pour la QC MANUAL
        protected string m_sFileParamName = ""; // nom du fichier excel de paramètres
        protected string m_sFileLabelQC = ""; // chemin du fichier pour étiquette QC
        private string m_sUdl_dbEDNAQC = ""; // chemin fichier udl dbEDNAQC pour communication avec base DORVENEX qui permet de modifier directement l'historique des réceptions
        private string m_sUdl_dbLabelSN = ""; // chemin fichier udl dbLabelSN pour communication avec base LabelSN qui permet de trouver les réceptions en database
        private DateTime m_timeStart; // début du test pour comptabiliser le temps 
        /// <summary>
        /// Holds the TAC_CID_param rows for the type that the CID_Param row gives. ProcessBarCodes
        /// requires exactly one matching row.
        /// </summary>
        protected DataTable m_dataParam = null; // param bruts
        protected DataTable m_dataOperators = null; // param bruts de l'excel
        /// <summary>
        /// Holds the single CID_Param row for the scanned CID. The image getters read file names
        /// from its columns by header text.
        /// </summary>
        protected DataTable m_dataParamRec = null; // param bruts de l'excel
        protected DataTable m_dataAlarms = null; // liste des alarmes
        protected DataTable m_dataVS = null; //   ranges of VS valid for each CID
        protected DataTable m_dataMI = null; //   manuel d'installation
        protected DataTable m_dataMC = null; //   manuel de commissioning
        protected DataTable m_dataSCH = null; //   schemas électriques, OPTION FUTURE
        protected DataTable m_dataCustomCheck = null; // useful to add or remove functional step
        protected DataTable m_dataOptionsAC = null; // useful to select options applied on one AC unit
        protected Int16 m_nSpeedRxSetpoint = 0; // setpoint du fan
        protected string m_sRecOrder = ""; // mandatory numéro de commande
        protected string m_sRecOption = ""; // mandatory numéro d'options
        protected string m_sRecSN = ""; // mandatory numéro du REC
        protected string m_sOperator = ""; // mandatory initiales de l'opérateur
        /// <summary>
        /// Comes from the IdCode column of the label database for the scanned serial number. It
        /// stays -1 when the serial is not found.
        /// </summary>
        protected int m_nRecCID = -1; // REC ID depuis l'excel
        private int m_nCliNumDB = -1; // N° de client depuis la base Clarity
        protected string m_sREC_SN = ""; // S/n du REC - bar code
        protected string m_sCustomer = ""; // nom du client depuis base Clarity
        protected int m_nTypeBW = 0; // BW type: 0 = aucun, 1= fixe, 2 = ajustable
        private bool m_bAirCleaner = false; // certain REC in database could in fact be Air cleaner, need to be confirmed by header barcode
        private string m_sTACtouchVS = ""; //  TACtouState VS number
        private string m_sTACtouchVB = ""; // TACtouState build number
        /// <summary>
        /// Key of the current run in TEST_DATA. At -1 the next StepResult call inserts a new test
        /// row; a full Reset sets it back to -1.
        /// </summary>
        private int m_nTestID = -1;
        /// <summary>
        /// True when the serial number already has a Passed test. SetQCParam then skips the write
        /// to 40611.
        /// </summary>
        private bool m_bUpdateOnly = false;
        /// <summary>
        /// Counts the Failed tests recorded after the latest Passed one for this serial number, as
        /// found by ProcessBarCodes.
        /// </summary>
        private Int16 m_nQFailures = 0;
        protected bool m_bInverse = false;
        protected bool m_bKWin = false;
        protected bool m_bBypassMod = false;
        protected bool m_bKWout = false;
        protected bool m_bNV = false;
        protected bool m_bCT = false;
        protected bool m_bCT_SpringReturn = false;
        protected bool m_bCT_NoSMO = false;
        protected bool m_bAF_BP = false;
        protected bool m_bAF_PA = false;
        protected bool m_bAF_NONE = false;
        protected bool m_bTQ = false;
        protected bool m_bFireBP = false;
        protected bool m_bDrainPump = false;
        protected Int16 m_nLanguage = 0; // 0 english; 1 français; 2 deutsch; 3 nederlands; 4 svensk; 5 danish; 6 norsk; 7 polish; 8 hungarian; 9 italiano; 10 español; 11 ?
        protected Int16 m_nLanguage2 = -1; // 2° langue peut-être 1 si français; 0 si anglais; -1 si absent
        protected bool m_bLiterPerSecond = false;
        protected bool m_b3x230V = false;
        protected bool m_bCO2 = false;
        protected bool m_bRH = false;
        protected bool m_bSurfaceAFTSensor = false;
        protected bool m_bPressostat = false;
        protected bool m_bPotentiometer = false;
        protected bool m_bFilterAlarmPa = false;
        protected bool m_bFilterAlarmModbusSensors = false;
        /// <summary>
        /// -1 after NewTest, 0 once DoSetup has run, and 1 once RestoreParamAfterQC has written the
        /// saved values back.
        /// </summary>
        protected Int16 m_nParamRestored = -1;
        protected int m_nAirflow = 0;
        protected string m_sUnitName = "";
        protected int m_nTQ = 0;
        protected int m_nStartTorque = 0;
        protected int m_nAFdPaMin = 0;
        protected int m_nAFdPaMax = 0;
        protected int m_nKW = 0;
        protected int m_nMinCO2 = 0;
        protected int m_nMaxCO2 = 0;
        protected int m_nVMinCO2 = 0;
        protected int m_nVMaxCO2 = 0;
        protected int m_nQMinCO2 = 0;
        protected int m_nQMaxCO2 = 0;
        protected int m_nMinRH = 0;
        protected int m_nMaxRH = 0;
        protected int m_nVMinRH = 0;
        protected int m_nVMaxRH = 0;
        protected int m_nQMinRH = 0;
        protected int m_nQMaxRH = 0;
        protected int m_nQnominal = 0;
        /// <summary>
        /// Read from the CID_Param row. DoSetup and SetQCParam map 1 and 5 to the 40612 values 1
        /// and 2, and GetKitCA_Image adds the value to the image name when it is 2 to 4.
        /// </summary>
        protected int m_nSensorTypeCA = 0; // un capteur de pression peut-il avoir 5 type différents
        /// <summary>
        /// Maps each register number to the value RestoreParamAfterQC writes back after the test.
        /// The value 70000 means the original is still to be read from the board. Only the first
        /// value recorded for a register is kept, and a full Reset empties the map so nothing from
        /// an earlier unit is restored.
        /// </summary>
        private Dictionary<UInt16, int> m_mapRegisterToValueRestore = new Dictionary<UInt16, int>();
        /// <summary>
        /// Captured by the first GetSpeedRXAt10V call that finds a received value; DoSetup and
        /// Reset set it back to -1.
        /// </summary>
        protected Int16 m_nOrgRXSpeedAt10V = -1; // copie de la valeur initiale de vitesse à 10V de l'extension M-bus
        /// <summary>
        /// Index of the next range read by ReadRegistersToSaveAsynchronous. At -1 the next call
        /// clears the received-value cache and starts again at range 0.
        /// </summary>
        private Int16 m_nIndexGroupToReadWrittables = -1;
        /// <summary>
        /// A value above 0, together with TestHMI, turns on the HMI version lookup in
        /// GetVersionInfo and the 40611 write in SetQCParam.
        /// </summary>
        private Int16 m_nQ_HMI = 0; // QC TACtoucH

        /// <summary>
        /// When true, ProcessBarCodes takes the airflow from the Q_CA_NO_FAN column instead of the
        /// CA-mode airflow column, so it must be set before that call.
        /// </summary>
        private bool m_bQC_WithoutFan = false; //Designed for customer requiring preinstalled unit

        /// <summary>
        /// Bypass kinds passed to GetBA_AF_T to choose the temperature sensor label.
        /// </summary>
        public enum TYPE_BA { NV = 0, BAP = 1, BAM = 2, BACO = 3, BAIN = 4 }
        /// <summary>
        /// Manual kinds for GetCodeManual; each one selects the m_dataMI, m_dataMC or m_dataSCH
        /// table.
        /// </summary>
        public enum TYPE_MANUAL {MI, MC, SCH}

        //-------------------- méthodes --------------------
        public DataQC() { Reset(false); }//constructeur
        /// <summary>
        /// Runs a one-off SQL batch from Querry_QC_AHU_TAC.txt in the application directory against
        /// the QC database and then deletes the file, so the batch runs only once. If the file is
        /// missing, nothing happens. If the connection fails, a message box is shown and the file
        /// is kept.
        /// </summary>
        private void ExecuteQuerryFromFile()
        {
            string sQuerryFile = string.Format("{0}\\Querry_QC_AHU_TAC.txt", m_sDirApp);
            if (!File.Exists(sQuerryFile)) return;
            // The udl file only supplies the server and database names through the OleDb
            // connection object; the SQL connection uses this class's own account.
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return; }

            string sQuerry = "";
            StreamReader srLogFile = null;
            try
            {
                srLogFile = File.OpenText(sQuerryFile);
                while (srLogFile.Peek() >= 0)
                {
                    string sLine = srLogFile.ReadLine();
                    if (sLine.Trim() == "") continue;
                    // Non-blank lines are joined with single spaces, so a statement split over
                    // several lines stays one valid command.
                    if (sQuerry != "") sQuerry += " ";
                    sQuerry += sLine;
                }
                srLogFile.Close();
            }
            catch (Exception E) { MessageBox.Show(E.Message); if (srLogFile != null) srLogFile.Close(); }
            SqlCommand sqlCommand = new SqlCommand(sQuerry, sqlConnRec);
            sqlCommand.ExecuteNonQuery();
            sqlConnRec.Close();
            // Deleting the file after the batch runs means a later call finds no file and returns
            // at once.
            File.Delete(sQuerryFile);
        }

        /// <summary>
        /// Reads Config.xml through LoadDoc, then fills the alarm, operator, software-version,
        /// manual and air-cleaner option tables from sheets of the parameter workbook. It returns
        /// false without loading any sheet when the shipped-serial CSV or the workbook is missing.
        /// The workbook name comes from the NameParam config attribute, so LoadDoc must set it
        /// first.
        /// </summary>
        public bool LoadData() { // chargement fichier excel de param & nom port com
            LoadDoc(m_sDirApp + "\\Config.xml"); // lecture fichier config
            // The workbook and all images are read from the Data folder under the application
            // directory, not from the DirParam config value.
            m_sFileParamDirTarget = string.Format("{0}\\Data", m_sDirApp);

            m_sFileSN = string.Format("{0}\\Data\\Shipped_Serial_Numbers.csv", m_sDirApp);
            string sFileParamPathTarget = string.Format("{0}\\{1}", m_sFileParamDirTarget, m_sFileParamName);
            if (!File.Exists(m_sFileSN) || !File.Exists(sFileParamPathTarget)) return (false);
            //lecture des données dans le fichier Excel
            string strConnection = string.Format("Provider=Microsoft.Jet.OLEDB.4.0; data source={0}; Extended Properties=Excel 8.0;", sFileParamPathTarget);
            //lecture des alarmes
            OleDbDataAdapter dbAdapa = new OleDbDataAdapter("SELECT * FROM [Alarms$]", strConnection);
            // Each sheet is filled into a new DataSet, so each field ends up holding one table
            // from one sheet.
            DataSet dataSet = new DataSet();
            dbAdapa.Fill(dataSet, "Alarms");
            m_dataAlarms = dataSet.Tables["Alarms"];
            //lecture des opérateurs
            dbAdapa = new OleDbDataAdapter("SELECT * FROM [Initials$]", strConnection);
            dataSet = new DataSet();
            dbAdapa.Fill(dataSet, "Initials");
            m_dataOperators = dataSet.Tables["Initials"];
            // lecture des plages de valeurs valides pour chaque sonde (VS)
            dbAdapa = new OleDbDataAdapter("SELECT * FROM [SoftwareUpdate$]", strConnection);
            dataSet = new DataSet();
            dbAdapa.Fill(dataSet, "SoftwareUpdate");
            m_dataVS = dataSet.Tables["SoftwareUpdate"];
            // lecture des manuels d'installation
            dbAdapa = new OleDbDataAdapter("SELECT * FROM [MI$]", strConnection);
            dataSet = new DataSet();
            dbAdapa.Fill(dataSet, "MI");
            m_dataMI = dataSet.Tables["MI"];
            // lecture des manuels de commissioning
            dbAdapa = new OleDbDataAdapter("SELECT * FROM [MC$]", strConnection);
            dataSet = new DataSet();
            dbAdapa.Fill(dataSet, "MC");
            m_dataMC = dataSet.Tables["MC"];
            // lecture des Options pour AirCleaner
            dbAdapa = new OleDbDataAdapter("SELECT * FROM [OptionsAirCleaner$]", strConnection);
            dataSet = new DataSet();
            dbAdapa.Fill(dataSet, "OptionsAirCleaner");
            m_dataOptionsAC = dataSet.Tables["OptionsAirCleaner"];

            return (true);
        }

        /// <summary>
        /// After the base class loads the XML, reads the attributes of the single Config element
        /// into file paths and flags. It then reads the children of a single
        /// WritableRegistersToSaveAfterQC element into the list of registers to save. Nothing is
        /// read when either element is missing or repeated, and the method returns false only when
        /// the base load fails.
        /// </summary>
        public override bool LoadDoc(string sFile) {
            if (!base.LoadDoc(sFile)) return(false);
            //lecture fichier config
            XmlNodeList nodes = m_docConfig.GetElementsByTagName("Config");
            XmlNode node = null;
            if (nodes.Count == 1) {
                node = nodes.Item(0);
                for (Int16 i = 0; node != null && i < node.Attributes.Count; i++) {
                    // Attributes are matched by exact name, and unknown names are ignored.
                    if (node.Attributes[(int)i].Name == "DirParam") m_sFileParamDir = node.Attributes[(int)i].Value;
                    else if (node.Attributes[(int)i].Name == "NameParam") m_sFileParamName = node.Attributes[(int)i].Value;
                    else if (node.Attributes[(int)i].Name == "FileLabelQC") m_sFileLabelQC = node.Attributes[(int)i].Value;
                    else if (node.Attributes[(int)i].Name == "Udl_dbEDNAQC") m_sUdl_dbEDNAQC = node.Attributes[(int)i].Value;
                    else if (node.Attributes[(int)i].Name == "Udl_dbLabelSN") m_sUdl_dbLabelSN = node.Attributes[(int)i].Value;
                    else if (node.Attributes[(int)i].Name == "RedoStep") m_bRedoStep = node.Attributes[(int)i].Value == "1";
                    else if (node.Attributes[(int)i].Name == "PrintLabel") m_bPrintLabel = node.Attributes[(int)i].Value == "1";
                }
                // The register list is read only when a Config element exists, because this block
                // sits inside that check.
                nodes = m_docConfig.GetElementsByTagName("WritableRegistersToSaveAfterQC");
                node = null;
                if (nodes.Count == 1) 
                {
                    node = nodes.Item(0);
                    Int16 nNodeToRead = 0;
                    while (node != null && nNodeToRead < node.ChildNodes.Count)
                    {
                        XmlNode registerNode = node.ChildNodes.Item(nNodeToRead);
                        // Child nodes without attributes, such as XML comments (whose Attributes
                        // is null), are skipped.
                        if (registerNode == null || registerNode.Attributes == null || registerNode.Attributes.Count == 0) { nNodeToRead++; continue; }
                        for (Int16 i = 0; registerNode != null && i < registerNode.Attributes.Count; i++) {
                            // In each element Num must come before Desc and Type_32, because those
                            // two attach to the last register added. A Desc with no register added
                            // yet throws ArgumentOutOfRangeException, and a repeated Num makes the
                            // dictionary Add throw ArgumentException.
                            if (registerNode.Attributes[(int)i].Name == "Num") m_arRegToSave.Add(Convert.ToUInt16(registerNode.Attributes[(int)i].Value));
                            else if (registerNode.Attributes[(int)i].Name == "Desc") m_mapRegisterToDesc.Add(m_arRegToSave[m_arRegToSave.Count - 1], registerNode.Attributes[(int)i].Value);
                            else if (registerNode.Attributes[(int)i].Name == "Type_32") m_mapRegisterToType.Add(m_arRegToSave[m_arRegToSave.Count - 1], 1);
                        }
                        nNodeToRead++;
                    }
                }
            }
            return(true);
        }

        public DataTable ParamOperators() { return(m_dataOperators); } //en cas de besoin de récupérer opérateurs

        /// <summary>
        /// Finds the SoftwareUpdate row whose first column equals the CID read from the board and
        /// fills m_versionTAC with the application and EEPROM paths, latest version and minimum
        /// hardware version. The files are copied next to the executable, and the paths are
        /// switched to those copies. Returns 0 when no row matches, 2 when the copies are still
        /// missing after waiting, and 1 on success.
        /// </summary>
        public Int16 GetVersionInfo() {
            foreach(DataRow dataRowFile in m_dataVS.Rows) {
                if (dataRowFile[0].ToString() == string.Format("{0}", m_nCIDFromBoard)) {
                    // Doubled backslashes in the cells are turned into single ones before the
                    // paths are used.
                    m_versionTAC.FILE_APP = dataRowFile[1].ToString().Replace("\\\\", "\\");
                    m_versionTAC.FILE_EEPROM = dataRowFile[2].ToString().Replace("\\\\", "\\");
                    m_versionTAC.LAST_VERSION = dataRowFile[3].ToString();
                    m_versionTAC.VH_MIN = dataRowFile[5].ToString(); // version hardware minimum

                    // Splitting on backslashes isolates the file name; for example, a cell ending
                    // in \\dir\\app.pfc gives app.pfc, which is copied into the application
                    // directory. For TAC6 boards the application file is always copied over any
                    // existing copy; for other boards it is copied only when absent.
                    string[] sArr = m_versionTAC.FILE_APP.Replace("\\", ";").Split(';');
                    if (sArr.Length > 0) { //isolation du nom de fichier
                        string sSourceFileApp = string.Format("{0}\\{1}", m_sDirApp, sArr[sArr.Length - 1]);
                        if (!File.Exists(sSourceFileApp) || GetTypeCB() == TYPE_CB.TAC6) File.Copy(m_versionTAC.FILE_APP, sSourceFileApp, true);
                        m_versionTAC.FILE_APP = sSourceFileApp;
                        m_versionTAC.FILE_APP_NAME = sArr[sArr.Length - 1];
                    }
                    sArr = m_versionTAC.FILE_EEPROM.Replace("\\", ";").Split(';');
                    if (sArr.Length > 0) {
                        m_versionTAC.FILE_EEPROM_NAME = sArr[sArr.Length - 1];
                        // An empty EEPROM cell leaves FILE_EEPROM unchanged and FILE_EEPROM_NAME
                        // empty, so the wait below does not check for an EEPROM file.
                        if (sArr[sArr.Length - 1].Trim() != "") {
                            string sSourceFileEeprom = string.Format("{0}\\{1}", m_sDirApp, sArr[sArr.Length - 1]);
                            if (!File.Exists(sSourceFileEeprom)) File.Copy(m_versionTAC.FILE_EEPROM, sSourceFileEeprom);
                            m_versionTAC.FILE_EEPROM = sSourceFileEeprom;
                        }
                    }
                    // Waits up to 25 times 200 ms, about 5 s, for the copied files to appear. When
                    // the time is used up the loop ends with nRetry at 26, which the next check
                    // reports as 2.
                    Int16 nRetry = 0;
                    while (nRetry++ < 25 && (!File.Exists(m_versionTAC.FILE_APP) || m_versionTAC.FILE_EEPROM_NAME != "" && !File.Exists(m_versionTAC.FILE_EEPROM))) Thread.Sleep(200);
                    if (nRetry >= 25) return(2);

                    // The HMI software version is searched only when the HMI test is on and Q_HMI
                    // is above 0. Everything from the first backslash-TAC in the application path
                    // is replaced by a fixed folder name, and .pfc files are listed there.
                    if (TestHMI() && Q_HMI > 0) { //détermination version TACtouch
                        m_sTACtouchVS = "";
                        m_sTACtouchVB = "";
                        string sTACtouchPath = dataRowFile[1].ToString().Replace("\\\\", "\\");//TAC6\2.10.0_1.8.0.pfc
                        Int32 nPosDelimiter = sTACtouchPath.IndexOf("\\TAC");
                        if (nPosDelimiter > 0) {
                            sTACtouchPath = sTACtouchPath.Substring(0, nPosDelimiter) + "\\TACtouch\\";
                            Int32 nInfoMax = 0;
                            string sFileFilter = "*.pfc";
                            DirectoryInfo hdDirectoryInWhichToSearch = new DirectoryInfo(sTACtouchPath);
                            FileInfo[] filesInDir = hdDirectoryInWhichToSearch.GetFiles(sFileFilter);
                            foreach (FileInfo foundFile in filesInDir) {
                                string sTACtouchVS = foundFile.Name;//2.10.0_1.8.0.pfc
                                string sTacVS = "";
                                string sTacVB = "";
                                // The extension is removed, and the rest of the name is split on
                                // underscores into version parts.
                                if (foundFile.Name.IndexOf('.') >= 0) sTACtouchVS = foundFile.Name.Substring(0, foundFile.Name.LastIndexOf('.')).Trim(); //2.10.0_1.8.0 ou S2.10.0_C1.8.0
                                string[] sTACtouchVer = sTACtouchVS.Split('_');//2.10.0 1.8.0 ou S2.10.0 C1.8.0
                                foreach (string sVer in sTACtouchVer) {
                                    // A part starting with S0 sets the software version and a part
                                    // starting with C0 sets the build version, each without its
                                    // first letter. After each part the pair is scored with
                                    // GetNumVS, and the highest score over all files keeps its
                                    // pair in m_sTACtouchVS and m_sTACtouchVB.
                                    if (sVer.IndexOf("S0") == 0) sTacVS = sVer.Substring(1); 
                                    else if (sVer.IndexOf("C0") == 0) sTacVB = sVer.Substring(1);
                                    List<Int16> arValidity = new List<Int16>();
                                    arValidity.Add(1000); // 2 chiffres
                                    arValidity.Add(100); // 1 chiffre
                                    arValidity.Add(100); // 1 chiffre
                                    arValidity.Add(100); // 1 chiffre
                                    arValidity.Add(100); // 1 chiffre
                                    Int32 nInfo = VersionTAC.VersionTAC.GetNumVS(sTacVS + "." + sTacVB, arValidity);
                                    if (nInfoMax < nInfo) {
                                        nInfoMax = nInfo;
                                        m_sTACtouchVS = sTacVS;
                                        m_sTACtouchVB = sTacVB;
                                    }
                                }
                            }
                        }
                    }
                    return(1);
                }
            }
            return(0);
        }

        /// <summary>
        /// Clears per-unit state. With bVersionInfoOnly, only the update flag, the RX speed
        /// setpoint and the failure count are cleared after the base reset; barcode data, option
        /// flags and recorded restore values are kept. A full reset also restarts the test clock
        /// and sets m_nTestID to -1, so the next StepResult opens a new test row.
        /// </summary>
        public override void Reset(bool bVersionInfoOnly) {
            base.Reset(bVersionInfoOnly);
            m_bUpdateOnly = false;
            m_nSpeedRxSetpoint = 0; // RAZ
            m_nQFailures = 0;
            if (bVersionInfoOnly) return;
            // Emptying the restore map means values recorded for an earlier unit are never written
            // to the next one.
            m_mapRegisterToValueRestore.Clear();

            m_sRecOrder = "";
            m_sRecOption = "";
            m_sRecSN = "";
            m_timeStart = DateTime.Now;
            m_nTestID = -1;
            m_nRecCID = -1;
            CLI_NUM_DB = -1;
            m_sCustomer = "";
            m_nRecCID_PS = -1;
            m_sREC_SN = "";
            m_nTypeBW = 0;
            m_bKWin = false;
            m_bBypassMod = false; // KW W bypass modulant
            m_bKWout = false;
            m_bNV = false;
            m_bCT = false;
            m_bCT_SpringReturn = false;
            m_bCT_NoSMO = false;
            m_bAF_BP = false; // antifrost protection
            m_bAF_PA = false;
            m_bAF_NONE = false;
            m_bTQ = false; // Torque control mode CA
            m_bFireBP = false;
            m_bDrainPump = false;
            m_nLanguage = 0;
            m_nLanguage2 = -1;
            m_bLiterPerSecond = false; // l/s or m3/h
            m_b3x230V = false; // 3x230 or 3x400
            m_bCO2 = false;
            m_bRH = false;
            m_bSurfaceAFTSensor = false;
            m_bInverse = false;
            m_bPressostat = false;
            m_bPotentiometer = false;
            m_bFilterAlarmPa = false;
            m_bFilterAlarmModbusSensors = false;
            m_nAirflow = 0; // debit nominal en m3/h
            m_sUnitName = "";
            m_bRX = false;
            m_bBW = false; // BYPASS WHEEL
            m_nTQ = 0;
            m_nStartTorque = 0;
            m_nAFdPaMin = 0;
            m_nAFdPaMax = 0;
            m_nKW = 0;
            m_nMinCO2 = 0;
            m_nMaxCO2 = 0;
            m_nVMinCO2 = 0;
            m_nVMaxCO2 = 0;
            m_nQMinCO2 = 0;
            m_nQMaxCO2 = 0;
            m_nMinRH = 0;
            m_nMaxRH = 0;
            m_nVMinRH = 0;
            m_nVMaxRH = 0;
            m_nQMinRH = 0;
            m_nQMaxRH = 0;
            m_nQnominal = 0;
            m_nSensorTypeCA = 0;
            m_nOrgRXSpeedAt10V = -1;
        }

        /// <summary>
        /// Returns the last value given to SetSpeedRX; it is 0 after any Reset.
        /// </summary>
        public Int16 GetRxSpeedSetpoint() { return(m_nSpeedRxSetpoint); }

        /// <summary>
        /// Identifies the unit from its serial number, order and option barcode. It records the
        /// serial in REC_DATA, counts earlier failures, reads CID, customer and product code from
        /// the label database, and checks them against the barcode. It then loads the unit's
        /// parameter rows from the workbook, decodes the option characters into flags and writes
        /// them back to REC_DATA. It returns false with a reason in sResult, or after a message box
        /// when a database cannot be opened. sOptions needs at least 18 characters; positions 18
        /// and 19 are optional.
        /// </summary>
        public bool ProcessBarCodes(DateTime timeStart, string sOrder, string sOptions, string sREC_SN, string sOperator, ref string sTypeRec, ref bool bInverse, ref string sResult) //lecture bar codes dans DB DORVENEX et fichier Excel
        {
            // Clearing this allows 40228 to be written once more for the new unit.
            m_bBoostReset = false;
            m_sREC_SN = sREC_SN;
            m_nRecCID = -1;
            m_nRecCID_PS = -1;
            m_sOperator = sOperator;
            sResult = "";
            bInverse = false;
            //lecture de la base de données  
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return (false); }
            string sSqlCommand = "SELECT ORDER_NUMBER FROM REC_DATA WHERE SERIAL_NUMBER = @SN";
            SqlCommand sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            // A null serial is bound as an empty string. The same command object, with its @SN
            // parameter, is reused for the later REC_DATA and TEST_DATA queries and for the final
            // UPDATE.
            sqlCommands.Parameters.AddWithValue("@SN", sREC_SN ?? "");
            SqlDataAdapter sqlDataAdap = new SqlDataAdapter(sqlCommands);
            DataTable dataTable = new DataTable();
            sqlDataAdap.Fill(dataTable);
            // An unknown serial gets a new REC_DATA row with 0 in its second serial column, and
            // its failure count stays at the value Reset left.
            if (dataTable.Rows.Count == 0) { // nouveau REC
                m_bUpdateOnly = false; // encore besoin des lignes supp pour ajouter des comptes rendus d'alarmes
                sSqlCommand = "INSERT INTO REC_DATA (SERIAL_NUMBER, DORVENEX_SERIAL_NUMBER) VALUES (@SN, 0)";
                sqlCommands.CommandText = sSqlCommand;
                sqlCommands.ExecuteNonQuery();
            }
            else { // on met à jour le TEST
                // m_bUpdateOnly becomes true when any Passed test exists. Failures are then
                // counted only among tests whose TEST_ID is above that of the last Passed row
                // returned; for example, Passed ids 10 and 14 with Failed ids 12, 15 and 16 give
                // 2.
                sSqlCommand = "SELECT [TEST_ID] FROM [TEST_DATA] WHERE [STATUS] = 'Passed' AND SERIAL_NUMBER = @SN";
                sqlCommands.CommandText = sSqlCommand;
                sqlCommands.ExecuteNonQuery();
                sqlDataAdap = new SqlDataAdapter(sqlCommands);
                dataTable = new DataTable();
                sqlDataAdap.Fill(dataTable);
                m_bUpdateOnly = dataTable.Rows.Count > 0;
                Int32 nTestID = 0;
                if (dataTable.Rows.Count > 0) nTestID = Convert.ToInt32(dataTable.Rows[dataTable.Rows.Count - 1]["TEST_ID"].ToString());
                sSqlCommand = string.Format("SELECT [TEST_ID] FROM [TEST_DATA] WHERE [STATUS] = 'Failed' AND SERIAL_NUMBER = @SN AND TEST_ID > {0}", nTestID);
                sqlCommands.CommandText = sSqlCommand;
                sqlCommands.ExecuteNonQuery();
                sqlDataAdap = new SqlDataAdapter(sqlCommands);
                dataTable = new DataTable();
                sqlDataAdap.Fill(dataTable);
                m_nQFailures = (Int16)dataTable.Rows.Count;
            }

            //lecture dans base de donnée pour obtenir CID à partir de S/N, il ne s'agit pas de DORVENEX_SERIAL_NUMBER
            dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbLabelSN));
            SqlConnection sqlConnLabel = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_LabelSN_User, m_gDB_LabelSN_Pswd));
            try { sqlConnLabel.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); sqlConnRec.Close(); return (false); }
            sSqlCommand = "SELECT IdCode, CustNr, CustName, RcCode FROM TLabelSN01 WHERE SN = @SN";
            SqlCommand sqlCommandSNs = new SqlCommand(sSqlCommand, sqlConnLabel);
            sqlCommandSNs.Parameters.AddWithValue("@SN", sREC_SN ?? "");
            Int32 nRecTypeFromDB = 0;
            sqlDataAdap = new SqlDataAdapter(sqlCommandSNs);
            dataTable = new DataTable();
            sqlDataAdap.Fill(dataTable);
            // When the serial is not in the label database, m_nRecCID stays -1 and the product
            // code stays 0. The six-character barcode prefix can equal neither, so the check below
            // returns false.
            if (dataTable.Rows.Count > 0) {
                m_nRecCID = Convert.ToInt32(dataTable.Rows[0]["IdCode"].ToString());
                CLI_NUM_DB = Convert.ToInt32(dataTable.Rows[0]["CustNr"].ToString());
                nRecTypeFromDB = Convert.ToInt32(dataTable.Rows[0]["RcCode"].ToString());
            }
            // The customer query still runs on this closed connection, because SqlDataAdapter.Fill
            // opens a closed connection for its own use and closes it afterwards.
            sqlConnLabel.Close();
            // read customer name
            sSqlCommand = string.Format("SELECT CustName FROM TCustomer01 WHERE CustNr = {0}", CLI_NUM_DB);
            sqlCommandSNs = new SqlCommand(sSqlCommand, sqlConnLabel);
            sqlDataAdap = new SqlDataAdapter(sqlCommandSNs);
            dataTable = new DataTable();
            sqlDataAdap.Fill(dataTable);
            if (dataTable.Rows.Count > 0) m_sCustomer = dataTable.Rows[0]["CustName"].ToString();
            sqlConnLabel.Close();
            //check if is air cleaner
            m_bAirCleaner = nRecTypeFromDB == 870013 || nRecTypeFromDB == 870024;//Bag Type or Cell Type
            
            // determination of the des options CB from barcode
            /* identification from barcodes */
            string sOptionForComp = sOptions.Substring(0, 6);
            if (sOptionForComp != string.Format("{0}", m_nRecCID) && sOptionForComp != string.Format("{0}", nRecTypeFromDB)) { //alerte lors de différences 
                sResult = "Résultat: test échoué.\r\nCID bon de commande différent de celui correspondant au n° de série sur étiquette grise!";
                sqlConnRec.Close();
                return(false);
            }
                //lecture des paramètres de client dans fichier Excel
                string sFileParamTargetPath = string.Format("{0}\\{1}", m_sFileParamDirTarget, m_sFileParamName);
                string sExcelConnect = string.Format("Provider=Microsoft.Jet.OLEDB.4.0; data source={0}; Extended Properties=Excel 8.0;", sFileParamTargetPath);
                //lecture des plages de valeurs valides pour chaque sonde (VS)
                sSqlCommand = string.Format("SELECT * FROM [CID_Param$] WHERE [Scanned CID(TYPE_CID)] = {0}", m_nRecCID);
                OleDbDataAdapter dbAdapa = new OleDbDataAdapter(sSqlCommand, sExcelConnect);
                DataSet dataSet = new DataSet();
                dbAdapa.Fill(dataSet, "CID_Param");
                m_dataParamRec = dataSet.Tables["CID_Param"];
                if (m_dataParamRec.Rows.Count == 0) {
                    sResult = "Aucune ligne pour ce REC ID";
                    sqlConnRec.Close();
                    return(false);
                }
                else if (m_dataParamRec.Rows.Count > 1) {
                    sResult = "Plusieurs lignes pour ce REC ID";
                    sqlConnRec.Close();
                    return(false);
                }
                else {
                    DataRow dataRow = m_dataParamRec.Rows[0];
                    m_nRecCID_PS = Convert.ToInt32(dataRow["REC_TYPE_CID"]);
                    // Convert throws InvalidCastException for an empty (DBNull) cell, so each
                    // optional column keeps the value it had before this call.
                    try { m_nSensorTypeCA = Convert.ToInt32(dataRow["Type CA Sensor_0 or empty=0-10V; 1=COM"]); }
                    catch (InvalidCastException) { /*default value*/ }
                    sSqlCommand = string.Format("SELECT * FROM [TAC_CID_param$] WHERE TYPE = {0}", m_nRecCID_PS);
                    dbAdapa = new OleDbDataAdapter(sSqlCommand, sExcelConnect);
                    dataSet = new DataSet();
                    dbAdapa.Fill(dataSet, "TAC_CID_Param");
                    m_dataParam = dataSet.Tables["TAC_CID_Param"];
                    // Select applies the TYPE filter again to the loaded table so that zero or
                    // several matches can be rejected.
                    DataRow[] arDataParamRows = m_dataParam.Select(string.Format("Type = {0}", m_nRecCID_PS));
                    if (arDataParamRows.Length == 0) {
                        sResult = "Aucune ligne pour ce REC ID (PS)";
                        sqlConnRec.Close();
                        return(false);
                    }
                    else if (arDataParamRows.Length > 1) {
                        sResult = "Plusieurs lignes pour ce REC ID (PS)";
                        sqlConnRec.Close();
                        return(false);
                    }
                    else {
                        try { m_nAirflow = QC_WithoutFan? Convert.ToInt32(arDataParamRows[0]["Q_CA_NO_FAN"]) : Convert.ToInt32(arDataParamRows[0]["débit (CA Mode)"]); }
                        catch (InvalidCastException) { /*default value*/ }
                        // sTypeRec receives the unit name. When the cell is empty the cast throws,
                        // sTypeRec keeps the caller's value, and the check below fails only if
                        // that value is empty.
                        try { m_sUnitName = (string)arDataParamRows[0][m_dataParam.Columns["Unit Name"].Ordinal]; sTypeRec = m_sUnitName; }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nTypeBW = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["BW"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        if (sTypeRec == "") {
                            sResult = "REC TYPE non déterminé";
                            sqlConnRec.Close();
                            return(false);
                        }//
                        try { m_nTQ = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["% débit max (TQ Mode)"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try {
                            m_nStartTorque = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["% Start torque"].Ordinal]);
                            // A zero or negative start torque becomes 20, and so does an empty
                            // cell through the catch below.
                            if (m_nStartTorque <= 0) m_nStartTorque = 20;
                        }
                        catch (InvalidCastException) { /*default value*/ m_nStartTorque = 20; }
                        try { m_nAFdPaMin = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["AF dPa MIN"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nAFdPaMax = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["AF dPa MAX"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nKW = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["KW 3P (0 si monophasé)"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nMinCO2 = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["MIN_CO2"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nMaxCO2 = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["MAX_CO2"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nVMinCO2 = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["VMIN_CO2"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nVMaxCO2 = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["VMAX_CO2"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nQMinCO2 = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["QMIN_CO2"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nQMaxCO2 = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["QMAX_CO2"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nMinRH = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["MIN_RH"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nMaxRH = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["MAX_RH"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nVMinRH = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["VMIN_RH"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nVMaxRH = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["VMAX_RH"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nQMinRH = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["QMIN_RH"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nQMaxRH = Convert.ToInt32(arDataParamRows[0][m_dataParam.Columns["QMAX_RH"].Ordinal]); }
                        catch (InvalidCastException) { /*default value*/ }
                        try { m_nQnominal = Convert.ToInt32(arDataParamRows[0]["Qnominal"]); }
                        catch (InvalidCastException) { /*default value*/ }
                        //extraction des paramètres dans le CID
                        m_nLanguage = 0; // 0 english; 1 français; 2 deutsch; 3 nederlands; 4 svensk; 5 danish; 6 norsk; 7 polish; 8 hungarian; 9 italiano; 10 español; 11 ?
                        m_nLanguage2 = -1;
                        // Character 17 selects the manual language: for example, 4 gives 2, and E
                        // gives 1 with 3 as the second language. Any other character keeps English
                        // (0) with no second language.
                        if (sOptions[17] == '2') m_nLanguage = 1;
                        else if (sOptions[17] == '3') m_nLanguage = 3;
                        else if (sOptions[17] == '4') m_nLanguage = 2;
                        else if (sOptions[17] == '5') m_nLanguage = 4;
                        else if (sOptions[17] == '6') m_nLanguage = 5;
                        else if (sOptions[17] == '7') m_nLanguage = 6;
                        else if (sOptions[17] == '8') m_nLanguage = 8;
                        else if (sOptions[17] == '9') m_nLanguage = 7;
                        else if (sOptions[17] == 'A') m_nLanguage = 9;
                        else if (sOptions[17] == 'B') m_nLanguage = 10;
                        else if (sOptions[17] == 'E') { m_nLanguage = 1; m_nLanguage2 = 3; } // français en anglais
                        // Option characters are decoded only for units that are not air cleaners;
                        // for air cleaners every flag keeps its previous value. For example,
                        // position 6 set to 5 turns on KWin and the modulating bypass, and
                        // position 7 set to A turns on KWout, AF_PA and TQ.
                        if (!m_bAirCleaner) {
                            m_bKWin = (sOptions[6] == '1' || sOptions[6] == '3'|| sOptions[6] == '5') || sOptions[6] == '7';
                            m_bBypassMod = (sOptions[6] == '4' || sOptions[6] == '5' || sOptions[6] == '6' || sOptions[6] == '7' || sOptions[6] == '8' || sOptions[6] == '9' || sOptions[6] == 'C') || sOptions[6] == 'D'; // KW W bypass modulant
                            m_bKWout = (sOptions[7] == '1' || sOptions[7] == '4' || sOptions[7] == '7') || sOptions[7] == 'A';
                            m_bNV = (sOptions[7] == '2' || sOptions[7] == '5' || sOptions[7] == '8') || sOptions[7] == 'B';
                            // Positions 8 to 15 form four two-character slots. Any slot reading
                            // 04, 07 or 08 sets CT, 09, 17 or 18 sets the spring-return variant,
                            // and 24, 27 or 28 sets the no-SMO variant.
                            m_bCT = (sOptions[8] == '0' && sOptions[9] == '4') || (sOptions[8] == '0' && sOptions[9] == '7') || (sOptions[8] == '0' && sOptions[9] == '8')
                                || (sOptions[10] == '0' && sOptions[11] == '4') || (sOptions[10] == '0' && sOptions[11] == '7') || (sOptions[10] == '0' && sOptions[11] == '8')
                                || (sOptions[12] == '0' && sOptions[13] == '4') || (sOptions[12] == '0' && sOptions[13] == '7') || (sOptions[12] == '0' && sOptions[13] == '8')
                                || (sOptions[14] == '0' && sOptions[15] == '4') || (sOptions[14] == '0' && sOptions[15] == '7') || (sOptions[14] == '0' && sOptions[15] == '8');
                            m_bCT_SpringReturn = (sOptions[8] == '0' && sOptions[9] == '9') || (sOptions[8] == '1' && sOptions[9] == '7') || (sOptions[8] == '1' && sOptions[9] == '8')
                                || (sOptions[10] == '0' && sOptions[11] == '9') || (sOptions[10] == '1' && sOptions[11] == '7') || (sOptions[10] == '1' && sOptions[11] == '8')
                                || (sOptions[12] == '0' && sOptions[13] == '9') || (sOptions[12] == '1' && sOptions[13] == '7') || (sOptions[12] == '1' && sOptions[13] == '8')
                                || (sOptions[14] == '0' && sOptions[15] == '9') || (sOptions[14] == '1' && sOptions[15] == '7') || (sOptions[14] == '1' && sOptions[15] == '8');
                            m_bCT_NoSMO = (sOptions[8] == '2' && sOptions[9] == '4') || (sOptions[8] == '2' && sOptions[9] == '7') || (sOptions[8] == '2' && sOptions[9] == '8')
                                || (sOptions[10] == '2' && sOptions[11] == '4') || (sOptions[10] == '2' && sOptions[11] == '7') || (sOptions[10] == '2' && sOptions[11] == '8')
                                || (sOptions[12] == '2' && sOptions[13] == '4') || (sOptions[12] == '2' && sOptions[13] == '7') || (sOptions[12] == '2' && sOptions[13] == '8')
                                || (sOptions[14] == '2' && sOptions[15] == '4') || (sOptions[14] == '2' && sOptions[15] == '7') || (sOptions[14] == '2' && sOptions[15] == '8');
                            bInverse = sOptions.Length > 18 && ((sOptions[18] == '3' || sOptions[18] == '4' || sOptions[18] == '7' || sOptions[18] == '8') || sOptions[18] == '9');
                            bInverse = false; // temporarily to avoid error
                            m_bInverse = bInverse;
                            m_bAF_BP = (sOptions[6] == '8' || sOptions[6] == '9' || sOptions[6] == 'C') || sOptions[6] == 'D'; // antifrost protection
                            m_bSurfaceAFTSensor = (sOptions[6] == 'C') || sOptions[6] == 'D';
                            m_bAF_NONE = (sOptions[6] == 'A') || sOptions[6] == 'B';
                            m_bAF_PA = (sOptions[7] == '6' || sOptions[7] == '7' || sOptions[7] == '8' || sOptions[7] == '9' || sOptions[7] == 'A') || sOptions[7] == 'B';
                            m_bTQ = (sOptions[7] == '3' || sOptions[7] == '4' || sOptions[7] == '5' || sOptions[7] == '9' || sOptions[7] == 'A') || sOptions[7] == 'B'; // Torque control mode CA
                            m_bFireBP = sOptions[16] == '2';
                            m_bDrainPump = sOptions[16] == '3';
                            // Positions 18 and 19 are read only when present, so a shorter barcode
                            // leaves l/s, pressostat, 3x230 V, CO2, RH and potentiometer off. One
                            // character at position 19 can set several flags; for example, F sets
                            // 3x230 V, CO2, RH and potentiometer together.
                            m_bLiterPerSecond = sOptions.Length > 18 && ((sOptions[18] == '2' || sOptions[18] == '4' || sOptions[18] == '6') || sOptions[18] == '8');
                            m_bPressostat = sOptions.Length > 18 && ((sOptions[18] == '5' || sOptions[18] == '6' || sOptions[18] == '7' || sOptions[18] == '8') || sOptions[18] == '9');
                            m_b3x230V = sOptions.Length > 19 && ((sOptions[19] == '1' || sOptions[19] == '5' || sOptions[19] == '6' || sOptions[19] == '7' || sOptions[19] == 'C' || sOptions[19] == 'D' || sOptions[19] == 'E') || sOptions[19] == 'F');
                            m_bCO2 = sOptions.Length > 19 && ((sOptions[19] == '2' || sOptions[19] == '4' || sOptions[19] == '5' || sOptions[19] == '7' || sOptions[19] == '9' || sOptions[19] == 'B' || sOptions[19] == 'D') || sOptions[19] == 'F');
                            m_bRH = sOptions.Length > 19 && ((sOptions[19] == '3' || sOptions[19] == '4' || sOptions[19] == '6' || sOptions[19] == '7' || sOptions[19] == 'A' || sOptions[19] == 'B' || sOptions[19] == 'E') || sOptions[19] == 'F');
                            m_bPotentiometer = sOptions.Length > 19 && ((sOptions[19] == '8' || sOptions[19] == '9' || sOptions[19] == 'A' || sOptions[19] == 'B' || sOptions[19] == 'C' || sOptions[19] == 'D' || sOptions[19] == 'E') || sOptions[19] == 'F');
                        }
                        //update base DORVENEX
                        string sKWin = m_bKWin ? "1" : "0";
                        string sBypassMod = m_bBypassMod ? "1" : "0";
                        string sKWout = m_bKWout ? "1" : "0";
                        string sNV = m_bNV ? "1" : "0";
                        string sCT = m_bCT ? "1" : "0";
                        if (m_bCT_SpringReturn) sCT = "2"; else if (m_bCT_NoSMO) sCT = "3";
                        string sInverse = m_bInverse ? "1" : "0";
                        string sCAMode = !m_bTQ ? "1" : "0";
                        sSqlCommand = string.Format("UPDATE REC_DATA SET ORDER_NUMBER = @Order, BARCODE = @Barcode, TYPE_CID = @TypeCID, KWIN = {0}, KWOUT = {1}, NV = {2}, CT = {3}, INVERSE = {4}, PROPORTIONAL_BYPASS = {5}, CA_MODE = {6} WHERE SERIAL_NUMBER = @SN",
                            sKWin, sKWout, sNV, sCT, sInverse, sBypassMod, sCAMode);
                        sqlCommands.CommandText = sSqlCommand;
                        // The new parameters are added to the command that already holds @SN, so
                        // the UPDATE changes the row of the scanned serial.
                        sqlCommands.Parameters.AddWithValue("@Order", sOrder ?? "");
                        sqlCommands.Parameters.AddWithValue("@Barcode", sOptions ?? "");
                        sqlCommands.Parameters.AddWithValue("@TypeCID", sOptionForComp ?? "");
                        sqlCommands.ExecuteNonQuery();
                        sqlConnRec.Close();
                        // Custom-check rows for this customer or all customers (0), and for this
                        // CID or all CIDs (0), are kept for CustomStepToSkip and CustomStepExtra.
                        sSqlCommand = string.Format("SELECT * FROM [CustomCheck$] WHERE (CUSTOMER_ID = {0} OR CUSTOMER_ID = 0) AND (CID = {1} OR CID = 0)", CLI_NUM_DB, sOptionForComp);
                        dbAdapa = new OleDbDataAdapter(sSqlCommand, sExcelConnect);
                        dataSet = new DataSet();
                        dbAdapa.Fill(dataSet, "CustomCheck");
                        m_dataCustomCheck = dataSet.Tables["CustomCheck"];
                        sResult = "Résultat: vérification et enregistrements réussits!";
                        return(true);
                    }
                }
        }
        /// <summary>
        /// Stores, in the REC_DATA row of REC_SN, the board's software version without build, its
        /// CID, its serial number read from registers, the bootloader version and the build number.
        /// The values come from m_versionTAC and m_nCIDFromBoard, so the board must have been read
        /// first. Returns false only when the connection fails.
        /// </summary>
        public bool UpdatedREC_Data_WithCB_Info() {
            //update base DORVENEX
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return (false); }

            string sSqlCommand = string.Format("UPDATE REC_DATA SET SOFTWARE_VERSION = {0}, TAC4_CID = '{1}', DORVENEX_SERIAL_NUMBER = @DorvenexSN, BOOTLOADER_VERSION = {2}, SOFTWARE_BUILD_VERSION = {3} WHERE SERIAL_NUMBER = @SN", 
                m_versionTAC.GetCurrentNumVSNoBuild(), m_nCIDFromBoard, m_versionTAC.GetNumVerBoot(), m_versionTAC.VER_BUILD);
            SqlCommand sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            sqlCommands.Parameters.AddWithValue("@DorvenexSN", string.Format("{0}", m_versionTAC.GetSerialNumberFromRegisters()));
            sqlCommands.Parameters.AddWithValue("@SN", m_sRecSN ?? "");
            sqlCommands.ExecuteNonQuery();
            sqlConnRec.Close();
            return (true);
        }

        /// <summary>
        /// Prints a fixed three-line label for the HMI with the versions found by GetVersionInfo;
        /// the text C00.0 is removed from the build part.
        /// </summary>
        public void PrintLabelHMI() {
            List<string> arRowsToPrint = new List<string>();
            arRowsToPrint.Add("TACtouch TAC6");
            arRowsToPrint.Add("CID 025118");
            arRowsToPrint.Add(string.Format("S:{0}-{1} H:1.0", TACtouchVS, TACtouchVB.Replace("C00.0", "")));
            PrintLabel(arRowsToPrint);
        }
        /// <summary>
        /// Writes label text to the path from the FileLabelQC config attribute, where an external
        /// printing program reads it. With no rows given, the label holds the board name, the CID
        /// padded to six digits (26006 becomes 026006), the software version and the hardware
        /// version.
        /// </summary>
        public void PrintLabel(List<string> arRowsToPrint = null) { //créé un fichier pour imprimer l'étiquette, utilisé par le logiciel logo connecté au lecteur zébra
            if (File.Exists(m_sFileLabelQC)) File.Delete(m_sFileLabelQC);
            string sLinesToPrint = "";
            if (arRowsToPrint != null) {
                for (int i = 0; i < arRowsToPrint.Count; i++) {
                    if (i > 0) sLinesToPrint += "\r\n";
                    sLinesToPrint += arRowsToPrint[i];
                }
            }
            else sLinesToPrint = string.Format("{0}\r\nCID {1:000000}\r\nS:{2}.{3}.{4} H:{5}", GetControlBoardName(m_nCIDFromBoard), m_nCIDFromBoard, m_versionTAC.VER_MAJ, m_versionTAC.VER_MIN, m_versionTAC.VER_REV, m_versionTAC.VH);
            // The text is written under a temporary name and then moved, so the file appears under
            // its final name only when complete. The delete at the start is needed because
            // File.Move fails when the target already exists.
            File.WriteAllText(m_sFileLabelQC + "1", sLinesToPrint); // pour éviter l'accès simultané par PrintMyLabel.exe
            File.Move(m_sFileLabelQC + "1", m_sFileLabelQC);
        }
        public string GetFileLabelQC() { return (m_sFileLabelQC); }
        /// <summary>
        /// Maps the known board CIDs to display names; any other code gives an empty string, which
        /// then appears empty on the label.
        /// </summary>
        private string GetControlBoardName(int nControlBoardCode) {
            string sControlBoardName = "";
            if (nControlBoardCode == 26000) sControlBoardName = "CB4 TAC5 DG";
            else if (nControlBoardCode == 26001) sControlBoardName = "CB4 TAC5 DT";
            else if (nControlBoardCode == 26002) sControlBoardName = "CB2 TAC5 DM";
            else if (nControlBoardCode == 26005) sControlBoardName = "CB2 TAC5 DR";
            else if (nControlBoardCode == 26006) sControlBoardName = "CB4 TAC6";
            return (sControlBoardName);
        }
        /// <summary>
        /// Records a component serial number against the current unit's serial in COMPONENTS_SN,
        /// unless the same unit, component serial and component are already stored. An empty
        /// component name or serial does nothing, and insert errors are shown in a message box but
        /// not thrown.
        /// </summary>
        public void SaveComponentSN(string sComponentSN, string sComponent, string sType = "") {
            if (sComponent == "" || sComponentSN == "") return;
            SqlCommand sqlCommands = null;
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return; }

            //check if test already exists
            string sSqlCommand = "SELECT SN_AHU FROM COMPONENTS_SN WHERE SN_AHU = @SN AND SN_COMPONENT = @ComponentSN AND COMPONENT = @Component";
            sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            sqlCommands.Parameters.AddWithValue("@SN", m_sRecSN ?? "");
            sqlCommands.Parameters.AddWithValue("@ComponentSN", sComponentSN ?? "");
            sqlCommands.Parameters.AddWithValue("@Component", sComponent ?? "");
            SqlDataAdapter sqlDataAdap = new SqlDataAdapter(sqlCommands);
            DataTable dataTable = new DataTable();
            sqlDataAdap.Fill(dataTable);
            if (dataTable.Rows.Count == 0) {
                sSqlCommand = "INSERT INTO COMPONENTS_SN (SN_AHU, SN_COMPONENT, COMPONENT, TYPE) VALUES (@SN, @ComponentSN, @Component, @Type)";
                sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
                sqlCommands.Parameters.AddWithValue("@SN", m_sRecSN ?? "");
                sqlCommands.Parameters.AddWithValue("@ComponentSN", sComponentSN ?? "");
                sqlCommands.Parameters.AddWithValue("@Component", sComponent ?? "");
                sqlCommands.Parameters.AddWithValue("@Type", sType ?? "");
                try { sqlCommands.ExecuteNonQuery(); }
                catch (SqlException E) { MessageBox.Show(E.Message); }
            }
            sqlConnRec.Close();
        }
        /// <summary>
        /// Logs one test step for the current unit. The first call after Reset inserts a TEST_DATA
        /// row with status Running and reads back the newest TEST_ID for this serial; later calls
        /// reuse m_nTestID. nStatus 0 records Failed and ends the test, 2 records Passed and ends
        /// it, and any other value records a Passed step only. Returns the test id, or -1 when the
        /// database cannot be opened or the id cannot be read.
        /// </summary>
        public int StepResult(string sStepID, string sMessage, Int16 nStatus, int nTimePauseMillisec) { // true = succès, pas d'arrêt du programme
            //update base DORVENEX
            SqlCommand sqlCommands = null;
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return (-1); }

            string sSqlCommand = "";
            string sResult = nStatus == 0 ? "Failed" : "Passed";
            if (m_nTestID < 0) {
                string sStartTime = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}:{6:000}", m_timeStart.Year, m_timeStart.Month, m_timeStart.Day, m_timeStart.Hour, m_timeStart.Minute, m_timeStart.Second, m_timeStart.Millisecond);
                Int16 nPhase1 = 1;
                // At insert time, TEST_TIME is the whole seconds since m_timeStart minus the pause
                // in whole seconds, because the milliseconds are divided with integer division.
                sSqlCommand = string.Format("INSERT INTO TEST_DATA (SERIAL_NUMBER, DORVENEX_SERIAL_NUMBER, PHASE, STATUS, USER_NAME, START_DATE_TIME, VERSION_TEST, VERSION_MODEL, TEST_TIME) VALUES (@SN, @DorvenexSN, {0}, '{1}', @Operator, '{2}', '{3}', '{4}', {5})", 
                    nPhase1, "Running", sStartTime, string.Format("{0} {1}", AssemblyTitle, AssemblyVersion), string.Format("{0} {1}", AssemblyTitle, AssemblyVersion), (int)((DateTime.Now - m_timeStart).TotalSeconds - nTimePauseMillisec / 1000));
                sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
                sqlCommands.Parameters.AddWithValue("@SN", m_sRecSN ?? "");
                sqlCommands.Parameters.AddWithValue("@DorvenexSN", string.Format("{0}", m_versionTAC.GetSerialNumberFromRegisters()));
                sqlCommands.Parameters.AddWithValue("@Operator", m_sOperator ?? "");
                sqlCommands.ExecuteNonQuery();
                // The newest TEST_ID for this serial is taken to be the row just inserted.
                sSqlCommand = "SELECT TOP 1 TEST_ID FROM TEST_DATA WHERE SERIAL_NUMBER=@SN ORDER BY TEST_ID DESC";
                sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
                sqlCommands.Parameters.AddWithValue("@SN", m_sRecSN ?? "");
                sqlCommands.ExecuteNonQuery();
                SqlDataAdapter sqlDataAdap = new SqlDataAdapter(sqlCommands);
                DataTable dataTable = new DataTable();
                sqlDataAdap.Fill(dataTable);
                if (dataTable.Rows.Count == 1) m_nTestID = (int)dataTable.Rows[0][0];
                else { sqlConnRec.Close(); MessageBox.Show("TEST ID non obtenu!");  return (-1); }
            }
            sSqlCommand = string.Format("INSERT INTO STEP_RESULT (TEST_ID, TESTSTEP_ID, TESTSTEP_INFO, STATUS) VALUES ({0}, @StepID, @StepInfo, '{1}')", m_nTestID, sResult);
            sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            sqlCommands.Parameters.AddWithValue("@StepID", sStepID ?? "");
            sqlCommands.Parameters.AddWithValue("@StepInfo", sMessage ?? "");
            try { sqlCommands.ExecuteNonQuery(); }
            catch (SqlException E) { MessageBox.Show(E.Message); }

            // When the test ends, the pause is rounded to the nearest second before it is
            // subtracted: 130.4 s elapsed and 2600 ms paused give 130.4 - 3 = 127.4, stored as
            // 127.
            if (nStatus == 0 || nStatus == 2) { // à la fin ou en cas d'échec
                string sEndTime = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}:{6:000}", m_timeStart.Year, m_timeStart.Month, m_timeStart.Day, m_timeStart.Hour, m_timeStart.Minute, m_timeStart.Second, m_timeStart.Millisecond);
                double dTotalSeconds = (DateTime.Now - m_timeStart).TotalSeconds;
                sSqlCommand = string.Format("UPDATE TEST_DATA SET STATUS = '{0}', TEST_TIME = {1}, DORVENEX_SERIAL_NUMBER = @DorvenexSN WHERE TEST_ID = {2}", sResult, (int)(dTotalSeconds - (int)(0.5 + nTimePauseMillisec / 1000.0)), m_nTestID);
                sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
                sqlCommands.Parameters.AddWithValue("@DorvenexSN", string.Format("{0}", m_versionTAC.GetSerialNumberFromRegisters()));
                sqlCommands.ExecuteNonQuery();
                // A passed end also records the board serial as a Control Board component with the
                // board's display name as its type.
                if (nStatus == 2) SaveComponentSN(m_versionTAC.GetSerialNumberFromRegisters(), "Control Board", GetControlBoardName(m_nCIDFromBoard));
            }
            sqlConnRec.Close();

            return (m_nTestID);
        }
        /// <summary>
        /// Looks up the cause and diagnostic text for a failure: alarm messages in the Alarms
        /// table, and any other step in the StepFaults sheet, which is read from the workbook on
        /// every call. Both outputs stay empty when nothing matches, a file is missing or the
        /// filter cannot be parsed. Single quotes are doubled so the message fits inside the quoted
        /// filter value.
        /// </summary>
        public void GetCauseAndDiagnosticError(string sStepID, string sMessageError, ref string sCause, ref string sDiagnostic) {
            sCause = ""; sDiagnostic = "";
            DataRow[] arDataRow = null;
            if (sStepID == "STEP_ALARMS") arDataRow = m_dataAlarms.Select(string.Format("Alarms='{0}'", sMessageError.Replace("'", "''")));
            else { //if in StepFaults
                string sFileParamTargetPath = string.Format("{0}\\{1}", m_sFileParamDirTarget, m_sFileParamName);
                if (!File.Exists(m_sFileSN) || !File.Exists(sFileParamTargetPath)) return;
                string sExcelConnect = string.Format("Provider=Microsoft.Jet.OLEDB.4.0; data source={0}; Extended Properties=Excel 8.0;", sFileParamTargetPath);
                OleDbDataAdapter dbAdapa = new OleDbDataAdapter("SELECT * FROM [StepFaults$]", sExcelConnect);
                DataSet dataSet = new DataSet();
                dbAdapa.Fill(dataSet, "StepFaults");
                DataTable dataStepFaults = dataSet.Tables["StepFaults"];
                try { arDataRow = dataStepFaults.Select(string.Format("Steps='{0}'", sMessageError.Replace("'", "''"))); }
                catch (SyntaxErrorException) {/*do nothing*/}
            }
            if (arDataRow != null && arDataRow.Length > 0) {
                sCause = arDataRow[0]["Cause"].ToString();
                sDiagnostic = arDataRow[0]["Diagnostic"].ToString();
            }
        }
        /// <summary>
        /// Returns the error codes whose FAILED_STEP list contains the failed step or message. When
        /// both inputs are empty, or nothing matches, every error code is returned; the list is
        /// empty only when the database cannot be opened.
        /// </summary>
        public List<string> GetErrorCodes(string sStepsFailed, string sStepsFailedMsg) {
            List<string> arErrorCodes = new List<string>();
            //update base DORVENEX
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return(arErrorCodes); }
            string sSqlCommand = string.Format("SELECT ERROR_CODE from ERROR_CODES WHERE");
            // FAILED_STEP holds entries separated by semicolons. The two LIKE forms match an entry
            // at the end or one followed by a semicolon; for example, A;B matches B through the
            // first form and A through the second.
            if (sStepsFailed != "") sSqlCommand += " FAILED_STEP LIKE '%' + @StepsFailed OR FAILED_STEP LIKE '%' + @StepsFailed + ';%'";
            if (sStepsFailed != "" && sStepsFailedMsg != "") sSqlCommand += " OR";
            if (sStepsFailedMsg != "") sSqlCommand += " FAILED_STEP LIKE '%' + @StepsFailedMsg OR FAILED_STEP LIKE '%' + @StepsFailedMsg + ';%'";

            if (sStepsFailed == "" && sStepsFailedMsg == "") sSqlCommand = string.Format("SELECT ERROR_CODE from ERROR_CODES");
            SqlCommand sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            if (sStepsFailed != "") sqlCommands.Parameters.AddWithValue("@StepsFailed", sStepsFailed ?? "");
            if (sStepsFailedMsg != "") sqlCommands.Parameters.AddWithValue("@StepsFailedMsg", sStepsFailedMsg ?? "");
            SqlDataAdapter sqlDataAdap = new SqlDataAdapter(sqlCommands);
            DataTable dataTable = new DataTable();
            sqlDataAdap.Fill(dataTable);
            if (dataTable.Rows.Count == 0) {
                sSqlCommand = string.Format("SELECT ERROR_CODE from ERROR_CODES");
                sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
                sqlDataAdap = new SqlDataAdapter(sqlCommands);
                dataTable = new DataTable();
                sqlDataAdap.Fill(dataTable);
            }
            sqlConnRec.Close();
            for (Int16 i = 0; i < dataTable.Rows.Count; i++) arErrorCodes.Add(dataTable.Rows[(int)i]["ERROR_CODE"].ToString());
            return (arErrorCodes);
        }
        /// <summary>
        /// Adds an error code linked to a step. The stored text adds the operator and the creation
        /// time as hour:minute day/month without zero padding. The connection is closed even when
        /// the insert throws, and the exception still reaches the caller.
        /// </summary>
        public void NewErrorcode(string sNewErrorCode, string sStepSuccess, string sOperator, DateTime timeCreation) {
            //update base DORVENEX
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return; }

            string sSqlCommand = "INSERT INTO ERROR_CODES (ERROR_CODE, FAILED_STEP) VALUES (@ErrorCode, @FailedStep)";
            SqlCommand sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            sqlCommands.CommandText = sSqlCommand;
            sqlCommands.Parameters.AddWithValue("@ErrorCode", string.Format("{0} created by {1} at {2}:{3} on {4}/{5}", sNewErrorCode, sOperator, timeCreation.Hour, timeCreation.Minute, timeCreation.Day, timeCreation.Month));
            sqlCommands.Parameters.AddWithValue("@FailedStep", sStepSuccess ?? "");
            try { sqlCommands.ExecuteNonQuery(); }
            finally { sqlConnRec.Close(); }
        }
        /// <summary>
        /// Links an error code and the person who solved it to a failed test id and unit serial.
        /// SQL errors on the insert, such as duplicate rows, are ignored.
        /// </summary>
        public void StoreErrorcode(string sRecSN, string sErrorCode, string sSolvedBy, int nFailedTestID) {
            //update base DORVENEX
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return; }

            string sSqlCommand = string.Format("INSERT INTO TESTS_WITH_ERROR_CODES (SN_AHU, ERROR_CODE, SOLVED_BY, TEST_ID) VALUES (@SN, @ErrorCode, @SolvedBy, {0})", nFailedTestID);
            SqlCommand sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            sqlCommands.CommandText = sSqlCommand;
            sqlCommands.Parameters.AddWithValue("@SN", sRecSN ?? "");
            sqlCommands.Parameters.AddWithValue("@ErrorCode", sErrorCode ?? "");
            sqlCommands.Parameters.AddWithValue("@SolvedBy", sSolvedBy ?? "");
            try { sqlCommands.ExecuteNonQuery(); }
            catch (SqlException) {/*please the duplications in DB*/}
            sqlConnRec.Close();
        }

        /// <summary>
        /// Writes the unit's options to the board so it can run during the test: inputs for KWin,
        /// KWout or NV, CT, modulating bypass and drain pump, then fan mode, CA sensor type and
        /// antifrost, and for TAC6 boards the customer number. These writes use the default 70001,
        /// so only 40220 on TAC6 records a restore value (1). Always returns true; the flags from
        /// ProcessBarCodes must be set before this call.
        /// </summary>
        public bool DoSetup(ref string sStepID, ref string sFailureMessage) {
            //setup standard parameters to let the unit running during the test
            m_nParamRestored = 0;

            sFailureMessage = "Setup options échoué";
            if (m_bAirCleaner) WriteValueCB(0, 40427, false);
            WriteValueCB((m_bKWin ? 1 : 0), 40602, false); // I/O St1 input KWin
            // One register encodes KWout as 1, NV as 2 and neither as 0; if both flags are set,
            // KWout wins.
            WriteValueCB((m_bKWout ? 1 : (m_bNV ? 2 : 0)), 40603, false);
            WriteValueCB(m_bCT || m_bCT_SpringReturn || m_bCT_NoSMO ? 1 : 0, 40604, false); // CT = 1IN 
            WriteValueCB((m_bBypassMod ? 1 : 0), 40605, false);
            WriteValueCB((m_bDrainPump ? 1 : 0), 40613, false); // condensate pump
            if (GetTypeCB() == TYPE_CB.TAC6 && !m_bAirCleaner) {
                // The customer number is written as a 32-bit value, and WriteValueCB never records
                // a restore value for 32-bit writes.
                WriteValueCB(CLI_NUM_DB, 44000, true);
                WriteValueCB(0, 40220, false, 1);
            }
            sFailureMessage = "";
            // Clearing this lets the next GetSpeedRXAt10V call capture the board's value as the
            // original.
            m_nOrgRXSpeedAt10V = -1; // Organise la permutation des mesures chez les clients
            // With BW, torque mode sets 40607 and 40608 to 0 and 1, and CA mode sets them to 1 and
            // 0. In CA mode a CA sensor type of 1 writes 1 and 5 writes 2 to 40612 for units that
            // are not air cleaners; anything else writes 0.
            if (m_bBW) {
                WriteValueCB((m_bTQ ? 0 : 1), 40607, false);
                WriteValueCB((m_bTQ ? 1 : 0), 40608, false);
                if (!m_bTQ) {
                    Int32 nSensorType = 0;
                    if (m_nSensorTypeCA == 1 && !m_bAirCleaner) nSensorType = 1; // for AC sensors have a dedicated Modbus register
                    else if (m_nSensorTypeCA == 5 && !m_bAirCleaner) nSensorType = 2;
                    WriteValueCB(nSensorType, 40612, false); // (0 sensor/options) (1 Modbus CA sensor) (2 COM CA sensor)
                }
                else WriteValueCB(0, 40612, false); // 0=sensor/option controls all modes (1)-sensor COMMODBUS for CA only (2)-sensor COMLEAN for CA only
            }
            else {
                WriteValueCB(0, 40607, false);
                WriteValueCB(0, 40608, false);
                WriteValueCB(0, 40612, false);
            }
            // An RX unit writes 1 to 40519 when it has no antifrost and 0 otherwise; other units
            // write 0 there only when they have no antifrost.
            if (RX) WriteValueCB(m_bAF_NONE ? 1 : 0, 40519, false);
            else if (m_bAF_NONE) WriteValueCB(0, 40519, false);
            WriteValueCB((m_bAF_PA ? 1 : 0), 40610, false);
            if (m_bAirCleaner) {
                WriteValueCB(0, 40220, false); // autorisation sonde
                WriteValueCB(1, 40203, false); // Auto mode CA
                WriteValueCB(2, 40223, false); // Bypass auto mode
            }
            return(true);
        }

        /// <summary>
        /// Chooses the sensor label from the bypass type and whether the board CID is 26006. NV
        /// gives T4 on other boards and T7 on 26006, BAP always gives T7, BACO gives T7 on other
        /// boards and T8 on 26006, and BAM and BAIN give T8.
        /// </summary>
        public string GetBA_AF_T(TYPE_BA typeBA) {
            if (typeBA == TYPE_BA.NV && m_nCIDFromBoard != 26006) return("T4");
            else if (typeBA == TYPE_BA.BAP || (typeBA == TYPE_BA.NV && m_nCIDFromBoard == 26006) || typeBA == TYPE_BA.BACO && m_nCIDFromBoard != 26006) return("T7");
            return("T8");
        }

        /// <summary>
        /// Writes the QC parameters after DoSetup: bypass mode, language, speed-ups for CT and KW
        /// units, NV settings, control start, start torque, sensor ranges for CO2, RH or
        /// potentiometer, and the fan registers. Writes with restore value 0 or 120 are recorded
        /// for RestoreParamAfterQC. Returns false with STEP_SET_QC_PARAM when the status register
        /// 40055 or registers 40100 and 40101 have not been received yet, so polling must read them
        /// first; writes made before that point have already been sent.
        /// </summary>
        public bool SetQCParam(ref string sStepID, ref string sFailureMessage) { // reset vont avoid possible errors from previous unit
            Int16 nVersionHardware = 0, nFanType = 0;
            Int16 nSensorStatus = 0;
            if (m_bBypassMod) WriteValueCB(m_bAF_BP ? 2 : 1, 40562, false); // select BAP or BAM bypass modulant
            if (m_bAirCleaner) WriteValueCB(0, 40501, false);
            WriteValueCB(m_nLanguage, 40420, false);
            if (m_bAirCleaner) {
                WriteValueCB(2, 40426, false);
                WriteValueCB(10, 40438, false);
                WriteValueCB(100, 40439, false);
                WriteValueCB(200, 40440, false);
                WriteValueCB(m_nQnominal, 40441, false);
                if (m_bCO2) {
                    // (UInt16)Convert.ToInt32(m_sModbusAddress) turns the configured address text
                    // into the slave address used by every Modbus call in this class.
                    if (!m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), 40055, ref nSensorStatus, false, false)) { 
                        sStepID = "STEP_SET_QC_PARAM"; sFailureMessage = "Relecture registre état impossible"; return (false); 
                    }
                    if (!m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), 40101, ref nFanType, false, false) ||
                        !m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), 40100, ref nVersionHardware, false, false)) { 
                        sStepID = "STEP_SET_QC_PARAM"; sFailureMessage = "Relecture registre état impossible"; return (false); 
                    }
                    WriteValueCB(2, 40426, false);
                    if (m_bPotentiometer) {
                        WriteValueCB(20, 40438, false);
                        WriteValueCB(100, 40439, false);
                        // Unless the status is 3, the flow range runs from 20 % of Qnominal,
                        // rounded, up to Qnominal; for example, Qnominal 1000 gives 200 and 1000.
                        // With status 3 the range is written as 20 and 100.
                        if (nSensorStatus != 3) WriteValueCB((int)(20.0 * m_nQnominal / 100.0f + 0.5), 40440, false);
                        else WriteValueCB(20, 40440, false);
                        if (nSensorStatus != 3) WriteValueCB(m_nQnominal, 40441, false);
                        else WriteValueCB(100, 40441, false);
                        WriteValueCB(5, 40502, false);
                        WriteValueCB(1, 40220, false); // Useful only when Potentiometer signal is available for the Potentiometer case
                    }
                    if(m_bCO2) {           
                        WriteValueCB(1, 40577, false); // CO2 captor type (ppm)
                        // Voltage limits are written times ten; for example, VMIN_CO2 2 becomes
                        // 20.
                        WriteValueCB(m_nVMinCO2 * 10, 40580, false); // CO2 sensor voltage range (10,34V mini)
                        WriteValueCB(m_nVMaxCO2 * 10, 40581, false);// CO2 sensor voltage range
                        WriteValueCB(m_nMinCO2, 40582, false);// CO2 sensor valeur range (700  ppm mini)
                        WriteValueCB(m_nMaxCO2, 40583, false);// CO2 sensor valeur range
                    }
                }
            }
            // Restore value 0 is recorded, so RestoreParamAfterQC writes 0 back to these speed-up
            // registers after the test.
            if (CT || CT_SpringReturn || CT_NoSMO)  WriteValueCB(1, 48000, false, 0); // acelère 5 minutes
            if (KWIN || KWOUT) WriteValueCB(1, 48001, false, 0);
            if (KWIN) { // si format type DG ou DT]
                if (m_nCIDFromBoard == 26002 || m_nCIDFromBoard == 26005) { //DM ou DR
                    WriteValueCB(999, 40586, false, 0); // pour surseoir au problème d'alimentation Q2031
                }
            }
            if (NV) {
                WriteValueCB(10, 40526, false, 0);
                // Restore value 120 is recorded for 40554, so RestoreParamAfterQC writes 120 back
                // after the test.
                if (m_bSurfaceAFTSensor) WriteValueCB(0, 40554, false, 120);
            }
            // 40230 is set to 1 and 0 is recorded for restore.
            WriteValueCB(1, 40230, false, 0);
            if (!m_bKWin && !RX && !m_bAF_BP) WriteValueCB(0, 40519, false);
            WriteValueCB(m_nStartTorque, 40508, false, 0);
            // For units that are not air cleaners and have CO2, RH or a potentiometer, the status
            // and registers 40100 and 40101 must already be received. m_nQnominal must be non-zero
            // for the potentiometer formula.
            if (!m_bAirCleaner && (m_bCO2 || m_bRH || m_bPotentiometer)) { // !RH pour ne pas modifier la plage de valeurs du CO2
                if (!m_modbus.GetRegisterValueReceived((UInt16) Convert.ToInt32(m_sModbusAddress), 40055, ref nSensorStatus, false, false)) {
                    sStepID = "STEP_SET_QC_PARAM"; sFailureMessage = "Relecture registre état impossible"; return (false);
                }
                if (!m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), 40101, ref nFanType, false, false) ||
                    !m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), 40100, ref nVersionHardware, false, false)) {
                        sStepID = "STEP_SET_QC_PARAM"; sFailureMessage = "Relecture registre état impossible"; return (false);
                }
                WriteValueCB(2, 40426, false); // Active sensor mode setting
                if (m_bPotentiometer) {
                    // The minimum is 20 or, if larger, 1 plus the share of nFanType in Qnominal.
                    // Integer division comes first: nFanType 400 and Qnominal 1000 give 40, plus
                    // 0.5 truncated to 40, plus 1 = 41. The lower flow is then 41 × 1000 / 100 =
                    // 410.
                    Int32 nMin = Math.Max(20, 1 + (Int32)(0.5 + 100 * nFanType / m_nQnominal));
                    WriteValueCB(nMin, 40438, false); //For potentiometer
                    WriteValueCB(100, 40439, false); //For potentiometer
                    if (nSensorStatus != 3) WriteValueCB((int)(nMin * m_nQnominal / 100.0f + 0.5), 40440, false); //For potentiometer
                    else WriteValueCB(20, 40440, false); //For potentiometer
                    if (nSensorStatus != 3) WriteValueCB(m_nQnominal, 40441, false); //For potentiometer
                    else WriteValueCB(100, 40441, false); //For potentiometer
                    WriteValueCB(5, 40502, false); // Qambiant min mini for preheater 
                    WriteValueCB(1, 40220, false); // Useful only when Potentiometer signal is available for the Potentiometer case
                }
                if (m_bRH) {
                    WriteValueCB(m_nVMinRH * 10, 40580, false); // RH sensor voltage range
                    WriteValueCB(m_nVMaxRH * 10, 40581, false);// RH sensor voltage range
                    WriteValueCB(m_nMinRH, 40582, false);// RH sensor valeur range
                    WriteValueCB(m_nMaxRH, 40583, false);// RH sensor valeur range
                }
                // CO2 overwrites 40438 to 40441 after any potentiometer values written just
                // before. Its percentages are scaled by nFanType unless the status is 3; for
                // example, QMIN_CO2 30 and nFanType 500 give 150. When RH is also present it uses
                // 40580 to 40583, and 40577 is set to 1.
                if (m_bCO2) {
                    WriteValueCB(m_nVMinCO2 * 10, 40438, false); // AirQuality sensor voltage range (10,34V mini)
                    WriteValueCB(m_nVMaxCO2 * 10, 40439, false);// AirQuality sensor voltage range
                    if (nSensorStatus != 3) WriteValueCB((int)(m_nQMinCO2 * nFanType / 100.0f + 0.5), 40440, false); // AirQuality captor valeur range (700  ppm mini)
                    else WriteValueCB(m_nQMinCO2, 40440, false);
                    if (nSensorStatus != 3) WriteValueCB((int)(m_nQMaxCO2 * nFanType / 100.0f + 0.5), 40441, false);// AirQuality captor valeur range
                    else WriteValueCB(m_nQMaxCO2, 40441, false);
                    if (m_bRH) WriteValueCB(1, 40577, false); // RH captor type active
                }
                else if (m_bRH) {
                    WriteValueCB(m_nVMinRH * 10, 40438, false); // RH sensor voltage range (10,34V mini)
                    WriteValueCB(m_nVMaxRH * 10, 40439, false);// RH sensor voltage range
                    if (nSensorStatus != 3) WriteValueCB((int)(m_nQMinRH * nFanType / 100.0f + 0.5), 40440, false); // RH captor valeur range (700  ppm mini)
                    else WriteValueCB(m_nQMinRH, 40440, false);
                    if (nSensorStatus != 3) WriteValueCB((int)(m_nQMaxRH * nFanType / 100.0f + 0.5), 40441, false);// RH captor valeur range
                    else WriteValueCB(m_nQMaxRH, 40441, false);
                }
            }
            // 40611 is set only on a first QC, and only when a field-bus extender is present or
            // the HMI test is on with Q_HMI above 0.
            if (!UPDATE_ONLY && (HasFieldBusExtender() || (TestHMI() && Q_HMI > 0))) WriteValueCB(1, 40611, false, 0); // used in register 40260 where Bit11=M-bus or Bit10=-BACnet or Bit12=Modbus extension
            // For units that are not air cleaners, both fans are stopped with 0 recorded for
            // restore. Air cleaners with BW in CA mode get the CA sensor type instead.
            if (!m_bAirCleaner) {
                WriteValueCB(0, 40548, false, 0);
                WriteValueCB(0, 40549, false, 0);
            }
            else if (m_bBW && !m_bTQ) {
                Int32 nSensorType = 0;
                if (m_nSensorTypeCA == 1) nSensorType = 1; // for AC sensors have a dedicated Modbus register
                else if (m_nSensorTypeCA == 5) nSensorType = 2;
                WriteValueCB(nSensorType, 40612, false); // (0 sensor/options) (1 Modbus CA sensor) (2 COM CA sensor)
            }
            return (true);
        }
        /// <summary>
        /// Stops background reading, clears the base class's pending reads, writes and retry
        /// counters, and writes every recorded value back to the board, with 48001 last. It returns
        /// false with STEP_RESTORE_PAR at the first entry still at 70000, whose original was never
        /// read; writes already sent stay sent. After success, CheckRestoredValues must be polled
        /// to confirm the values.
        /// </summary>
        public bool RestoreParamAfterQC(ref string sStepID, ref string sMessage) {
            m_bCanReadAsync = false;
            m_mapRegisterToTimeRead.Clear();
            m_mapRegisterToTimeWrite.Clear();
            m_mapRegisterToRetryRead.Clear();
            m_mapRegisterToRetryWrite.Clear();
            m_arRegistersToWrite.Clear();
            m_arValuesToWrite.Clear();
            m_nIndexGroupToRead = 0;
            sStepID = ""; sMessage = "";
            m_nParamRestored = 1;
            // ensuite bypass auto, condensate pump..., sensor control CA
            foreach (KeyValuePair<UInt16, int> item in m_mapRegisterToValueRestore) {
                if (item.Value >= 70000) { sStepID = "STEP_RESTORE_PAR"; sMessage = "Reset paramètres échoué"; return (false); }
                // 48001 is skipped here so that it is written after every other restore.
                if (item.Key != 48001) WriteValueCB(item.Value, item.Key, false); // sera écrit plus tard
            }
            if (m_mapRegisterToValueRestore.ContainsKey(48001)) WriteValueCB(m_mapRegisterToValueRestore[48001], 48001, false); // cancel Boost faster
            m_nReadCriticalParamQRetry = 0;
            m_nReadCriticalParamQ = 0;
            return (true);
        }
        /// <summary>
        /// Called repeatedly after RestoreParamAfterQC. Each call checks recorded registers in map
        /// order and removes those whose received value equals the restore value, stopping at the
        /// first mismatch. Once the map is empty it writes 1 to 40585 when airflow is in l/s,
        /// restarts background reading and returns true. A register still wrong after three waiting
        /// cycles is reported through the ref arguments while the method keeps returning false.
        /// </summary>
        public bool CheckRestoredValues(ref Int32 nRegisterFailed, ref Int32 nExpectedValue, ref Int32 nReadValue) {
            nRegisterFailed = -1;
            List<UInt16> arRegToRemove = new List<UInt16>();
            foreach (KeyValuePair<UInt16, int> item in m_mapRegisterToValueRestore) {
                // On a fresh check, with both counters at 0, every register the loop reaches gets
                // a read request for one register.
                if (m_nReadCriticalParamQRetry == 0 && m_nReadCriticalParamQ == 0) m_modbus.ReadReg((UInt16)Convert.ToInt32(m_sModbusAddress), item.Key, 1, 3);
                Int16 nRetRead = -2;
                Int32 nExpected = item.Value;
                if (!m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), item.Key, ref nRetRead, false, false) || nRetRead != item.Value) {
                    if(m_nReadCriticalParamQRetry >= 3) {
                        nRegisterFailed = item.Key;
                        nExpectedValue = item.Value;
                        nReadValue = nRetRead;
                    }
                    else { //considérer l'attente du résultat
                        Int32 nInd = -1;
                        // If the register is still waiting in the write queue, its queued value is
                        // replaced by the expected one.
                        for(Int16 i = 0; nInd < 0 && i < m_arRegistersToWrite.Count; i++) nInd = m_arRegistersToWrite[i] == item.Key ? i : -1;
                        if (nInd >= 0) m_arValuesToWrite[nInd] = item.Value; // si cela peut recevoir la valeur attendue, le logiciel devra attendre sinon achoppera
                        else nInd = -1;
                        // The post-increment tests the old count. The block runs on the first
                        // mismatching call (new count 1) and when the old count passes 124, after
                        // which the count is set to 0 and the retry count goes up by one. A
                        // mismatch is therefore reported after about 3 × 126 calls; at every count
                        // divisible by 20 the read is requested again when no value has arrived.
                        if (m_nReadCriticalParamQ++ > 124 || m_nReadCriticalParamQ == 1) { // dans le cas où le problème persiste
                            if (m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), item.Key, ref nRetRead, false, false)) { // peut-être est-réelle recue malgré le reset des valeurs reçues
                                // A register that is not queued is queued again with its expected
                                // value, but only when a value has been received for it.
                                if (nInd < 0) {
                                    m_arRegistersToWrite.Add(item.Key); 
                                    m_arValuesToWrite.Add(item.Value);
                                }
                            }
                            if (m_nReadCriticalParamQ != 1) m_nReadCriticalParamQ = 0; // attendra si l'écriture n'a pas encore eu lieu
                        }
                        if (m_nReadCriticalParamQ % 20 == 0 && !m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), item.Key, ref nRetRead, false, false))
                            m_modbus.ReadReg((UInt16)Convert.ToInt32(m_sModbusAddress), item.Key, 1, 3);
                        // une seule lecture d'une valeur critique ne réussit parfois pas
                        if (m_nReadCriticalParamQ == 0) m_nReadCriticalParamQRetry++; // pour ne le faire que 2x
                    }
                    // Stopping here leaves the later registers for later calls, so registers are
                    // confirmed one at a time in map order.
                    break; // boucle de retry
                }
                // A match clears both counters, so the next mismatching register starts with a
                // fresh wait.
                m_nReadCriticalParamQ = 0;
                m_nReadCriticalParamQRetry = 0;
                arRegToRemove.Add(item.Key);
            }
            // Removal is deferred until after the loop because a Dictionary cannot be changed
            // while it is being enumerated.
            for(Int16 i = 0; i < arRegToRemove.Count; i++) { // besoin de ceci pour éviter l'erreur "KeyNotFoundException"
                if (m_mapRegisterToValueRestore.ContainsKey(arRegToRemove[i]))
                    m_mapRegisterToValueRestore.Remove(arRegToRemove[i]);
            }
            if (m_mapRegisterToValueRestore.Count == 0) {
                if (m_bLiterPerSecond) WriteValueCB(1, 40585, false);
                m_bCanReadAsync = true; // sera refusé
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Clears the mandatory barcode fields and the inverse flag and marks the parameters as not
        /// restored; the rest of the unit data that Reset clears is kept.
        /// </summary>
        public void NewTest() {//nouvelle session, permet un nouveau test
            m_nParamRestored = -1;
            REC_ORDER = ""; //mandatory
            REC_OPTION = "";  //mandatory
            REC_SN = ""; //mandatory
            INVERSE = false; //mandatory
        }

        /* reading and writing algorithm */
        public override void ResetReadingInfo() { // plusieurs essais de lecture avant échec
            // Restarts the writable-register round, the parameter logging and background reading
            // before the base class resets its own reading state.
            m_nIndexGroupToReadWrittables = -1;
            m_bAllRegistersParLogged = false;
            m_bCanReadAsync = true;
            base.ResetReadingInfo();
        }
        /// <summary>
        /// Puts the value just read into any restore entry still marked 70000 for that register,
        /// then passes the map to the base class; entries that already hold a real value are kept.
        /// </summary>
        public override void ReadDoneEvent(Dictionary<int, int> mapRegValRec) {
            if (mapRegValRec == null) return;
            UInt16 nRegNum = 0;
            foreach (KeyValuePair<int, int> item in mapRegValRec) {
                nRegNum = (UInt16)item.Key;
                if (m_mapRegisterToValueRestore.ContainsKey(nRegNum) && m_mapRegisterToValueRestore[nRegNum] == 70000) m_mapRegisterToValueRestore[nRegNum] = item.Value;
            }
            base.ReadDoneEvent(mapRegValRec);
        }
        /// <summary>
        /// After the base handling, the first confirmed write to 40549 triggers one write of 1 to
        /// 40228 with 0 recorded for restore. m_bBoostReset blocks repeats until ProcessBarCodes
        /// clears it.
        /// </summary>
        public override void WriteDoneEvent(EventArgs arEventWriteDone) {
            base.WriteDoneEvent(arEventWriteDone);
            if (arEventWriteDone == null) return;
            ComWriteDoneEventArgs eventWriteDone = (ComWriteDoneEventArgs)arEventWriteDone;
            if (!m_bBoostReset && eventWriteDone.Register == 40549) {
                m_bBoostReset = true;
                WriteValueCB(1, 40228, false, 0); // boost control
            }
        }
        /// <summary>
        /// Writes 0 to 48000, the register SetQCParam sets to 1 for CT units, without recording a
        /// new restore value.
        /// </summary>
        public void EnabletimeCT() {
            WriteValueCB(0, 48000, false); // enable CT module
        }
        /// <summary>
        /// Sends a value to the board and, for 16-bit writes with nValueToRestore below 70001,
        /// records what RestoreParamAfterQC must write back. Only the first record for a register
        /// is kept. The value 70000 asks for the board's current value: it is taken from the
        /// received-value cache if present, otherwise later by ReadDoneEvent or
        /// GetNextGroupRegToRead. 32-bit writes and the default 70001 record nothing.
        /// </summary>
        protected void WriteValueCB(int nValue, UInt16 nRegister, bool b32, int nValueToRestore = 70001) { // nValueToRestore: spécial et sert aussi à la sémantique
            // Any write restarts the parameter logging so that the changed registers are polled
            // again.
            m_bAllRegistersParLogged = false;
            if (!b32 && nValueToRestore < 70001) { // if nValueToRestore= 70001 = pas de restore obligatoire; nValueToRestore = 70000 ==> à lire d'abord; 
                if (!m_mapRegisterToValueRestore.ContainsKey(nRegister)) {
                    m_mapRegisterToValueRestore.Add(nRegister, nValueToRestore); // ne remplace pas si déjà ajouté
                    Int16 nRetRead = -2;
                    // The cache is read before the next step clears it; in the other order the
                    // original value would be lost and would have to wait for a later poll.
                    if (nValueToRestore == 70000 && m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), nRegister, ref nRetRead, false, false)) m_mapRegisterToValueRestore[nRegister] = nRetRead;
                }
                // Dropping the cached value makes later checks, such as CheckRestoredValues, wait
                // for a fresh read after the write.
                m_modbus.RemoveRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), nRegister); // il n'est pas nécessaire de le faire dans la classe TAC!!!
            }
            WriteValueToControlBoard(nValue, nRegister, b32);
        }
        /// <summary>
        /// While a queued register still waits for its original value (70000), a read is sent
        /// instead of the write, so the original is captured before it can be overwritten;
        /// otherwise the base class writes as usual.
        /// </summary>
        public override void WriteRegistersAsynchronous() {
            bool bSpecialNeeded = false;
            for (Int16 i = 0; !bSpecialNeeded && i < m_arRegistersToWrite.Count; i++)
                bSpecialNeeded = m_mapRegisterToValueRestore.ContainsKey(m_arRegistersToWrite[i]) && m_mapRegisterToValueRestore[m_arRegistersToWrite[i]] == 70000;
            if (bSpecialNeeded) ReadRegistersAsynchronous((UInt16)0, (Int16)0); // pour la forcer à écrire la future valeur attendue
            else base.WriteRegistersAsynchronous();
        }
        public override void WriteValueToCB(int nValue, UInt16 nRegister, bool b32) {
            // Nothing is written while the register's restore entry still reads 70000.
            if (m_mapRegisterToValueRestore.ContainsKey(nRegister) && m_mapRegisterToValueRestore[nRegister] == 70000) return; // la valeur attendue a été spécifiée pas besoin de l'écrire dans les registres communs
            base.WriteValueToCB(nValue, nRegister, b32);
        }
        /// <summary>
        /// After the base ends communication, the polling state is reset so the next session starts
        /// the writable-register round, parameter logging and background reading from the
        /// beginning.
        /// </summary>
        public override void EndCom() {
            base.EndCom();
            m_nIndexGroupToReadWrittables = -1;
            m_bAllRegistersParLogged = false;
            m_bCanReadAsync = true;
        }

        /// <summary>
        /// Returns the manual code for the customer in the chosen language. Rows of the manual
        /// table with this customer number are tested in order, and the first whose Condition
        /// evaluates to 1 through ComputeExpression is used. nLanguageNum 1 selects the first
        /// language and any other value the second, which gives an empty string when absent (-1).
        /// bCustomerInTable is true only when a row matched.
        /// </summary>
        public string GetCodeManual(TYPE_MANUAL typeManual, Int16 nLanguageNum, ref bool bCustomerInTable) {
            string sLetter = "";
            bCustomerInTable = false;
            DataRow[] arDataRow = null;
            if (typeManual == TYPE_MANUAL.MI) arDataRow = m_dataMI.Select(string.Format("CLINUM = {0}", CLI_NUM_DB));
            else if (typeManual == TYPE_MANUAL.MC) arDataRow = m_dataMC.Select(string.Format("CLINUM = {0}", CLI_NUM_DB));
            else if (typeManual == TYPE_MANUAL.SCH) arDataRow = m_dataSCH.Select(string.Format("CLINUM = {0}", CLI_NUM_DB));
            else return (sLetter); // nonsense
            if (arDataRow.Length == 0) return ("");
            Int16 i = 0;
            for (; i < arDataRow.Length; i++) {
                string sCondition = arDataRow[i]["Condition"].ToString(); // toujours un numéro de client ???
                if (ComputeExpression(sCondition, true) == 1) break; // car cond doit être TRUE
            }
            if (i >= arDataRow.Length) return ("");
            bCustomerInTable = true; // sinon il peut y avoir erreur dans le choix du type
            DataRow dataRow = arDataRow[i];
            Int16 nLanguage = nLanguageNum == 1 ? m_nLanguage : m_nLanguage2;
            if (nLanguage == 0) sLetter = dataRow["GB"].ToString(); //m_nLanguage = 0; // 0 english; 1 français; 2 deutsch; 3 nederlands; 4 svensk; 5 danish; 6 norsk; 7 polish; 8 hungarian; 9 italiano
            else if (nLanguage == 1) sLetter = dataRow["FR"].ToString();
            else if (nLanguage == 2) sLetter = dataRow["DE"].ToString();
            else if (nLanguage == 3) sLetter = dataRow["NL"].ToString();
            else if (nLanguage == 4) sLetter = dataRow["SV"].ToString();
            else if (nLanguage == 5) sLetter = dataRow["DA"].ToString();
            else if (nLanguage == 6) sLetter = dataRow["NO"].ToString();
            else if (nLanguage == 7) sLetter = dataRow["PO"].ToString();
            else if (nLanguage == 8) sLetter = dataRow["HU"].ToString();
            else if (nLanguage == 9) sLetter = dataRow["IT"].ToString();
            else if (nLanguage == 10) sLetter = dataRow["SP"].ToString();
            else if (nLanguage == -1) sLetter = "";
            return (sLetter);
        }
        /// <summary>
        /// The first cell of the option row is the option's name; the method returns null once the
        /// index passes the last row.
        /// </summary>
        public string GetOptionNameAC(Int16 nOptionIndex) {
            if (nOptionIndex >= m_dataOptionsAC.Rows.Count) return (null);
            DataRow dataRow = m_dataOptionsAC.Rows[nOptionIndex];
            string sOptionName = dataRow.ItemArray.Length > 0 ? dataRow.ItemArray[0].ToString().Trim() : "";
            return(sOptionName);
        }
        /// <summary>
        /// Returns the trimmed, non-empty cells after the first as the choices for that option. An
        /// empty cell (DBNull) gives an empty string and is skipped; null is returned once the
        /// index passes the last row.
        /// </summary>
        public List<string> GetOptionAC(Int16 nOptionIndex) {
            if (nOptionIndex >= m_dataOptionsAC.Rows.Count) return (null);
            List<string> arOptionsAC = new List<string>();
            DataRow dataRow = m_dataOptionsAC.Rows[nOptionIndex];
            for (Int16 i = 1; i < dataRow.ItemArray.Length; i++) {
                if (dataRow.ItemArray[i] == null) break;
                string sOption = dataRow.ItemArray[i].ToString().Trim();
                if (sOption != "") arOptionsAC.Add(sOption);
            }
            return (arOptionsAC);
        }
        /// <summary>
        /// Stores the air-cleaner choices as a barcode: the CID padded to six digits, then each
        /// selection in hex. For example, CID 12345 with selections 1 and 10 gives 0123451A; a
        /// selection of 16 or more adds more than one character.
        /// </summary>
        public void SaveOptionsAC(List<Int16> arSelections) {
            //stockage sélections dans DORVENEX_QC_SERV
            OleDbConnection dbConnRec = new OleDbConnection(string.Format("File Name= {0}", m_sUdl_dbEDNAQC));
            SqlConnection sqlConnRec = new SqlConnection(string.Format("Server={0};Database={1};User ID={2};Password={3};", dbConnRec.DataSource, dbConnRec.Database, m_gDB_QC_User, m_gDB_QC_Pswd));
            try { sqlConnRec.Open(); }
            catch (SqlException E) { MessageBox.Show(E.Message); return; }
            string sBarcode = String.Format("{0:000000}", m_nRecCID);
            for (Int16 i = 0; i < arSelections.Count; i++) sBarcode += String.Format("{0:X}", arSelections[i]);
            string sSqlCommand = string.Format("UPDATE REC_DATA SET BARCODE = '{0}' WHERE SERIAL_NUMBER = @SN", sBarcode);
            SqlCommand sqlCommands = new SqlCommand(sSqlCommand, sqlConnRec);
            sqlCommands.CommandText = sSqlCommand;
            sqlCommands.Parameters.AddWithValue("@SN", m_sREC_SN ?? "");
            sqlCommands.ExecuteNonQuery();
            sqlConnRec.Close();
        }
        /// <summary>
        /// Gives the potentiometer position in volts on a 0-10 V scale, capped at 10: 50 % gives
        /// 5.0 and 150 % gives 10.0.
        /// </summary>
        public double GetPotentiometerVoltage(Int16 nPosPercent) {
            return(Math.Min(10.0, 10 * nPosPercent / 100.0));
        }

        /// <summary>
        /// Picks the normal or inversed pressure sensor image from the CID_Param row. For CA sensor
        /// types 2 to 4 it inserts the type before the extension, so kit.png with type 3 becomes
        /// kit_3.png. An empty cell makes the cast throw and leaves an empty string.
        /// </summary>
        public string GetKitCA_Image() {
            string sImage = "";
            string sDescription = m_bInverse ? "Inversed pressure sensor(Phase 1)" : "Pressure sensor(Phase1)";
            try { 
                sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]);
                Int16 nExtensionPosition = (Int16)sImage.LastIndexOf('.');
                if (m_nSensorTypeCA >= 2 && m_nSensorTypeCA <= 4 && nExtensionPosition > 0) {
                    string sExtension = sImage.Substring(nExtensionPosition + 1);
                    sImage = sImage.Substring(0, nExtensionPosition) + string.Format("_{0}.", m_nSensorTypeCA) + sExtension;
                }
            }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }
        /// <summary>
        /// Only boards 26000 and 26001, or 26006 when it is not an air cleaner, have a T5 image;
        /// any other board gives an empty string.
        /// </summary>
        public string GetT5_Image() {
            string sImage = "";
            if (m_nCIDFromBoard == 26000 || m_nCIDFromBoard == 26001) sImage = "T5_TAC5";
            else if (m_nCIDFromBoard == 26006 && !m_bAirCleaner) sImage = "T5_TAC6";
            else return ("");
            sImage = string.Format("{0}\\{1}.png", m_sFileParamDirTarget, sImage);
            return(sImage);
        }
        /// <summary>
        /// Like the other image getters, this reads a file name from a named column of the
        /// CID_Param row and prefixes the Data folder. An empty cell makes the cast throw, and the
        /// result stays empty.
        /// </summary>
        public string GetAF_Pa_Image() {
            string sImage = "";
            string sDescription = "AF PA";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }
        /// <summary>
        /// bCloseOpen true selects the open-bypass image and false the closed one.
        /// </summary>
        public string GetBypass_Image(bool bCloseOpen) {
            string sImage = "";
            string sDescription = bCloseOpen ? "Bypass_Open" : "Bypass_Closed";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }
        /// <summary>
        /// Output name by board: OUT4 for 26000 and 26001, AO4 for 26006, and empty for any other.
        /// </summary>
        public string GetOutputIBA_Name() { // schéma 3D dangereux à cause de l'envers
            string sOutputName = "";
            if (m_nCIDFromBoard == 26000 || m_nCIDFromBoard == 26001) sOutputName = "OUT4";
            else if (m_nCIDFromBoard == 26006) sOutputName = "AO4";
            return (sOutputName);
        }
        public string GetOutputIBA_PositionInfo() { // schéma 3D dangereux à cause de l'envers
            string sOutputName = "";
            if (m_nCIDFromBoard == 26000 || m_nCIDFromBoard == 26001) sOutputName = "Connecteur en bas à droite";
            else if (m_nCIDFromBoard == 26006) sOutputName = "Connecteur en bas à droite";
            return (sOutputName);
        }
        public string GetFanBolts_Image() {
            string sImage = "FanBolts.jpg";  
            return(string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
        }
        public string GetFireBypass_Image() {
            string sImage = "";
            string sDescription = "Fire bypass";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }
        public string GetStickerFlow_Image() {
            string sImage = "";
            string sDescription = m_bInverse ? "Inversed Sticker image (phase 2)" : "Sticker image (phase 2)";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }
        public string GetT_Image() {
            string sImage = "";
            string sDescription = m_bInverse ? "Inversed T1, T2, T3 image(Phase1)" : "T1, T2, T3 image(Phase1)";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }
        public string GetT4_Image() {
            string sImage = "";
            string sDescription = m_bInverse ? "Inversed T4 image(Phase1)" : "T4 image(Phase1)";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }
        /// <summary>
        /// Phase 0 or less gives the base image; phase n inserts _n-1 before the extension, so
        /// phase 2 gives InfoConnection_1.png in the Data folder.
        /// </summary>
        public string GetModbusExtensionImage(Int16 nPhase) {
            string sImage = "InfoConnection.png";
            if (nPhase > 0) {
                Int16 nExtensionPosition = (Int16)sImage.LastIndexOf('.');
                if (nExtensionPosition > 0) {
                    string sExtension = sImage.Substring(nExtensionPosition + 1);
                    sImage = sImage.Substring(0, nExtensionPosition) + string.Format("_{0}.", nPhase - 1) + sExtension;
                }
                return (string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
            }
            else return(string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
        }
        /// <summary>
        /// Uses the same naming as GetModbusExtensionImage; phase 1 gives InfoConnectionTAC6_0.png.
        /// </summary>
        public string GetTestHMI_Image(Int16 nPhase) {
            string sImage = "InfoConnectionTAC6.png";
            if (nPhase > 0) {
                Int16 nExtensionPosition = (Int16)sImage.LastIndexOf('.');
                if (nExtensionPosition > 0) {
                    string sExtension = sImage.Substring(nExtensionPosition + 1);
                    sImage = sImage.Substring(0, nExtensionPosition) + string.Format("_{0}.", nPhase - 1) + sExtension;
                }
                return (string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
            }
            else return(string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
        }


        /// <summary>
        /// True when the KW value read from the workbook is above 0.
        /// </summary>
        public bool KWCheckA() { return ((m_nKW > 0)); } // on applique KW WARN aussi lors du test 1

        /// <summary>
        /// Expected line current from the KW value, I = P / (√3 × U), at 230 V or 400 V depending
        /// on the barcode; for example, 9000 at 400 V gives about 13.0.
        /// </summary>
        public double GetAmpereKW(bool bKWinOrOut) {
            return (KW_3x230V ? m_nKW / (Math.Sqrt(3) * 230) : m_nKW / (Math.Sqrt(3) * 400));
            // plus tard pendant le test 3 on mesure le courant et il est comparé au courant théorique
        }
        public string GetWarnImageKW() {
            string sImage = KW_3x230V ? "3x230V.jpg" : "3x400V.jpg";
            return (string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
        }
        public string GetMeasureImageKW() {
            string sImage = KW_3x230V ? "3x230VMeasure.jpg" : "3x400VMeasure.jpg";
            return(string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
        }
        /// <summary>
        /// The phase number selects AmpN.jpg in the Data folder; for example, phase 2 gives
        /// Amp2.jpg.
        /// </summary>
        public string GetKW_MeasureImage(Int16 nPhase) {
            return (string.Format("{0}\\Amp{1}.jpg", m_sFileParamDirTarget, nPhase));
        }
        /// <summary>
        /// Fan 1 selects the supply image and any other value the extraction image, in the inversed
        /// version when m_bInverse is set. An empty cell gives the Data folder path followed by a
        /// backslash.
        /// </summary>
        public string GetFanImage(Int16 nFan) {
            string sImage = "";
            string sDescription = "";
            if (nFan == 1) {
                if (!m_bInverse) sDescription = "Pulsion image(Phase1)";
                else sDescription = "Inversed pulsion image(Phase1)";
            }
            else {
                if (!m_bInverse) sDescription = "Extraction image(Phase1)";
                else sDescription = "Inversed extraction image(Phase1))";
            }
            try { sImage = (string)m_dataParamRec.Rows[0][sDescription]; }
            catch (InvalidCastException) { /*default value*/ }
            return (string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage));
        }
        public string GetPressostat_Image() {
            string sDescription = "Pressostat";
            string sImage = "";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return(sImage);
        }
        /// <summary>
        /// Fan 1 uses the supply column and any other value the extraction column; bOverPressure
        /// switches to the _Plus columns.
        /// </summary>
        public string GetPressostatTestPump_Image(Int16 nFan, bool bOverPressure) {
            string sDescription = (nFan == 1) ? "Pressostat_Test_Pump_Pulsion" : "Pressostat_Test_Pump_Extraction";
            string sImage = "";
            if (bOverPressure) sDescription = (nFan == 1) ? "Pressostat_Test_Pump_Pulsion_Plus" : "Pressostat_Test_Pump_Extraction_Plus";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return(sImage);
        }
        public string GetRotor_Image() {
            string sImage = "";
            string sDescription = "Rotor drive";
            try { sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, (string)m_dataParamRec.Rows[0][sDescription]); }
            catch (InvalidCastException) { /*default value*/ }
            return (sImage);
        }

        /// <summary>
        /// Forcing writes 1 (open) or 2 (close) to 40223 with 0 recorded for restore; UnforceBypass
        /// writes 0 without adding a record.
        /// </summary>
        public void ForceBypassOpen() { WriteValueCB(1, 40223, false, 0); }
        public void ForceBypassClose() { WriteValueCB(2, 40223, false, 0); }
        public void UnforceBypass() { WriteValueCB(0, 40223, false, 70001); }
        /// <summary>
        /// The bypass position is written with -1 recorded as its restore value, if 40258 has no
        /// record yet.
        /// </summary>
        public void SetBypassPos(Int16 nPos) { WriteValueCB(nPos, 40258, false, -1); }
        /// <summary>
        /// With bSet, writes 400 to 40518 and asks for the original value (70000). Otherwise it
        /// writes the captured original back and drops the record, so RestoreParamAfterQC does not
        /// write it again. It returns false when no original has been captured yet, leaving the
        /// record in place.
        /// </summary>
        public bool SetPreheaterSetpoint(bool bSet) {
            UInt16 nRegister = 40518;
            if (bSet) WriteValueCB(400, nRegister, false, 70000); // 40° init avec CO2 InK2 --> minimum
            else {
                if (m_mapRegisterToValueRestore.ContainsKey(nRegister) && m_mapRegisterToValueRestore[nRegister] < 70000) {
                    WriteValueCB(m_mapRegisterToValueRestore[nRegister], nRegister, false);
                    m_mapRegisterToValueRestore.Remove(nRegister);
                }
                else return(false);
            }
            return(true);
        }
        /// <summary>
        /// Follows the same pattern for 40425, wrapped in stopping and restarting 40230. Setting
        /// writes 0 to 40230 and removes its record, which also drops any value SetQCParam recorded
        /// earlier; clearing writes 1 to 40230 with 0 recorded for restore.
        /// </summary>
        public bool SetPostheaterSetpoint(bool bSet) {
            UInt16 nRegister = 40425;
            if (bSet) { 
                WriteValueCB(0, 40230, false, 0);  // on stop TAC CONTROL
                m_mapRegisterToValueRestore.Remove(40230);
                WriteValueCB(400, nRegister, false, 70000); // 40° init avec CO2 InK2 --> minimum 70-280 dans fichier excel
            }
            else {
                WriteValueCB(1, 40230, false, 0);  // on redémarre TAC CONTROL
                if (m_mapRegisterToValueRestore.ContainsKey(nRegister) && m_mapRegisterToValueRestore[nRegister] < 70000) {
                    WriteValueCB(m_mapRegisterToValueRestore[nRegister], nRegister, false);
                    m_mapRegisterToValueRestore.Remove(nRegister);
                }
                else return(false);
            }
            return(true);
        }

        /// <summary>
        /// Fills two parallel lists, option labels and values in French, in a fixed order. The
        /// second-language line is added only when a second language is set. CT shows the
        /// spring-return or no-SMO text in place of plain CT, and a value that depends on another
        /// option shows NA when that option is absent.
        /// </summary>
        public void GetListOption(ref ArrayList arListOptions, ref ArrayList arListOptionsValues) {
            arListOptions.Clear(); arListOptionsValues.Clear();
            arListOptions.Add("CT");
            string str = CT ? "OUI avec SMO sans ressort de rappel" : "NON";
            if (CT_SpringReturn) str = "OUI avec SMO avec ressort de rappel";
            else if (CT_NoSMO) str = "OUI sans SMO";
            arListOptionsValues.Add(str);
            arListOptions.Add("KWin");
            arListOptionsValues.Add((KWIN) ? "OUI" : "NON");
            arListOptions.Add("KWout");
            arListOptionsValues.Add((KWOUT) ? "OUI" : "NON");
            arListOptions.Add("NV");
            arListOptionsValues.Add((NV) ? "OUI" : "NON");
            arListOptions.Add("Bypass Modulant");
            arListOptionsValues.Add((BYPASS_MOD) ? "OUI" : "NON");
            arListOptions.Add("Protection antigel avec bypass Modulant");
            arListOptionsValues.Add((!BYPASS_MOD) ? "NA" : ((m_bAF_BP) ? "OUI" : "NON"));
            arListOptions.Add("Kit Defrost");
            arListOptionsValues.Add((AF_PA) ? "OUI" : "NON");
            arListOptions.Add("No Antifrost");
            arListOptionsValues.Add((m_bAF_NONE) ? "OUI" : "NON");
            arListOptions.Add("Mode Couple Constant");
            arListOptionsValues.Add((TQ) ? "OUI" : "NON");
            arListOptions.Add("Fire Bypass");
            arListOptionsValues.Add((m_bFireBP) ? "OUI" : "NON");
            arListOptions.Add("Pompe Condensat");
            arListOptionsValues.Add((m_bDrainPump) ? "OUI" : "NON");
            arListOptions.Add("Langue");
            arListOptionsValues.Add(GetLanguage(1));
            if (GetLanguage(2) != "") {
                arListOptions.Add("Langue n°2");
                arListOptionsValues.Add(GetLanguage(2));
            }
            arListOptions.Add("Unité débit");
            arListOptionsValues.Add((!TQ) ? ((m_bLiterPerSecond) ? "l/s" : "m3/h") : "NA");
            arListOptions.Add("Puissance KW");
            arListOptionsValues.Add((!KWIN && !KWOUT) ? "NA" : ((KW_3x230V) ? "3x230V" : "3x400V"));
            arListOptions.Add("Sonde CO2");
            arListOptionsValues.Add((CO2) ? "OUI" : "NON");
            arListOptions.Add("Sonde RH");
            arListOptionsValues.Add((RH) ? "OUI" : "NON");
            arListOptions.Add("Sonde T° antigel de contact");
            arListOptionsValues.Add((SURFACE_AF_T_SENSOR) ? "OUI" : "NON");
            arListOptions.Add("Pressostat");
            arListOptionsValues.Add((PRESSOSTAT) ? "OUI" : "NON");
            arListOptions.Add("Potentiomètre");
            arListOptionsValues.Add((POTENTIOMETER) ? "OUI" : "NON");
        }
        /// <summary>
        /// Returns the display name of the first language (1) or the second (any other value); -1
        /// gives an empty string and any code not listed gives Anglais.
        /// </summary>
        public string GetLanguage(Int16 nLanguageNum) {
            Int16 nLanguage = nLanguageNum == 1 ? m_nLanguage : m_nLanguage2;
            string sLanguage = "Anglais";
            if (nLanguage == 1) sLanguage = "Français";
            else if (nLanguage == 3) sLanguage = "Néerlandais";
            else if (nLanguage == 2) sLanguage = "Allemand";
            else if (nLanguage == 4) sLanguage = "Suèdois";
            else if (nLanguage == 5) sLanguage = "Dannois";
            else if (nLanguage == 6) sLanguage = "Norvégien";
            else if (nLanguage == 7) sLanguage = "Polonais";
            else if (nLanguage == 8) sLanguage = "Hongrois";
            else if (nLanguage == 9) sLanguage = "Italien";
            else if (nLanguage == 10) sLanguage = "Espagnol";
            else if (nLanguage == -1) sLanguage = "";
            return(sLanguage);
        }

        /// <summary>
        /// Converts the sensor input into a physical value for CO2 or RH; any other sensor type
        /// gives 0.
        /// </summary>
        public int GetPhysicalValue(TYPE_SENSOR typeSensor) {
            switch (typeSensor) {
                case TYPE_SENSOR.CO2: return(GetCO2());
                case TYPE_SENSOR.RH: return(GetRH());
            }
            return(0);
        }
        /// <summary>
        /// An input is valid only strictly inside (10·VMIN + 5, 10·VMAX); for example, VMIN 0 and
        /// VMAX 10 accept readings 6 to 99. RH reads InK3 when a CO2 sensor uses InK2. Other sensor
        /// types return false with both limits at 0.
        /// </summary>
        public bool GetValidInput(TYPE_SENSOR typeSensor, ref int nVmin, ref int nVmax) {
            nVmin = 0;
            nVmax = 0;
            int nV = 0;
            switch (typeSensor) {
                case TYPE_SENSOR.CO2:
                    nVmin = 10 * m_nVMinCO2 + 5; // max d'erreur de + ou - 50mV
                    nVmax = 10 * m_nVMaxCO2;
                    nV = GetInK2();
                    break;
                case TYPE_SENSOR.RH:
                    nVmin = 10 * m_nVMinRH + 5; // max d'erreur de + ou - 50mV
                    nVmax = 10 * m_nVMaxRH;
                    nV = CO2 ? GetInK3() : GetInK2();
                    break;
            }
            return (nV > nVmin && nV < nVmax);
        }

        /// <summary>
        /// Scales the InK2 reading linearly, in integer arithmetic, from the voltage range to the
        /// CO2 range. For example, MIN 0, MAX 2000, VMIN 0, VMAX 10 and InK2 55 give 55 / 10 = 5,
        /// then 2000 × 5 / 10 = 1000. Equal voltage limits give 0.
        /// </summary>
        protected int GetCO2() {
            return(m_nVMaxCO2 - m_nVMinCO2 == 0 ? 0 : m_nMinCO2 + (m_nMaxCO2 - m_nMinCO2) * (GetInK2() / 10 - m_nVMinCO2) / (m_nVMaxCO2 - m_nVMinCO2));
        }
        /// <summary>
        /// Uses the same scaling for RH, reading InK3 when a CO2 sensor is fitted; VMAX_RH must
        /// differ from VMIN_RH.
        /// </summary>
        protected int GetRH() {
            if (!CO2) return (m_nMinRH + (m_nMaxRH - m_nMinRH) * (GetInK2() / 10 - m_nVMinRH) / (m_nVMaxRH - m_nVMinRH));
            else return (m_nMinRH + (m_nMaxRH - m_nMinRH) * ((GetInK3() / 10) - m_nVMinRH) / (m_nVMaxRH - m_nVMinRH));
        }
        /// <summary>
        /// Fan 1 uses 40548 and any other value 40549. Running writes the TQ percentage in torque
        /// mode or the airflow otherwise, and stopping writes 0; both record 0 for restore.
        /// </summary>
        public void RunFan(Int16 nFan, bool bRun) {
            if(bRun) WriteValueCB(TQ ? m_nTQ : m_nAirflow, (UInt16)(nFan == 1 ? 40548 : 40549), false, 0);
            else WriteValueCB(0, (UInt16)(nFan == 1 ? 40548 : 40549), false, 0);
        }
        /// <summary>
        /// Records -1 as the restore value for 40259 and keeps the setpoint for GetRxSpeedSetpoint.
        /// </summary>
        public void SetSpeedRX(Int16 nRPM) { //imposer vitesse (m^3/h ou l/s) si register123 vaut 8193
            WriteValueCB(nRPM, 40259, false, -1);
            m_nSpeedRxSetpoint = nRPM;
        }
        /// <summary>
        /// No restore value is recorded for 40606.
        /// </summary>
        public void SetSpeedRXat10V(Int16 nRPM) { // uniquement Bacnet
            WriteValueCB(nRPM, 40606, false);
        }
        /// <summary>
        /// Returns the last received 40606 value, or the first captured value when bOrg is true.
        /// The value -2 means nothing was received; because it is below 0, the capture is tried
        /// again on the next call.
        /// </summary>
        public Int16 GetSpeedRXAt10V(bool bOrg) {
            UInt16 nRegister = 40606;
            Int16 nRet = -2;
            m_modbus.GetRegisterValueReceived((UInt16) Convert.ToInt32(m_sModbusAddress), nRegister, ref nRet, false);
            if (m_nOrgRXSpeedAt10V < 0) m_nOrgRXSpeedAt10V = nRet;
            return(bOrg ? m_nOrgRXSpeedAt10V : nRet);
        }
        /// <summary>
        /// Reads bit 6 of 40303 from the received cache; for example, 0x0040 gives true.
        /// </summary>
        public bool IsPressureAlarmIn() {
            UInt16 nRegisterAlarm = 40303;
            Int16 nRetRead = -2;
            m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), nRegisterAlarm, ref nRetRead, false);
            return (((nRetRead >> 6) & 1) == 1);
        }
        /// <summary>
        /// Lists the active alarms from the bits of 40300 to 40304: bit n of register 40300 + i
        /// maps to row i·16 + n of the Alarms sheet, so bit 3 of 40301 is row 19. Registers not yet
        /// received are skipped, bits beyond the sheet's rows are ignored, and bits expected from
        /// the options (KWin, KWout or NV, filter alarms) are left out. Names are joined with CRLF.
        /// </summary>
        public void GetActiveAlarmList(ref string sActiveAlarms) { //pour le test3 on vérifie si parmi les_alarmes il y a une vraie
            sActiveAlarms = "";
            Int16 nSize = 5; // pas (normalement) plus que 5 registres à lire (40000-40077)
            Int16 nRetRead = -2;
            UInt16 nStartRegister = 40300;
            DataRow[] arDataRowAlarm = m_dataAlarms.Select();
            for (Int16 i = 0; i < nSize; i++) {
                if (!m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), (UInt16)(nStartRegister + i), ref nRetRead, false, false)) continue;
                for (Int16 n = 0; n < 16; n++) {
                    if (i * 16 + n + 1 > arDataRowAlarm.Length)
                    { // les lignes sont en fonction des versions cockpit
                        break; // les derniers registres peuvent être ignorés les uns peuvent être ajoutés au dossier technique
                    }
                    if (((nRetRead >> n) & 1) == 1) {
                        if ((KWIN && nStartRegister + i == 40303 && n == 11) ||
                            ((KWOUT || NV) && nStartRegister + i == 40303 && n == 15) ||
                            (m_bFilterAlarmPa && nStartRegister + i == 40303 && n == 6) ||
                            (m_bFilterAlarmModbusSensors && nStartRegister + i == 40304 && n == 12)) continue;
                        if (sActiveAlarms.Length > 0) sActiveAlarms += "\r\n";
                        sActiveAlarms += arDataRowAlarm[i * 16 + n]["Alarms"];
                    }
                }
            }
        }
        public override void ResetTimeout() { // aucune réussite jusqu'à timeout
            // A timeout restarts the writable-register round, parameter logging and background
            // reading before the base class resets its own state.
            m_nIndexGroupToReadWrittables = -1;
            m_bAllRegistersParLogged = false;
            m_bCanReadAsync = true;
            base.ResetTimeout();
        }
        protected override void GetNextGroupRegToRead(ref UInt16 nStartRegister, ref Int16 nQRegister) {
            // While background reading is stopped, the group index goes back to 0 and no range is
            // given, so polling starts at the first group once reading is enabled again.
            if (!m_bCanReadAsync) { m_nIndexGroupToRead = 0; return; } // used only if error, comme ResetReadingInfo()
            Int16 nPart = 0;
            Int16 nRetRead = 0;
            bool bAllGetRead = true;
            // A copy of the map is walked so entries can be updated inside the loop. Each entry at
            // 70000 takes its received value, and the scan stops at the first one not yet
            // received, which keeps bAllGetRead false.
            List<KeyValuePair<UInt16,int>> ensure = m_mapRegisterToValueRestore.ToList();
            for(Int16 i = 0; i < ensure.Count; i++) {
                if (ensure[i].Value < 70000) continue;
                if(!m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), ensure[i].Key, ref nRetRead, false, false)) {
                    bAllGetRead = false;
                    break;
                }
                m_mapRegisterToValueRestore[ensure[i].Key] = nRetRead;
            }
            // Receiving 40614, the last register of the final group, marks one full poll as
            // logged.
            if (!m_bAllRegistersLogged && m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), m_nLastRegisterPolled, ref nRetRead, false, false)) m_bAllRegistersLogged = true;
            // When both fans read 0, the write of 1 to 40228 is sent once, as WriteDoneEvent also
            // does.
            if(!m_bBoostReset && m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), 40548, ref nRetRead, false, false) && nRetRead == 0
                && m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), 40549, ref nRetRead, false, false) && nRetRead == 0) {
                m_bBoostReset = true;
                WriteValueCB(1, 40228, false, 0);
            }
            // Groups in order: 40300 ×5, 40020 ×12, 40050 ×67, 40150 ×42, then 40400 ×7, 40420
            // ×39, 40500 ×100 and 40600 ×15, the last four only until all parameters are logged. A
            // skipped group leaves start and count unchanged but still moves the index on. After
            // the last group the index goes back to 0 and that call sets no range.
            if (m_nIndexGroupToRead == nPart++) { // this comes from known CB02_TAC4_COMMODBUS_V_2.xlsx dans le fichier de test
                nStartRegister = 40300;
                nQRegister = 5;
            }
            else if (m_nIndexGroupToRead == nPart++) {
                nStartRegister = 40020;
                nQRegister = 12;
            }
            else if (m_nIndexGroupToRead == nPart++) {
                nStartRegister = 40050;
                nQRegister = 67;
            }
            else if (m_nIndexGroupToRead == nPart++) {
                nStartRegister = 40150;
                nQRegister = 42;
            }
            else if (m_nIndexGroupToRead == nPart++) {
                if (!m_bAllRegistersParLogged) {
                    nStartRegister = 40400;
                    nQRegister = 7;
                }
            }
            else if (m_nIndexGroupToRead == nPart++) {
                if (!m_bAllRegistersParLogged) {
                    nStartRegister = 40420;
                    nQRegister = 39;
                }
            }
            else if (m_nIndexGroupToRead == nPart++) {
                if (!m_bAllRegistersParLogged) {
                    nStartRegister = 40500;
                    nQRegister = 100;
                }
            }
            else if (m_nIndexGroupToRead == nPart++) {
                if (!m_bAllRegistersParLogged) {
                    // Parameters count as logged only when a full poll was logged, the boost write
                    // was done and all pending restore values were read; after that the last four
                    // groups are skipped.
                    m_bAllRegistersParLogged = m_bAllRegistersLogged && m_bBoostReset && bAllGetRead;
                    nStartRegister = 40600;
                    nQRegister = 15;
                }
            }
            else {
                m_nIndexGroupToRead = 0;
                return;
            }
            // 40614 is the last register of the 40600 group (40600 + 15 - 1).
            m_nLastRegisterPolled = 40614;
            m_nIndexGroupToRead++;
        }
        /// <summary>
        /// Reads the next range of registers to save, in turn, but only when the Modbus link can
        /// send. Background polling is stopped. The ranges are built on first use, and an empty
        /// list ends the work. The first call of a round clears all received values so only fresh
        /// reads count, and each register read gets a timestamp with its retry count cleared.
        /// </summary>
        public void ReadRegistersToSaveAsynchronous() {
            if (m_modbus.CanSend() != 1) return; // Can't write in this state
            m_bCanReadAsync = false;
            if (m_arRegToSaveStart == null) BuildRegistersListToSave();
            else if (m_arRegToSaveStart.Count == 0) return;
            if (m_nIndexGroupToReadWrittables < 0) {
                m_modbus.ResetReceivedValues();
                m_nIndexGroupToReadWrittables = 0;
            }
            UInt16 nAddressModbus = (UInt16)Convert.ToInt32(m_sModbusAddress);
            UInt16 nRegister = m_arRegToSaveStart[m_nIndexGroupToReadWrittables];
            // Range length is inclusive; for example, 40600 to 40614 gives 15 registers.
            Int16 nQRegister = (Int16)(m_arRegToSaveEnd[m_nIndexGroupToReadWrittables] - nRegister + 1);
            // The index wraps around with the modulo, so the ranges are read again and again until
            // they are all received.
            m_nIndexGroupToReadWrittables = (Int16)((m_nIndexGroupToReadWrittables + 1) % m_arRegToSaveStart.Count);
            //lecture synchrone
            m_modbus.ReadReg(nAddressModbus, nRegister, nQRegister, 3);
            for (Int16 i = 0; i < nQRegister; i++) {
                if (!m_mapRegisterToTimeRead.ContainsKey((UInt16)(nRegister + i))) {
                    m_mapRegisterToTimeRead.Add((UInt16)(nRegister + i), DateTime.Now);
                    if (m_mapRegisterToRetryRead.ContainsKey((UInt16)(nRegister + i))) m_mapRegisterToRetryRead.Remove((UInt16)(nRegister + i));
                }
            }
        }
        /// <summary>
        /// Drops ranges from the front once every register in them has a received value, and
        /// returns false at the first missing one; it returns true when no ranges remain. The
        /// round-robin index moves back by one for each dropped range, never below 0, so it still
        /// points into the shorter list.
        /// </summary>
        public bool ReadyToSaveWrittableRegisters() {
            UInt16 nRegister = 0;
            Int16 nQRegister, nRetRead = 0;
            while (m_arRegToSaveStart != null && m_arRegToSaveStart.Count > 0) {
                nRegister = m_arRegToSaveStart[0];
                nQRegister = (Int16)(m_arRegToSaveEnd[0] - nRegister + 1);
                for (Int16 i = 0; i < nQRegister; i++) {
                    if (!m_modbus.GetRegisterValueReceived((UInt16)Convert.ToInt32(m_sModbusAddress), (UInt16)(nRegister + i), ref nRetRead, false, false)) return (false);
                }
                m_arRegToSaveStart.RemoveAt(0);
                m_arRegToSaveEnd.RemoveAt(0);
                m_nIndexGroupToReadWrittables = (Int16)Math.Max(0, m_nIndexGroupToReadWrittables - 1);
            }
            return (true);
        }
        /// <summary>
        /// A step is skipped when a custom-check row marks it for removal (TO_ADD_OR_REMOVE 0).
        /// </summary>
        public bool CustomStepToSkip(string sStepID) {
            DataRow[] arDataRowCustomCheck = m_dataCustomCheck.Select(string.Format("TO_ADD_OR_REMOVE=0 AND STEP_ID = '{0}'", sStepID));
            if (arDataRowCustomCheck.Length == 0) return (false);
            return (true);
        }
        /// <summary>
        /// Gives the nth extra step (TO_ADD_OR_REMOVE 1) with customer, step id, instruction,
        /// optional image path and the number of extra steps. Returns false past the last step or
        /// when a required cell is empty; an empty image cell only clears sImage.
        /// </summary>
        public bool CustomStepExtra(Int16 nExtraCustomCheckCounter, ref string sCustomerName, ref string sStepID, ref string sInstruction, ref string sImage, ref Int16 nQExtraSteps) {
            DataRow[] arDataRowCustomCheck = m_dataCustomCheck.Select(string.Format("TO_ADD_OR_REMOVE=1"));
            if (arDataRowCustomCheck.Length <= nExtraCustomCheckCounter) return (false);
            nQExtraSteps = (Int16)arDataRowCustomCheck.Length;
            try { sCustomerName = (string)arDataRowCustomCheck[nExtraCustomCheckCounter][m_dataCustomCheck.Columns["CUSTOMER_NAME"].Ordinal]; }
            catch (InvalidCastException) { return (false); }
            try { sStepID = (string)arDataRowCustomCheck[nExtraCustomCheckCounter][m_dataCustomCheck.Columns["STEP_ID"].Ordinal]; }
            catch (InvalidCastException) { return (false); }
            try { sInstruction = (string)arDataRowCustomCheck[nExtraCustomCheckCounter][m_dataCustomCheck.Columns["INSTRUCTION"].Ordinal]; }
            catch (InvalidCastException) { return (false); }
            try { 
                sImage = (string)arDataRowCustomCheck[nExtraCustomCheckCounter][m_dataCustomCheck.Columns["IMAGE"].Ordinal]; 
                if (sImage != "") sImage = string.Format("{0}\\{1}", m_sFileParamDirTarget, sImage);
            }
            catch (InvalidCastException) { sImage = ""; }//optional image
            
            return (true);
        }
        #region propriété assez fondamentales sauf "set"
        /// <summary>
        /// Title attribute of this assembly, or the assembly file name without extension when the
        /// title is missing or empty; StepResult stores it with the version in each test row.
        /// </summary>
        public string AssemblyTitle {
            get {
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                if (attributes.Length > 0) {
                    System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "") {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }
        /// <summary>
        /// Full version string of this assembly, stored with each test in StepResult.
        /// </summary>
        public string AssemblyVersion {
            get {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        /// <summary>
        /// Start of the test; StepResult measures TEST_TIME from it.
        /// </summary>
        public DateTime TIMES_START {
            get { return (m_timeStart); }
            set { m_timeStart = value; }
        }
        public bool INVERSE {
            get { return (m_bInverse); }
            set { m_bInverse = value; }
        }
        public bool BYPASS_MOD {
            get { return (m_bBypassMod); }
            set { m_bBypassMod = value; }
        }
        public bool KWIN {
            get { return (m_bKWin); }
            set { m_bKWin = value; }
        }
        public bool KWOUT {
            get { return (m_bKWout); }
            set { m_bKWout = value; }
        }
        public bool NV {
            get { return (m_bNV); }
            set { m_bNV = value; }
        }
        public bool CT {
            get { return (m_bCT); }
            set { m_bCT = value; }
        }
        public bool CT_SpringReturn {
            get { return (m_bCT_SpringReturn); }
            set { m_bCT_SpringReturn = value; }
        }
        public bool CT_NoSMO {
            get { return (m_bCT_NoSMO); }
            set { m_bCT_NoSMO = value; }
        }
        public bool AF_PA {
            get { return (m_bAF_PA); }
            set { m_bAF_PA = value; }
        }
        public bool TQ {
            get { return (m_bTQ); }
            set { m_bTQ = value; }
        }
        public bool FIRE_BYPASS {
            get { return (m_bFireBP); }
            set { m_bFireBP = value; }
        }
        public bool KW_3x230V {
            get { return (m_b3x230V); }
            set { m_b3x230V = value; }
        }
        public bool CO2 {
            get { return (m_bCO2); }
            set { m_bCO2 = value; }
        }
        public bool RH {
            get { return (m_bRH); }
            set { m_bRH = value; }
        }
        public bool SURFACE_AF_T_SENSOR {
            get { return (m_bSurfaceAFTSensor); }
            set { m_bSurfaceAFTSensor = value; }
        }
        public bool PRESSOSTAT {
            get { return (m_bPressostat); }
            set { m_bPressostat = value; }
        }
        public bool POTENTIOMETER {
            get { return (m_bPotentiometer); }
            set { m_bPotentiometer = value; }
        }
        public bool FILTER_ALARM_PA {
            get { return (m_bFilterAlarmPa); }
            set { m_bFilterAlarmPa = value; }
        }
        public bool FILTER_ALARM_MODBUS_SENSORS {
            get { return (m_bFilterAlarmModbusSensors); }
            set { m_bFilterAlarmModbusSensors = value; }
        }
        public string REC_ORDER {
            get { return (m_sRecOrder); }
            set { m_sRecOrder = value; }
        }
        public string REC_OPTION {
            get { return (m_sRecOption); }
            set { m_sRecOption = value; }
        }
        public string REC_SN {
            get { return (m_sRecSN); }
            set { m_sRecSN = value; }
        }
        public string OPERATOR {
            get { return (m_sOperator); }
            set { m_sOperator = value; }
        }
        public int TYPE_BW {
            get { return (m_nTypeBW); }
            set { m_nTypeBW = value; }
        }
        public int SENSOR_CA {
            get { return (m_nSensorTypeCA); }
            set { m_nSensorTypeCA = value; }
        }
        public int AF_PA_MIN {
            get { return (m_nAFdPaMin); }
            set { m_nAFdPaMin = value; }
        }
        public int AF_PA_MAX {
            get { return (m_nAFdPaMax); }
            set { m_nAFdPaMax = value; }
        }
        public Int16 PARAM_RESTORED {
            get { return (m_nParamRestored); }
            set { m_nParamRestored = value; }
        }
        public bool UPDATE_ONLY {
            get { return (m_bUpdateOnly); }
            set { m_bUpdateOnly = value; }
        }
        public string CUSTOMER {
            get { return (m_sCustomer); }
            set { m_sCustomer = value; }
        }
        public int REC_ID {
            get { return (m_nRecCID); }
            set { m_nRecCID = value; }
        }
        public bool AIR_CLEANER {
            get { return (m_bAirCleaner); }
            set { m_bAirCleaner = value; }
        }
        /// <summary>
        /// Customer number from the label database, -1 until found; it also filters the manual and
        /// custom-check rows.
        /// </summary>
        public int CLI_NUM_DB {
            get { return (m_nCliNumDB); }
            set { m_nCliNumDB = value; }
        }
        /// <summary>
        /// Read-only; only GetVersionInfo sets it.
        /// </summary>
        public string TACtouchVS {
            get { return (m_sTACtouchVS); }
        }
        public string TACtouchVB {
            get { return (m_sTACtouchVB); }
        }
        public Int16 Q_HMI {
            get { return(m_nQ_HMI); }
            set { m_nQ_HMI = value; }
        }
        public bool QC_WithoutFan {
            get { return(m_bQC_WithoutFan); }
            set { m_bQC_WithoutFan = value; }
        }
        /// <summary>
        /// Number of failures counted by ProcessBarCodes since the last passed test.
        /// </summary>
        public Int16 QC_PREVIOUSLY_FAILED {
            get { return (m_nQFailures); }
            set { m_nQFailures = value; }
        }
        public bool REDO_STEP {
            get { return (m_bRedoStep); }
            set { m_bRedoStep = value; }
        }
        public bool PRINT_LABEL {
            get { return (m_bPrintLabel); }
            set { m_bPrintLabel = value; }
        }
        #endregion
    }
}
