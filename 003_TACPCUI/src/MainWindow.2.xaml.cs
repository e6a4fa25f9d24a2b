/*
 * Builds the main window of a desktop front end for a TAC board reached over Modbus, and loads its
 * configuration. The constructor collects designer labels and brushes, attaches the timer handlers
 * once, and calls LoadConfig. LoadConfig detaches the Modbus event handlers and reloads Config.xml
 * into both DataTAC and this window. It then resets counters, queues and timers, restarts the link
 * and reattaches the handlers. LoadDoc turns the XML into internal values plus Info and Setting
 * menus of ShowDataTAC entries, and SaveDoc writes edited internal values and link settings back.
 * The Modbus handlers only update counters and the message text, or queue event data in lists that
 * LoadConfig replaces on each reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Xml;
using DataTACLib;

namespace TAC_PC_UI
{
    public partial class MainWindow : Window
    {
        #region Variables

        // Ref class TAC
        DataTAC m_dataTAC = new DataTAC();

        // Path app
        protected string m_sDirApp = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase); // Path

        // Communication with the TAC
        private string m_sMsgInfo = ""; // Com info display
        /// <summary>
        /// Each write-done notification from the Modbus handler is appended here in arrival order.
        /// LoadConfig swaps in a fresh list rather than clearing this one, so events from the
        /// previous link are dropped.
        /// </summary>
        private List<System.EventArgs> m_arEventWriteDone = new List<System.EventArgs>(); // Events about write done on the com
        /// <summary>
        /// Each entry is the register-to-value map carried by one data-received event, appended in
        /// arrival order. A register read twice therefore appears in two entries instead of being
        /// overwritten.
        /// </summary>
        private List<Dictionary<int, int>> m_arEventReadDone = new List<Dictionary<int, int>>(); // Events about read done on the com

        // Use to reset the focus when activating
        private string m_sFocusCtrlTS = ""; // Time schedule
        /// <summary>
        /// Unlike m_sFocusCtrlTS, which the constructor sets to the Hour rectangle's name, this and
        /// the date-time focus name start empty.
        /// </summary>
        private string m_sFocusCtrlSeason = ""; // Season
        private string m_sFocusCtrlDateTime = ""; // Date and Time

        // Start communication
        private DispatcherTimer m_timerStartCom = new DispatcherTimer();

        // Communication with the TAC
        private DispatcherTimer m_timerCom = new DispatcherTimer();

        // Show Synoptic, to protect setting
        private DispatcherTimer m_timerShowSynoptic = new DispatcherTimer();

        // Show Control
        private DispatcherTimer m_timerShowControl = new DispatcherTimer();

        // Start the unit
        private DispatcherTimer m_timerControlStart = new DispatcherTimer();

        // Stop the unit
        private DispatcherTimer m_timerControlStop = new DispatcherTimer();

        // Init the rotary
        private DispatcherTimer m_timerInitRot = new DispatcherTimer();

        // Time schedule
        private DispatcherTimer m_timerTimeSchedules = new DispatcherTimer();

        // Season
        private DispatcherTimer m_timerSeason = new DispatcherTimer();

        // Date and Time
        private DispatcherTimer m_timerDateTime = new DispatcherTimer();

        // Show Settings
        private DispatcherTimer m_timerShowSettings = new DispatcherTimer();

        // Allows to set setting
        private DispatcherTimer m_timerCommissiong = new DispatcherTimer();

        // Show info
        private DispatcherTimer m_timerShowInfo = new DispatcherTimer();

        // Show Test Page
        private DispatcherTimer m_timerShowMaintenance = new DispatcherTimer();

        // Rotary navigation (be triggered for Single and Double clics)
        private DispatcherTimer m_timerNav2P = new DispatcherTimer();
        /// <summary>
        /// Paired with m_timerNav2P for the minus direction. Both get their tick handlers in the
        /// constructor and a 50 ms period in LoadConfig.
        /// </summary>
        private DispatcherTimer m_timerNav2M = new DispatcherTimer();

        // Show exchanger
        private List<short> m_arIndexScreenToShow = new List<short>(); // Which screen to show on the exchanger
        List<string> m_arTypeScreenToShow = new List<string>(); // Type
        List<string> m_arSubTypeScreenToShow = new List<string>(); // SubType

        // Picture's screen
        private bool m_bRightLayout = true; // With of the picture

        // Keep a list of alarms
        private List<String> m_arAllAlarms = new List<String>();
        /// <summary>
        /// These alarm lists start empty at construction. LoadConfig never touches them, so their
        /// contents survive a configuration reload.
        /// </summary>
        private List<String> m_arActiveAlarms = new List<String>();
        private List<short> m_arLevelAlarms = new List<short>();
        private List<short> m_arLevelActiveAlarms = new List<short>();

        // Rotary menus
        private RotaryMenuInfo m_menuRotMain = new RotaryMenuInfo(RotaryMenuInfo.MENU_ROT_TYPE.MAIN);
        private RotaryMenuInfo m_menuRotSetup = new RotaryMenuInfo(RotaryMenuInfo.MENU_ROT_TYPE.SETUP);

        // Show parameter
        private List<Label> m_arListParDesc = new List<Label>(); // List of label description
        /// <summary>
        /// The constructor fills this list with the five setup value labels, in the same order as
        /// m_arListParDesc. Index n in both lists is therefore one on-screen row.
        /// </summary>
        private List<Label> m_arListParVal = new List<Label>(); // List of label value
        private List<ShowDataTAC> m_arParToShow = new List<ShowDataTAC>(); // Number on the page
        private ShowDataTAC m_editDataTAC = new ShowDataTAC(); // Data edit
        /// <summary>
        /// These unit descriptors start at -1. LoadConfig does not set them back to -1, so after a
        /// reload they keep whatever value they last held.
        /// </summary>
        private short m_nExchangerType = -1; // To select callback
        private short m_nUnitType = -1; // Normal of Smart
        private short m_nUnitSize = -1; // Valid for normal Electric unit
        private short m_nImpellerType = -1; // Air Flow reduction
        private short m_nKitCA = -1; // Water coil and Electric reduction

        // Show info
        private List<Label> m_arListInfoDesc = new List<Label>(); // List of label description
        /// <summary>
        /// Filled with six info value labels in the same order as m_arListInfoDesc, one index per
        /// on-screen row.
        /// </summary>
        private List<Label> m_arListInfoVal = new List<Label>(); // List of label value
        private List<ShowDataTAC> m_arInfoToShow = new List<ShowDataTAC>(); // Number on the page
        /// <summary>
        /// LoadConfig sets this and m_nSelSpeed back to -1 on every reload, unlike the unit
        /// descriptors above.
        /// </summary>
        private short m_nSelAuto = -1; // Passive speed
        private short m_nSelSpeed = -1; // Setting speed
        private string m_sInfoMessage = ""; // Ctrl message
        #endregion
        /// <summary>
        /// The order here matters. InitializeComponent must create the named controls before they
        /// are read. ShowDataTAC gets the shared DataTAC before LoadConfig builds any entries. Tick
        /// handlers are attached once here, so a later LoadConfig call only re-times the timers and
        /// adds no second handler to any of them.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Reset strings
            foreach (Label label in FindVisualChildren<Label>(mainGrid))
            {
                // Clears any label whose content, converted with ToString, still contains the
                // literal resource markup text rather than a resolved string. Labels with null
                // content are left alone.
                if (label.Content != null && label.Content.ToString().IndexOf("x: Static p:Resources.") >= 0)
                {
                    label.Content = "";
                }
            }

            // The shared DataTAC instance is registered with ShowDataTAC before LoadConfig runs,
            // because LoadConfig and LoadDoc work through ShowDataTAC's static members.
            ShowDataTAC.SetDataTAC(m_dataTAC);

            // Path
            if (m_sDirApp.IndexOf("file:\\") == 0)
            {
                // When the directory still begins with the six characters file:\ left from the
                // assembly's file URI, they are cut off. For example, file:\C:\App becomes C:\App,
                // which LoadConfig then joins with \Config.xml.
                m_sDirApp = m_sDirApp.Remove(0, 6);
            }

            // Start Com
            m_timerStartCom.Tick += new EventHandler(timerTickStartCom_Tick);

            // Show parameter
            m_arListParDesc.Add(labelSetup1_Desc);
            m_arListParDesc.Add(labelSetup2_Desc);
            m_arListParDesc.Add(labelSetup3_Desc);
            m_arListParDesc.Add(labelSetup4_Desc);
            m_arListParDesc.Add(labelSetup5_Desc);
            // Value labels are added in the same row order as the description labels above. Keep
            // both blocks in step when adding or removing a setup row.
            m_arListParVal.Add(labelSetup1_Val);
            m_arListParVal.Add(labelSetup2_Val);
            m_arListParVal.Add(labelSetup3_Val);
            m_arListParVal.Add(labelSetup4_Val);
            m_arListParVal.Add(labelSetup5_Val);

            // Show info
            m_arListInfoDesc.Add(labelInfo1_Desc);
            m_arListInfoDesc.Add(labelInfo2_Desc);
            m_arListInfoDesc.Add(labelInfo3_Desc);
            m_arListInfoDesc.Add(labelInfo4_Desc);
            m_arListInfoDesc.Add(labelInfo5_Desc);
            m_arListInfoDesc.Add(labelInfo6_Desc);
            // Same pairing rule for the six info rows: description and value lists must have
            // matching length and order.
            m_arListInfoVal.Add(labelInfo1_Val);
            m_arListInfoVal.Add(labelInfo2_Val);
            m_arListInfoVal.Add(labelInfo3_Val);
            m_arListInfoVal.Add(labelInfo4_Val);
            m_arListInfoVal.Add(labelInfo5_Val);
            m_arListInfoVal.Add(labelInfo6_Val);

            // ------- Start synoptic variables
            m_sFocusCtrlTS = rectangleTS_Hour.Name;
            // These brushes are copied from the designer's fills before any code recolours the
            // controls. The Hour rectangle's fill becomes the focus colour and the Minute
            // rectangle's fill becomes the idle colour. The season, date-time and select-button
            // focus brushes all reuse that same focus brush.
            m_brushControlColorFocusTS = rectangleTS_Hour.Fill;
            m_brushControlColorIdleTS = rectangleTS_Minute.Fill;
            m_brushControlColorIdleSeasonButton = ButtonSeasonBypass.Fill;
            m_brushControlColorFocusSeasonButton = m_brushControlColorFocusTS;
            m_brushControlColorIdleDateTimeButton = rectangleSetHour.Fill;
            m_brushControlColorFocusDateTimeButton = m_brushControlColorFocusTS;
            m_brushSelectButtonIdle = buttonSelSet1.BorderBrush;
            m_brushSelectButtonFocus = m_brushControlColorFocusTS; // + ControlColor-Hour
            // ------- End synoptic variables

            // Show Control
            m_timerCom.Tick += new EventHandler(timerTickCom_Tick);

            // Init the rotary
            m_timerInitRot.Tick += new EventHandler(timerInitRot_Tick);

            // Rotary navigation (be triggered for Single and Double clics)
            m_timerNav2P.Tick += new EventHandler(timerNav2P_Tick);
            m_timerNav2M.Tick += new EventHandler(timerNav2M_Tick);

            // Allows to set setting
            m_timerCommissiong.Tick += new EventHandler(timerCommissiong_Tick);

            // Image
            ImageUri = new BitmapImage();

            // Load config file
            LoadConfig();

        }

        /// <summary>
        /// Lazy depth-first walk of the visual tree. Each child is yielded before its own
        /// descendants, and a null root yields nothing. Nothing runs until the caller enumerates,
        /// so the constructor's foreach drives the whole walk.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // The child count is read again on each pass, and each nesting level of the tree
                // adds one level of recursion.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // The search continues even inside a child that matched, so labels nested
                    // within other matching elements are found too.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Reinitialises all communication state from Config.xml. The constructor calls it, and it
        /// can be called again to apply a new configuration. The steps run in a fixed order: detach
        /// handlers from the current Modbus object, reload the XML, reset counters, queues and
        /// flags, and disable and re-time each timer. Finally it restarts the link and reattaches
        /// the handlers to whatever Modbus object exists at that point.
        /// </summary>
        public void LoadConfig()
        {
            // Kill previous com
            if (m_dataTAC.m_modbus != null)
            {
                // Removal with a new delegate works because delegates compare by target and
                // method. Detaching first keeps a reload on the same Modbus object from ending up
                // with two subscriptions, which would queue every event twice.
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComExceptionEvent -= new EventHandler<ModbusLib.ComExceptionEventArgs>(modbus_ComExceptionEvent);
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComLogEvent -= new EventHandler<ModbusLib.ComLogEventArgs>(modbus_ComLogEvent);
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComWriteDoneEvent -= new EventHandler<ModbusLib.ComWriteDoneEventArgs>(modbus_ComWriteDoneEvent);
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComDataRxEvent -= new EventHandler<ModbusLib.ComDataRxEventArgs>(modbus_ComDataRxEvent);
            }

            // Reload it
            m_dataTAC.LoadDoc(m_sDirApp + "\\Config.xml");
            // Both loaders read the same file. This window's LoadDoc must run before StartComCB
            // below, because the APP_S_COM_ values read there come from the internal values that
            // LoadDoc publishes. If the file is missing, LoadDoc clears the menus and internal
            // values and returns false, and that result is not checked here.
            LoadDoc(m_sDirApp + "\\Config.xml");
            // Clearing the message and the good and bad send counters gives the restarted link
            // fresh statistics.
            m_sMsgInfo = "";
            m_nQGoodSend = 0;
            m_nQBadSend = 0;
            // New lists replace the queues, so events queued by the previous link are not
            // processed against the new configuration.
            m_arEventWriteDone = new List<System.EventArgs>();
            m_arEventReadDone = new List<Dictionary<int, int>>(); // Reset list of read register
            // The watchdog counter and both timeout flags restart here, just as
            // modbus_ComExceptionEvent resets them on each positive error code.
            m_nCheckTimeout = 0;
            m_bTimeoutRead = false;
            m_bTimeoutWrite = false;            
            m_nTimerControlStartTick = 0;
            m_nTimerControlStopTick = 0;
            m_nTimerInitRot = 0;
            m_nQTickCheck = 0;
            m_nIndexParToShow = 0;
            m_nIndexInfoScreen = 0;
            m_nSelAuto = -1;
            m_nSelSpeed = -1;
            m_bConnected = false;
            m_dataTAC.Reset(false); // a restart identifies the board anew

            // Each timer below is disabled before its period is set. LoadConfig's own statements
            // start none of them again.
            m_timerStartCom.IsEnabled = false;
            m_timerStartCom.Interval = new TimeSpan(0, 0, 0, 0, 10); // Start after 10ms

            m_timerCom.IsEnabled = false;
            m_timerCom.Interval = new TimeSpan(0, 0, 0, 0, 100); // Check each 100ms

            // Show Synoptic, to protect setting
            m_timerShowSynoptic.IsEnabled = false;
            m_timerShowSynoptic.Interval = new TimeSpan(0, 0, 0, 0, 300); // Show synoptic after 300ms

            m_timerShowControl.IsEnabled = false;
            m_timerShowControl.Interval = new TimeSpan(0, 0, 0, 0, 10); // Read control on the selected session

            m_timerControlStart.IsEnabled = false;
            m_timerControlStart.Interval = new TimeSpan(0, 0, 0, 0, 10);

            m_timerControlStop.IsEnabled = false;
            m_timerControlStop.Interval = new TimeSpan(0, 0, 0, 0, 10);

            m_timerTimeSchedules.IsEnabled = false;
            m_timerTimeSchedules.Interval = new TimeSpan(0, 0, 0, 0, 10);

            m_timerSeason.IsEnabled = false;
            m_timerSeason.Interval = new TimeSpan(0, 0, 0, 0, 10);

            m_timerDateTime.IsEnabled = false;
            m_timerDateTime.Interval = new TimeSpan(0, 0, 0, 0, 10);

            m_timerInitRot.IsEnabled = false;
            m_timerInitRot.Interval = new TimeSpan(0, 0, 0, 0, 10);

            m_timerShowSettings.IsEnabled = false;
            m_timerShowSettings.Interval = new TimeSpan(0, 0, 0, 0, 10); // Read setting on the selected session

            m_timerCommissiong.IsEnabled = false;
            m_timerCommissiong.Interval = new TimeSpan(0, 0, 0, 0, 10);

            m_timerShowInfo.IsEnabled = false;
            m_timerShowInfo.Interval = new TimeSpan(0, 0, 0, 0, 10); // Read the info from modbus

            m_timerShowMaintenance.IsEnabled = false;
            m_timerShowMaintenance.Interval = new TimeSpan(0, 0, 0, 0, 10); // Read maintenance register

            m_timerNav2P.IsEnabled = false;
            m_timerNav2P.Interval = new TimeSpan(0, 0, 0, 0, 50); // Clic on navigation (+)

            m_timerNav2M.IsEnabled = false;
            m_timerNav2M.Interval = new TimeSpan(0, 0, 0, 0, 50); // Clic on navigation (-)

            // The link starts when either internal value is the exact string "1": APP_S_COM_MASTER
            // at 1, or APP_S_COM_TYPE at 1, which SaveDoc writes out as TCP/IP. Any other
            // combination, such as type 0 (RTU) with master not 1, passes false.
            m_dataTAC.StartComCB(ShowDataTAC.GetInternalValue("APP_S_COM_MASTER") == "1" ||
                                 ShowDataTAC.GetInternalValue("APP_S_COM_TYPE") == "1"); // Start or Stop the com

            // Attach event back again
            if (m_dataTAC.m_modbus != null)
            {
                // Handlers are attached only if m_modbus is non-null at this point. When it is
                // null, no Modbus events reach this window until a later reload finds one.
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComExceptionEvent += new EventHandler<ModbusLib.ComExceptionEventArgs>(modbus_ComExceptionEvent);
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComLogEvent += new EventHandler<ModbusLib.ComLogEventArgs>(modbus_ComLogEvent);
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComWriteDoneEvent += new EventHandler<ModbusLib.ComWriteDoneEventArgs>(modbus_ComWriteDoneEvent);
                m_dataTAC.m_modbus.m_modbusEventHandler.RaiseComDataRxEvent += new EventHandler<ModbusLib.ComDataRxEventArgs>(modbus_ComDataRxEvent);
            }

            // Show program is starting
            ShowInit(false);

        }

        // ------------------------------------------------------------------------------------------
        private bool LoadDoc(string sFile)
        {
            // Rebuilds MenuSettings, MenuInfo and the internal values from one XML file, and
            // returns false only when the file doesn't exist. The clears run first, so a missing
            // file leaves all three empty. Malformed XML or an unparsable number makes Load or
            // Convert throw out of this method after the clears.
            MenuSettings.Clear();
            MenuInfo.Clear();
            ShowDataTAC.ClearInternalValues();

            if (!File.Exists(sFile))
            {
                return false;
            }

            // Load all data in Menu Info
            m_docConfig = new XmlDocument();
            // With no resolver, the XmlDocument fetches nothing beyond the file itself, such as an
            // external DTD or entity it names.
            m_docConfig.XmlResolver = null;
            m_docConfig.Load(sFile);

            // Load all internal values
            XmlNodeList nodeList = m_docConfig.GetElementsByTagName("InternalValues");
            XmlNode configNode = null;
            // Values are collected into a local map and handed to ShowDataTAC only at the end,
            // after both menu sets are built.
            Dictionary<string, string> mapInternalValues = new Dictionary<string, string>();
            // GetElementsByTagName matches at any depth, so every InternalValues element in the
            // file contributes, in document order.
            for (short nNode = 0; nNode < nodeList.Count; ++nNode)
            {
                configNode = nodeList.Item(nNode);
                for (short nParank = 0; configNode != null && nParank < configNode.ChildNodes.Count; nParank++)
                {
                    XmlNode paramNode = configNode.ChildNodes.Item(nParank);
                    // Children without attributes, such as comments or whitespace text, are
                    // skipped.
                    if (paramNode != null && paramNode.Attributes != null && paramNode.Attributes.Count > 0)
                    {
                        string sName = "";
                        string sValue = "";
                        for (short i = 0; paramNode != null && i < paramNode.Attributes.Count; i++)
                        {
                            if (paramNode.Attributes[i].Name == "Name")
                            {
                                sName = paramNode.Attributes[i].Value;
                            }
                            else if (paramNode.Attributes[i].Name == "Value")
                            {
                                sValue = paramNode.Attributes[i].Value;
                            }
                        }
                        // An element lacking Name or Value stores an empty string for it.
                        // Dictionary.Add throws on a repeated key, so each Name must occur only
                        // once across all InternalValues elements. Two entries without a Name
                        // collide on the empty key in the same way.
                        mapInternalValues.Add(sName, sValue);
                    }
                }
            }

            // Load all Info's linked element
            nodeList = m_docConfig.GetElementsByTagName("Info");
            configNode = null;

            for (short nNode = 0; nNode < nodeList.Count; ++nNode)
            {
                string sType = "";
                string sConditionToShow = "";

                configNode = nodeList.Item(nNode);
                for (short i = 0; configNode != null && i < configNode.Attributes.Count; i++)
                {
                    if (configNode.Attributes[i].Name == "Type")
                    {
                        sType = configNode.Attributes[i].Value;
                    }
                    else if (configNode.Attributes[i].Name == "Condition")
                    {
                        sConditionToShow = configNode.Attributes[i].Value;
                    }
                }

                MenuInfo oNewInfo = MenuInfo.CreateInfo(sType, sConditionToShow);

                for (short nParank = 0; configNode != null && nParank < configNode.ChildNodes.Count; nParank++)
                {
                    XmlNode paramNode = configNode.ChildNodes.Item(nParank);
                    if (paramNode != null && paramNode.Attributes != null && paramNode.Attributes.Count > 0)
                    {
                        // Every attributed child becomes one ShowDataTAC entry, typed VALUE unless
                        // a Type attribute overrides it.
                        ShowDataTAC paramShowDataTAC = new ShowDataTAC();
                        paramShowDataTAC.SETUP_TYPE = sType;
                        paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.VALUE; // Default
                        // The entry is added to the menu before its attributes are read. The menu
                        // holds this same object, so the values set below still show up there.
                        oNewInfo.AddMenu(paramShowDataTAC);

                        for (short i = 0; paramNode != null && i < paramNode.Attributes.Count; i++)
                        {
                            if (paramNode.Attributes[i].Name == "Num")
                            {
                                // Convert.ToUInt16 throws on text that isn't a number or lies
                                // outside 0 to 65535 (for example "70000"), which aborts the whole
                                // load.
                                paramShowDataTAC.REGISTER = Convert.ToUInt16(paramNode.Attributes[i].Value);
                            }
                            else if (paramNode.Attributes[i].Name == "Name")
                            {
                                paramShowDataTAC.NAME_TEXT = (paramNode.Attributes[i].Value);
                            }
                            else if (paramNode.Attributes[i].Name == "Selection")
                            {
                                paramShowDataTAC.DISCRETE_VALUES = (paramNode.Attributes[i].Value);
                            }
                            else if (paramNode.Attributes[i].Name == "Condition")
                            {
                                paramShowDataTAC.CONDITION_TO_SHOW = (paramNode.Attributes[i].Value);
                            }
                            else if (paramNode.Attributes[i].Name == "bit")
                            {
                                // Attribute names are matched case-sensitively, so only a
                                // lowercase bit attribute is read. Convert.ToInt16 throws outside
                                // -32768 to 32767.
                                paramShowDataTAC.BIT = Convert.ToInt16(paramNode.Attributes[i].Value);
                            }
                            else if (paramNode.Attributes[i].Name == "Type_32")
                            {
                                // Only the exact string "1" sets the 32-bit flag. Any other text,
                                // including "true", sets it false.
                                paramShowDataTAC.bits32 = paramNode.Attributes[i].Value == "1";
                            }
                            else if (paramNode.Attributes[i].Name == "Type")
                            {
                                // A Type value other than DISCRETE, VALUE or TEXT is ignored and
                                // leaves the VALUE default. SUB_MENU, AUTORESET and IP are
                                // recognised only for Setting entries below.
                                if (paramNode.Attributes[i].Value == "DISCRETE")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.DISCRETE;
                                }
                                else if (paramNode.Attributes[i].Value == "VALUE")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.VALUE;
                                }
                                else if (paramNode.Attributes[i].Value == "TEXT")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.TEXT;
                                }
                            }
                            else if (paramNode.Attributes[i].Name == "ValueType")
                            {
                                // Each recognised ValueType string maps to the DataTAC enum member
                                // of the same name. An unrecognised string leaves ValueType at
                                // whatever a new ShowDataTAC holds.
                                if (paramNode.Attributes[i].Value == "AIRFLOW")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.AIRFLOW;
                                }
                                else if (paramNode.Attributes[i].Value == "FAN_SETPOINT_SUP")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.FAN_SETPOINT_SUP;
                                }
                                else if (paramNode.Attributes[i].Value == "FAN_SETPOINT_EXH")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.FAN_SETPOINT_EXH;
                                }
                                else if (paramNode.Attributes[i].Value == "PRESSURE")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.PRESSURE;
                                }
                                else if (paramNode.Attributes[i].Value == "PRESSURE_CP")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.PRESSURE_CP;
                                }
                                else if (paramNode.Attributes[i].Value == "TEMPERATURE")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.TEMPERATURE;
                                }
                                else if (paramNode.Attributes[i].Value == "PERCENT")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.PERCENT;
                                }
                                else if (paramNode.Attributes[i].Value == "VOLT")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.VOLT;
                                }
                                else if (paramNode.Attributes[i].Value == "HOUR")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.HOUR;
                                }
                                else if (paramNode.Attributes[i].Value == "MINUTE")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.MINUTE;
                                }
                                else if (paramNode.Attributes[i].Value == "SECOND")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.SECOND;
                                }
                                else if (paramNode.Attributes[i].Value == "YEAR")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.YEAR;
                                }
                                else if (paramNode.Attributes[i].Value == "MONTH")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.MONTH;
                                }
                                else if (paramNode.Attributes[i].Value == "DAY")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.DAY;
                                }
                                else if (paramNode.Attributes[i].Value == "DAY_FROM_HOURS")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.DAY_FROM_HOURS;
                                }
                                else if (paramNode.Attributes[i].Value == "RPM")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.RPM;
                                }
                                else if (paramNode.Attributes[i].Value == "TENTH_RPM")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.TENTH_RPM;
                                }
                            }
                        }

                    }
                }
            }

            // Load all settings
            nodeList = m_docConfig.GetElementsByTagName("Setting");
            configNode = null;
            // Setting elements are parsed like Info elements. SubType, Desc and Password are added
            // at menu level, and Desc, Min and Max per entry.
            for (short nNode = 0; nNode < nodeList.Count; ++nNode)
            {
                string sType = "";
                string sSubType = "";
                string sConditionToShow = "";
                string sDesc = "";
                // Password stays 0 when the attribute is absent. A present value goes through
                // Convert.ToUInt16 and throws on non-numeric or out-of-range text.
                ushort nPassword = 0;

                configNode = nodeList.Item(nNode);
                for (short i = 0; configNode != null && i < configNode.Attributes.Count; i++)
                {
                    if (configNode.Attributes[i].Name == "Type")
                    {
                        sType = configNode.Attributes[i].Value;
                    }
                    else if (configNode.Attributes[i].Name == "SubType")
                    {
                        sSubType = configNode.Attributes[i].Value;
                    }
                    else if (configNode.Attributes[i].Name == "Condition")
                    {
                        sConditionToShow = configNode.Attributes[i].Value;
                    }
                    else if (configNode.Attributes[i].Name == "Desc")
                    {
                        sDesc = configNode.Attributes[i].Value;
                    }
                    else if (configNode.Attributes[i].Name == "Password")
                    {
                        nPassword = Convert.ToUInt16(configNode.Attributes[i].Value);
                    }
                }

                // CreateSetting receives every menu-level attribute, even those left at their
                // empty or zero defaults.
                MenuSettings oNewSetting = MenuSettings.CreateSetting(sType, sSubType, sConditionToShow, sDesc, nPassword);

                for (short nParank = 0; configNode != null && nParank < configNode.ChildNodes.Count; nParank++)
                {
                    XmlNode paramNode = configNode.ChildNodes.Item(nParank);
                    if (paramNode != null && paramNode.Attributes != null && paramNode.Attributes.Count > 0)
                    {
                        ShowDataTAC paramShowDataTAC = new ShowDataTAC();
                        // Each entry records both the menu Type and SubType copied from its parent
                        // Setting element, not from its own attributes.
                        paramShowDataTAC.SETUP_TYPE = sType;
                        paramShowDataTAC.SUB_MENU = sSubType;
                        oNewSetting.AddMenu(paramShowDataTAC);

                        for (short i = 0; paramNode != null && i < paramNode.Attributes.Count; i++)
                        {
                            if (paramNode.Attributes[i].Name == "Num")
                            {
                                paramShowDataTAC.REGISTER = Convert.ToUInt16(paramNode.Attributes[i].Value);
                            }
                            else if (paramNode.Attributes[i].Name == "Name")
                            {
                                paramShowDataTAC.NAME_TEXT = paramNode.Attributes[i].Value;
                            }
                            else if (paramNode.Attributes[i].Name == "Desc")
                            {
                                paramShowDataTAC.DESCRIPTION_TEXT = paramNode.Attributes[i].Value;
                            }
                            else if (paramNode.Attributes[i].Name == "Selection")
                            {
                                paramShowDataTAC.DISCRETE_VALUES = paramNode.Attributes[i].Value;
                            }
                            else if (paramNode.Attributes[i].Name == "Condition")
                            {
                                paramShowDataTAC.CONDITION_TO_SHOW = paramNode.Attributes[i].Value;
                            }
                            else if (paramNode.Attributes[i].Name == "Min")
                            {
                                // Min and Max are stored as the raw attribute strings; nothing
                                // here parses or compares them.
                                paramShowDataTAC.MIN_VALUE = paramNode.Attributes[i].Value;
                            }
                            else if (paramNode.Attributes[i].Name == "Max")
                            {
                                paramShowDataTAC.MAX_VALUE = paramNode.Attributes[i].Value;
                            }
                            else if (paramNode.Attributes[i].Name == "Type_32")
                            {
                                paramShowDataTAC.bits32 = paramNode.Attributes[i].Value == "1";
                            }
                            else if (paramNode.Attributes[i].Name == "Type")
                            {
                                // Unlike Info entries, Setting entries get no default TYPE first.
                                // An entry without a recognised Type keeps the initial value of a
                                // new ShowDataTAC.
                                if (paramNode.Attributes[i].Value == "DISCRETE")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.DISCRETE;
                                }
                                else if (paramNode.Attributes[i].Value == "SUB_MENU")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.SUB_MENU;
                                }
                                else if (paramNode.Attributes[i].Value == "VALUE")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.VALUE;
                                }
                                else if (paramNode.Attributes[i].Value == "AUTORESET")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.AUTORESET;
                                }
                                else if (paramNode.Attributes[i].Value == "IP")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.IP;
                                }
                                else if (paramNode.Attributes[i].Value == "TEXT")
                                {
                                    paramShowDataTAC.TYPE = ShowDataTAC.PARAMETER_TYPE.TEXT;
                                }
                            }
                            else if (paramNode.Attributes[i].Name == "ValueType")
                            {
                                // This is the same ValueType mapping as for Info entries, so keep
                                // both chains in step when adding a value type.
                                if (paramNode.Attributes[i].Value == "AIRFLOW")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.AIRFLOW;
                                }
                                else if (paramNode.Attributes[i].Value == "FAN_SETPOINT_SUP")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.FAN_SETPOINT_SUP;
                                }
                                else if (paramNode.Attributes[i].Value == "FAN_SETPOINT_EXH")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.FAN_SETPOINT_EXH;
                                }
                                else if (paramNode.Attributes[i].Value == "PRESSURE")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.PRESSURE;
                                }
                                else if (paramNode.Attributes[i].Value == "PRESSURE_CP")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.PRESSURE_CP;
                                }
                                else if (paramNode.Attributes[i].Value == "TEMPERATURE")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.TEMPERATURE;
                                }
                                else if (paramNode.Attributes[i].Value == "PERCENT")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.PERCENT;
                                }
                                else if (paramNode.Attributes[i].Value == "VOLT")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.VOLT;
                                }
                                else if (paramNode.Attributes[i].Value == "HOUR")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.HOUR;
                                }
                                else if (paramNode.Attributes[i].Value == "MINUTE")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.MINUTE;
                                }
                                else if (paramNode.Attributes[i].Value == "SECOND")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.SECOND;
                                }
                                else if (paramNode.Attributes[i].Value == "YEAR")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.YEAR;
                                }
                                else if (paramNode.Attributes[i].Value == "MONTH")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.MONTH;
                                }
                                else if (paramNode.Attributes[i].Value == "DAY")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.DAY;
                                }
                                else if (paramNode.Attributes[i].Value == "DAY_FROM_HOURS")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.DAY_FROM_HOURS;
                                }
                                else if (paramNode.Attributes[i].Value == "RPM")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.RPM;
                                }
                                else if (paramNode.Attributes[i].Value == "TENTH_RPM")
                                {
                                    paramShowDataTAC.ValueType = DataTAC.VALUE_TYPE.TENTH_RPM;
                                }
                            }
                        }

                    }
                }
            }

            // Internal values are published last. A missing file returns earlier and skips this
            // call, leaving the values cleared.
            ShowDataTAC.UpdateInternalValues(mapInternalValues);

            return true;
        }
        /// <summary>
        /// Writes the edited internal values and link settings into the XmlDocument kept by
        /// LoadDoc, then saves it to sFile. LoadDoc must have loaded a document first, since
        /// m_docConfig is used directly. Every path that finishes returns true, and exceptions from
        /// Save propagate to the caller.
        /// </summary>
        private bool SaveDoc(string sFile)
        {
            Dictionary<string, string> mapInternalValues = ShowDataTAC.GetInternalValues();

            // Update all internal values
            XmlNodeList nodeList = m_docConfig.GetElementsByTagName("InternalValues");

            // Only a file with exactly one InternalValues element is updated. Zero or several
            // leave that section exactly as loaded.
            if (nodeList.Count == 1)
            {
                XmlNode configNode = nodeList.Item(0);
                for (short nParank = 0; configNode != null && nParank < configNode.ChildNodes.Count; nParank++)
                {
                    XmlNode paramNode = configNode.ChildNodes.Item(nParank);
                    if (paramNode != null && paramNode.Attributes != null && paramNode.Attributes.Count > 0)
                    {
                        string sName = paramNode.Attributes["Name"] == null ? "" : paramNode.Attributes["Name"].Value;
                        for (short i = 0; paramNode != null && i < paramNode.Attributes.Count; i++)
                        {
                            // sName is read before the walk, so a Value attribute that comes
                            // before Name in the element is updated too.
                            if (paramNode.Attributes[i].Name == "Value" && mapInternalValues.ContainsKey(sName))
                            {
                                // Only names present in both the file and the map are written. Map
                                // entries the file doesn't list are not added as new elements.
                                paramNode.Attributes[i].Value = mapInternalValues[sName];
                            }
                        }                        
                    }
                }
            }

            // Config attributes are rewritten only if they already exist; none is added. Each
            // branch reads its map key with the indexer, which throws KeyNotFoundException if that
            // key is missing.
            nodeList = m_docConfig.GetElementsByTagName("Config");
            if (nodeList.Count == 1)
            {
                XmlNode configNode = nodeList.Item(0);
                for (short i = 0; configNode != null && i < configNode.Attributes.Count; i++)
                {
                    if (configNode.Attributes[i].Name == "Port")
                    {
                        // The stored port is a bare number, so a value of 3 is written as COM3.
                        configNode.Attributes[i].Value = "COM" + mapInternalValues["APP_S_COM_PORT"];
                    }
                    else if (configNode.Attributes[i].Name == "Baudrate")
                    {
                        // The stored baud rate is an index: 0 to 4 map to 1200, 4800, 9600, 19200
                        // and 38400, so index 2 gives 9600. Any other index leaves the attribute's
                        // old value in place.
                        if (mapInternalValues["APP_S_COM_BAUDRATE"] == "0")
                        {
                            configNode.Attributes[i].Value = "1200";
                        }
                        else if (mapInternalValues["APP_S_COM_BAUDRATE"] == "1")
                        {
                            configNode.Attributes[i].Value = "4800";
                        }
                        else if (mapInternalValues["APP_S_COM_BAUDRATE"] == "2")
                        {
                            configNode.Attributes[i].Value = "9600";
                        }
                        else if (mapInternalValues["APP_S_COM_BAUDRATE"] == "3")
                        {
                            configNode.Attributes[i].Value = "19200";
                        }
                        else if (mapInternalValues["APP_S_COM_BAUDRATE"] == "4")
                        {
                            configNode.Attributes[i].Value = "38400";
                        }

                    }
                    else if (configNode.Attributes[i].Name == "Parity")
                    {
                        // Parity index 0, 1 and 2 becomes N, E and O; any other index leaves the
                        // attribute unchanged.
                        if (mapInternalValues["APP_S_COM_PARITY"] == "0")
                        {
                            configNode.Attributes[i].Value = "N";
                        }
                        else if (mapInternalValues["APP_S_COM_PARITY"] == "1")
                        {
                            configNode.Attributes[i].Value = "E";
                        }
                        else if (mapInternalValues["APP_S_COM_PARITY"] == "2")
                        {
                            configNode.Attributes[i].Value = "O";                            
                        }
                    }
                    else if (configNode.Attributes[i].Name == "ComType")
                    {
                        // ComType index 0, 1 and 2 becomes RTU, TCP/IP and SIM. Index 1 is also
                        // the value LoadConfig tests to start the link.
                        if (mapInternalValues["APP_S_COM_TYPE"] == "0")
                        {
                            configNode.Attributes[i].Value = "RTU";
                        }
                        else if (mapInternalValues["APP_S_COM_TYPE"] == "1")
                        {
                            configNode.Attributes[i].Value = "TCP/IP";
                        }
                        else if (mapInternalValues["APP_S_COM_TYPE"] == "2")
                        {
                            configNode.Attributes[i].Value = "SIM";
                        }
                    }
                    else if (configNode.Attributes[i].Name == "HostAddress")
                    {
                            // HostAddress, HostPort and Address are copied as the stored text,
                            // with no conversion or range check.
                            configNode.Attributes[i].Value = mapInternalValues["APP_S_COM_HOST_ADDRESS"];
                    }
                    else if (configNode.Attributes[i].Name == "HostPort")
                    {
                            configNode.Attributes[i].Value = mapInternalValues["APP_S_COM_HOST_PORT"];
                    }
                    else if (configNode.Attributes[i].Name == "Address")
                    {
                        configNode.Attributes[i].Value = mapInternalValues["APP_S_COM_ADDRESS"];
                    }
                }
            }
 
            // Save replaces the file with the whole in-memory document, including every element
            // LoadDoc read but this method didn't change.
            m_docConfig.Save(sFile);
            return true;
        }

        // Com with TAC ------------------------------------------------------------
        private void modbus_ComExceptionEvent(object sender, ModbusLib.ComExceptionEventArgs e)
        {
            // Maps the error code onto the counters. A positive code counts as a good exchange and
            // resets the watchdog and both timeout flags. A code from -9 to -1 counts as a bad
            // exchange, while zero and codes of -10 or below only update the message. For example,
            // -3 increments m_nQBadSend, while -10 changes neither counter.
            if (e.ErrorCode > 0)
            {
                m_nCheckTimeout = 0; // Reset the watchdog
                m_bTimeoutRead = false;
                m_bTimeoutWrite = false;
            }
            // The message is stored for every code, so m_sMsgInfo holds the text of the latest
            // exception event.
            m_sMsgInfo = e.Message;
            if (e.ErrorCode > 0)
            {
                m_nQGoodSend++;
            }
            if (e.ErrorCode > -10 && e.ErrorCode < 0)
            {
                m_nQBadSend++;
            }
        }
        /// <summary>
        /// Log events are subscribed and unsubscribed along with the others, but their content is
        /// discarded.
        /// </summary>
        private void modbus_ComLogEvent(object sender, ModbusLib.ComLogEventArgs e)
        {
        }
        private void modbus_ComWriteDoneEvent(object sender, System.EventArgs e)
        {
            // Only queues the event; LoadConfig discards the whole queue on reload.
            m_arEventWriteDone.Add(e);
        }
        private void modbus_ComDataRxEvent(object sender, ModbusLib.ComDataRxEventArgs e)
        {
            // Queues the map of registers to received values. A later read of the same register is
            // added as another entry and does not update this one.
            m_arEventReadDone.Add(e.mapRegValRec); // Add read request done
        }
    }
}
