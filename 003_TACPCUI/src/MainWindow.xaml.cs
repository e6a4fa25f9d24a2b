using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace TAC_PC_UI
{
  /// <summary>
  /// Logica di interazione per MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    private DataTACLib.DataTAC.LANGUAGE_CB m_languageCB;
    /// <summary>
    /// Int tallies of good and bad sends. Their ratio is meaningful only while both stay below
    /// int.MaxValue.
    /// </summary>
    private int m_nQGoodSend;
    private int m_nQBadSend;
    /// <summary>
    /// Byte counter, so it holds 0 to 255 and wraps to 0 on an unchecked increment past 255.
    /// </summary>
    private byte m_nQTickShow;
    /// <summary>
    /// Short counters such as this one hold at most 32767, and an unchecked increment past that
    /// wraps to -32768. Any tick count compared against a limit must stay below that bound.
    /// </summary>
    private short m_nCheckTimeout;
    private short m_nIndexTS;
    private short m_nIndexDay;
    /// <summary>
    /// Idle and focus brushes come in pairs per control group: time slots, season buttons,
    /// date-time buttons and select buttons. Swapping between the two members of a pair is what
    /// marks the focused control.
    /// </summary>
    private Brush m_brushControlColorIdleTS;
    private Brush m_brushControlColorFocusTS;
    private Brush m_brushControlColorIdleSeasonButton;
    private Brush m_brushControlColorFocusSeasonButton;
    private Brush m_brushControlColorIdleDateTimeButton;
    private Brush m_brushControlColorFocusDateTimeButton;
    private Brush m_brushSelectButtonIdle;
    private Brush m_brushSelectButtonFocus;
    /// <summary>
    /// Start and stop tick counts are kept as separate shorts, so each can be compared on its own
    /// against the current tick.
    /// </summary>
    private short m_nTimerControlStartTick;
    private short m_nTimerControlStopTick;
    private short m_nTimerInitRot;
    private short m_nQTickCheck;
    private RotaryMenuInfo m_menuRotCurrent;
    private short m_nIndexParToShow;
    private short m_nIndexInfoScreen;
    /// <summary>
    /// Protected rather than private, so derived windows can reach the loaded configuration
    /// document. It is null until a document is assigned.
    /// </summary>
    protected XmlDocument m_docConfig;
    private bool m_bConnected;
    private bool m_bTimeoutRead;
    private bool m_bTimeoutWrite;
    private short m_nUpdate;

    /// <summary>
    /// Internal fields from here on hold elements named in the XAML. They stay null until
    /// InitializeComponent assigns them, so no handler or constructor step may touch them before
    /// that call.
    /// </summary>
    internal Grid mainGrid;
    internal Grid BannerContainer;
    internal Label labelTitle;
    internal Label labelDate;
    internal Label labelTime;
    internal Grid CanvasContainer;
    internal Grid InitScreen;
    internal Label labelInit;
    internal Image imageConnect;
    /// <summary>
    /// Rotation applied to the connect image on the init screen. m_nTimerInitRot is the short that
    /// counts its steps.
    /// </summary>
    internal RotateTransform InitRot;
    internal Button buttonCom;
    internal Canvas SynopticPX;
    internal Image Layout;
    /// <summary>
    /// Each synoptic canvas has its own scale transform, PX here and RX below, so the two layouts
    /// scale independently.
    /// </summary>
    internal ScaleTransform ScaleTransformPX;
    internal Image Damper_in_Open;
    internal TranslateTransform TranslateTransformDamper_in_Open;
    internal Image Damper_out_Open;
    internal TranslateTransform TranslateTransformDamper_out_Open;
    internal Image Damper_in_Opening;
    internal TranslateTransform TranslateTransformDamper_in_Opening;
    internal Image Damper_out_Opening;
    internal TranslateTransform TranslateTransformDamper_out_Opening;
    internal Image Damper_in_Closed;
    internal TranslateTransform TranslateTransformDamper_in_Closed;
    internal Image Damper_out_Closed;
    internal TranslateTransform TranslateTransformDamper_out_Closed;
    internal Image IBA;
    internal TranslateTransform TranslateTransformIBA;
    internal Label labelIBA;
    internal TranslateTransform TranslateTransformLabelIBA;
    internal Image KWout;
    internal TranslateTransform TranslateTransformKWout;
    internal Label labelKWout;
    internal TranslateTransform TranslateTransformLabelKWout;
    internal Image EBA;
    internal TranslateTransform TranslateTransformEBA;
    internal Label labelEBA;
    internal TranslateTransform TranslateTransformLabelEBA;
    internal Image EBA_REV;
    internal TranslateTransform TranslateTransformEBA_REV;
    internal Label labelEBA_REV;
    internal TranslateTransform TranslateTransformLabelEBA_REV;
    internal Image EBA_M;
    internal TranslateTransform TranslateTransformEBA_M;
    internal Label labelEBA_M;
    internal TranslateTransform TranslateTransformLabelEBA_M;
    internal Image KWext;
    internal TranslateTransform TranslateTransformKWext;
    internal Label labelKWext;
    internal TranslateTransform TranslateTransformLabelKWext;
    internal Image KWin;
    internal TranslateTransform TranslateTransformKWin;
    internal Label labelKWin;
    internal TranslateTransform TranslateTransformLabelKWin;
    internal Image KWin_LP;
    internal TranslateTransform TranslateTransformKWin_LP;
    internal Label labelKWin_LP;
    internal TranslateTransform TranslateTransformLabelKWin_LP;
    internal Image Bypass;
    /// <summary>
    /// Bypass carries both a rotation and a translation. The rotation changes the drawn angle, and
    /// the translation only moves the image.
    /// </summary>
    internal RotateTransform BypassRot;
    internal TranslateTransform TranslateTransformBypass;
    internal Label labelT1;
    internal TranslateTransform TranslateTransformLabelT1;
    internal Label labelT2;
    internal TranslateTransform TranslateTransformLabelT2;
    internal Label labelT2_SP;
    internal TranslateTransform TranslateTransformLabelT2_SP;
    internal Label labelT5;
    internal TranslateTransform TranslateTransformLabelT5;
    internal Label labelT5_SP;
    internal TranslateTransform TranslateTransformLabelT5_SP;
    internal Label labelQE_SP;
    internal TranslateTransform TranslateTransformLabelQE_SP;
    internal Label labelQE;
    internal TranslateTransform TranslateTransformLabelQE;
    internal Label labelQS_SP;
    internal TranslateTransform TranslateTransformLabelQS_SP;
    internal Label labelQS;
    internal TranslateTransform TranslateTransformLabelQS;
    internal Canvas SynopticRX;
    internal Image LayoutRX;
    internal ScaleTransform ScaleTransformRX;
    internal Image Damper_in_Open_RX;
    internal TranslateTransform TranslateTransformDamper_in_Open_RX;
    internal Image Damper_out_Open_RX;
    internal TranslateTransform TranslateTransformDamper_out_Open_RX;
    internal Image Damper_in_Opening_RX;
    internal TranslateTransform TranslateTransformDamper_in_Opening_RX;
    internal Image Damper_out_Opening_RX;
    internal TranslateTransform TranslateTransformDamper_out_Opening_RX;
    internal Image Damper_in_Closed_RX;
    internal TranslateTransform TranslateTransformDamper_in_Closed_RX;
    internal Image Damper_out_Closed_RX;
    internal TranslateTransform TranslateTransformDamper_out_Closed_RX;
    internal Label labelT1_RX;
    internal TranslateTransform TranslateTransformLabelT1_RX;
    internal Label labelT2_RX;
    internal TranslateTransform TranslateTransformLabelT2_RX;
    internal Label labelT2_SP_RX;
    /// <summary>
    /// The lower-case "label" in this and the following RX transform names must match the XAML
    /// x:Name exactly. Renaming one side alone leaves the field unassigned.
    /// </summary>
    internal TranslateTransform TranslateTransformlabelT2_SP_RX;
    internal Label labelT5_RX;
    internal TranslateTransform TranslateTransformlabelT5_RX;
    internal Label labelT5_SP_RX;
    internal TranslateTransform TranslateTransformlabelT5_SP_RX;
    internal Label labelQS_SP_RX;
    internal TranslateTransform TranslateTransformlabelQS_SP_RX;
    internal Label labelQS_RX;
    internal TranslateTransform TranslateTransformlabelQS_RX;
    internal Label labelQE_SP_RX;
    internal TranslateTransform TranslateTransformlabelQE_SP_RX;
    internal Label labelQE_RX;
    internal TranslateTransform TranslateTransformlabelQE_RX;
    internal Image IBA_RX;
    internal TranslateTransform TranslateTransformIBA_RX;
    internal Label labelIBA_RX;
    internal TranslateTransform TranslateTransformlabelIBA_RX;
    internal Image KWout_RX;
    internal TranslateTransform TranslateTransformKWout_RX;
    internal Label labelKWout_RX;
    internal TranslateTransform TranslateTransformlabelKWout_RX;
    internal Image EBA_RX;
    internal TranslateTransform TranslateTransformEBA_RX;
    internal Label labelEBA_RX;
    internal TranslateTransform TranslateTransformlabelEBA_RX;
    internal Image EBA_REV_RX;
    internal TranslateTransform TranslateTransformEBA_REV_RX;
    internal Label labelEBA_REV_RX;
    internal TranslateTransform TranslateTransformlabelEBA_REV_RX;
    internal Image EBA_M_RX;
    internal TranslateTransform TranslateTransformEBA_M_RX;
    internal Label labelEBA_M_RX;
    internal TranslateTransform TranslateTransformlabelEBA_M_RX;
    internal Image KWext_RX;
    internal TranslateTransform TranslateTransformKWext_RX;
    internal Label labelKWext_RX;
    internal TranslateTransform TranslateTransformlabelKWext_RX;
    internal Grid MenuRot;
    internal Image Nav2M;
    internal Image Nav1M;
    internal Image Nav0;
    internal Label labelMenu;
    internal Image Nav1;
    internal Image Nav2;
    internal Grid ControlScreen;
    internal Image ControlButtonStart;
    internal Label ControlTextStart;
    internal Image ControlButtonSpeed;
    internal Label ControlTextSpeed;
    internal Rectangle ControlButtonComfortContainer;
    internal Image ControlButtonComfort;
    internal Label ControlTextComfort;
    internal Image ControlButtonBoost;
    internal Label ControlTextBoost;
    internal Grid ControlSetpoints;
    internal Grid HeatSP;
    internal Label ControlTextHeatSetpoint;
    internal Image ControlHeatSPL;
    internal Image ControlHeatSPR;
    internal Label ControlTextHeatSetpointT;
    internal Grid CoolSP;
    internal Label ControlTextCoolSetpoint;
    internal Image ControlCoolSPL;
    internal Image ControlCoolSPR;
    internal Label ControlTextCoolSetpointT;
    internal Grid FreecoolSP;
    internal Label ControlTextFreecoolSetpoint;
    internal Image ControlFreecoolSPL;
    internal Image ControlFreecoolSPR;
    internal Label ControlTextFreecoolSetpointT;
    internal Grid Menu3;
    internal Image NavLeft;
    internal Label labelMenu3Left;
    internal Image NavCenter;
    internal Label labelMenu3Center;
    internal Image NavRight;
    internal Label labelMenu3Right;
    internal Grid TimeSchedule;
    internal Grid TimeSlots;
    internal Rectangle rectangleTS1;
    internal TextBox TS1;
    internal Rectangle rectangleTS2;
    internal TextBox TS2;
    internal Rectangle rectangleTS3;
    internal TextBox TS3;
    internal Rectangle rectangleTS4;
    internal TextBox TS4;
    internal Rectangle rectangleTS5;
    internal TextBox TS5;
    internal Rectangle rectangleTS6;
    internal TextBox TS6;
    internal Grid TS_SET_Container;
    internal Grid TS_DAY;
    internal Image TS_DAY_LEFT;
    internal Label TS_DAY_NAME;
    internal Image TS_DAY_RIGHT;
    internal Grid TS_SET;
    internal Label labelTS_Start;
    internal Rectangle rectangleTS_Hour;
    internal Label labelTS_Hour;
    internal Rectangle rectangleTS_Minute;
    internal Label labelTS_Minute;
    internal Label labelTS_Mode;
    internal Rectangle rectangleTS_Mode;
    internal Label labelTS_Mode_Set;
    internal Rectangle rectangleTS_ButtonSpeed;
    internal Image imageTS_ButtonSpeed;
    internal Label labelTS_ButtonSpeed;
    internal Grid gridTS_TEMPERATURE;
    internal Label labelTS_SP_COOL;
    internal Rectangle rectangleTS_T_COOL;
    internal Label labelTS_SP_COOL_T;
    internal Label labelTS_SP_COOL_DEGREE;
    internal Label labelTS_SP_HEAT;
    internal Rectangle rectangleTS_T_HEAT;
    internal Label labelTS_SP_HEAT_T;
    internal Label labelTS_SP_HEAT_DEGREE;
    internal Grid gridTS_UP_DOWN;
    /// <summary>
    /// These up and down controls are Buttons. The season and setup ones are also Buttons, while
    /// the select-set and alarm ones are Rectangles, so click handling differs by element type.
    /// </summary>
    internal Button rectangleTS_UP;
    internal Image imageTS_UP;
    internal Button rectangleTS_DOWN;
    internal Image imageTS_DOWN;
    internal Grid Seasons;
    internal Label labelBypassOFF;
    internal Ellipse ButtonSeasonBypass;
    internal Label labelBypassOFF_From;
    internal Label labelBypassOFF_From_Day;
    internal Label labelBypassOFF_From_Month;
    internal Rectangle rectangleSeasonBypass_From_Day;
    internal Label labelBypassOFF_From_Day_Set;
    internal Rectangle rectangleSeasonBypass_From_Month;
    internal Label labelBypassOFF_From_Month_Set;
    internal Label labelBypassOFF_To;
    internal Label labelBypassOFF_To_Day;
    internal Label labelBypassOFF_To_Month;
    internal Rectangle rectangleSeasonBypass_To_Day;
    internal Label labelBypassOFF_To_Day_Set;
    internal Rectangle rectangleSeasonBypass_To_Month;
    internal Label labelBypassOFF_To_Month_Set;
    internal Label labelHeatOFF;
    internal Ellipse ButtonSeasonHeat;
    internal Label labelHeatOFF_From;
    internal Label labelHeatOFF_From_Day;
    internal Label labelHeatOFF_From_Month;
    internal Rectangle rectangleSeasonHeat_From_Day;
    internal Label labelHeatOFF_From_Day_Set;
    internal Rectangle rectangleSeasonHeat_From_Month;
    internal Label labelHeatOFF_From_Month_Set;
    internal Label labelHeatOFF_To;
    internal Label labelHeatOFF_To_Day;
    internal Label labelHeatOFF_To_Month;
    internal Rectangle rectangleSeasonHeat_To_Day;
    internal Label labelHeatOFF_To_Day_Set;
    internal Rectangle rectangleSeasonHeat_To_Month;
    internal Label labelHeatOFF_To_Month_Set;
    internal Label labelCoolOFF;
    internal Ellipse ButtonSeasonCool;
    internal Label labelCoolOFF_From;
    internal Label labelCoolOFF_From_Day;
    internal Label labelCoolOFF_From_Month;
    internal Rectangle rectangleSeasonCool_From_Day;
    internal Label labelCoolOFF_From_Day_Set;
    internal Rectangle rectangleSeasonCool_From_Month;
    internal Label labelCoolOFF_From_Month_Set;
    internal Label labelCoolOFF_To;
    internal Label labelCoolOFF_To_Day;
    internal Label labelCoolOFF_To_Month;
    internal Rectangle rectangleSeasonCool_To_Day;
    internal Label labelCoolOFF_To_Day_Set;
    internal Rectangle rectangleSeasonCool_To_Month;
    internal Label labelCoolOFF_To_Month_Set;
    internal Grid gridSeason_UP_DOWN;
    internal Button rectangleSeason_UP;
    internal Image imageSeason_UP;
    internal Button rectangleSeason_DOWN;
    internal Image imageSeason_DOWN;
    /// <summary>
    /// This field named DateTime hides the System.DateTime type for simple-name lookups inside this
    /// class, so code here must write System.DateTime to reach the type.
    /// </summary>
    internal Grid DateTime;
    internal Rectangle rectangleSetHour;
    internal Label labelSetHour;
    internal Rectangle rectangleSetMinute;
    internal Label labelSetMinute;
    internal Rectangle rectangleSetDay;
    internal Label labelSetDay;
    internal Rectangle rectangleSetMonth;
    internal Label labelSetMonth;
    internal Rectangle rectangleSetYear;
    internal Label labelSetYear;
    /// <summary>
    /// The plus and minus controls for date and time are Rectangles, not Buttons, so they raise
    /// mouse events rather than Click.
    /// </summary>
    internal Rectangle timeDatePus;
    internal Rectangle timeDateMinus;
    internal Grid Setup;
    internal Label labelSetup1_Desc;
    internal Rectangle ButtonSetup1;
    internal Label labelSetup1_Val;
    internal Label labelSetup2_Desc;
    internal Rectangle ButtonSetup2;
    internal Label labelSetup2_Val;
    internal Label labelSetup3_Desc;
    internal Rectangle ButtonSetup3;
    internal Label labelSetup3_Val;
    internal Label labelSetup4_Desc;
    internal Rectangle ButtonSetup4;
    internal Label labelSetup4_Val;
    internal Label labelSetup5_Desc;
    internal Rectangle ButtonSetup5;
    internal Label labelSetup5_Val;
    internal Grid gridSet_UP_DOWN;
    internal Button ButtonSet_UP;
    internal Image imageSet_UP;
    internal Button ButtonSet_DOWN;
    internal Image imageSet_DOWN;
    internal Grid SetupEdit;
    internal Label labelMin;
    internal Label labelMinValue;
    internal Label labelMax;
    internal Label labelMaxValue;
    internal Label labelCurrent;
    internal Label labelCurValue;
    internal TextBox textBoxSetupEdit;
    internal Label labelUnitSetupEdit;
    internal Grid SetupSelect;
    internal Button buttonSelSet1;
    internal Button buttonSelSet2;
    internal Button buttonSelSet3;
    internal Button buttonSelSet4;
    internal Grid gridSelectSet_UP_DOWN;
    internal Rectangle ButtonSelectSet_UP;
    internal Image imageSelectSet_UP;
    internal Rectangle ButtonSelectSet_DOWN;
    internal Image imageSelectSet_DOWN;
    internal Grid InfoScreen;
    internal Label labelInfo1_Desc;
    internal Label labelInfo1_Val;
    internal Label labelInfo2_Desc;
    internal Label labelInfo2_Val;
    internal Label labelInfo3_Desc;
    internal Label labelInfo3_Val;
    internal Label labelInfo4_Desc;
    internal Label labelInfo4_Val;
    internal Label labelInfo5_Desc;
    internal Label labelInfo5_Val;
    internal Label labelInfo6_Desc;
    internal Label labelInfo6_Val;
    internal Grid screenMaintenance;
    internal Grid gridMaintenance;
    internal Label labelPeriodicMaint;
    internal Button buttonMaintenance3;
    internal Button buttonMaintenance3Reset;
    internal Button buttonMaintenance12;
    internal Button buttonMaintenance12Reset;
    internal Label labelDayToMaintenance3;
    internal Label labelDayToMaintenance3Value;
    internal Label labelDayToMaintenance12;
    internal Label labelDayToMaintenance12Value;
    internal Label labelPaAlarm;
    internal Button buttonMaintenancePa;
    internal Button buttonMaintenancePaInit;
    internal Label labelMaintenanceClogSup;
    internal Rectangle rectangleMaintenanceClogSup;
    internal Label labelMaintenanceClogExh;
    internal Rectangle rectangleMaintenanceClogExh;
    internal Grid screenAlarms;
    internal Label labelAlarms1_Desc;
    internal Rectangle ButtonAlarms1;
    internal Label labelAlarms1_Val;
    internal Grid gridAlarms_UP_DOWN;
    internal Rectangle ButtonAlarms_UP;
    internal Rectangle ButtonAlarms_DOWN;
    internal Grid StatusContainer;
    internal Grid HomeBar;
    internal Image Menu;
    internal Label labelActiveAlarm;
    internal Grid NavBar;
    internal Image Back;
    internal Image Home;
    internal Image info;
    internal Image SettingsScreen;
    internal Grid SNavigationContainer;
  }
}
