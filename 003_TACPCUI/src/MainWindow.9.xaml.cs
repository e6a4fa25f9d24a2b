/*
 * Builds the main window's entire control tree in code and wires it to the handlers of this
 * partial class. InitializeComponent creates every control, stores it in its internal field, adds
 * it to its parent through AddTo, and hooks up its mouse and click events. The root grid,
 * mainGrid, stacks the banner, the screens in CanvasContainer, the status bar and
 * SNavigationContainer in rows. It then sets the tags of the screens and some controls, gives some
 * labels their starting text, and lays out each grid through LayOut. LayOut fills four columns in
 * turn and puts each button's face on the button's own cell. The two synoptic canvases instead get
 * fixed coordinates, and each of their moving parts keeps its own TranslateTransform.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using TAC_PC_UI;
using System.Windows.Threading;

using Microsoft.Win32;

namespace TAC_PC_UI
{
    /// <summary>
    /// Logica di interazione per MainWindow
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Root content of the window; InitializeComponent gives it four rows: the banner, the
        /// screens, the status bar and a last, auto-sized row.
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
        /// This is imageConnect's only RenderTransform, so changing its Angle turns that picture
        /// about its top-left corner.
        /// </summary>
        internal RotateTransform InitRot;
        internal Button buttonCom;
        internal Canvas SynopticPX;
        internal Image Layout;
        /// <summary>
        /// Scales only the Layout picture; the parts and labels laid over it on the same canvas
        /// keep their own size and position.
        /// </summary>
        internal ScaleTransform ScaleTransformPX;
        internal Image Damper_in_Open;
        /// <summary>
        /// Like every TranslateTransform field below, this is the RenderTransform that Translate
        /// gave its element. Setting X or Y shifts the element away from its Canvas.Left/Top place,
        /// and both offsets start at zero.
        /// </summary>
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
        /// First member of the Bypass picture's TransformGroup, ahead of TranslateTransformBypass,
        /// so the picture is turned about its top-left corner first and then shifted.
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
        /// <summary>
        /// Laid out like SynopticPX: its first child, LayoutRX, sits at the top left, and every
        /// later child takes a cell of a grid four places wide, with places 190 by 40 units apart.
        /// </summary>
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
        /// <summary>
        /// Holds five entries, each a bare rectangle followed by a picture with the same handler.
        /// LayOut puts each picture on its rectangle's cell, so a press on either one runs the
        /// handler.
        /// </summary>
        internal Grid MenuRot;
        internal Image Nav2M;
        internal Image Nav1M;
        internal Image Nav0;
        internal Label labelMenu;
        internal Image Nav1;
        internal Image Nav2;
        /// <summary>
        /// Spans only the upper row of CanvasContainer, while every other screen spans both rows.
        /// </summary>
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
        /// <summary>
        /// Its Visibility is bound to ControlScreen's, so it shows and hides with that screen;
        /// assigning Visibility to it directly would replace the binding with a local value.
        /// </summary>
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
        /// <summary>
        /// Keeps the orange fill given in InitializeComponent, since LayOut fills only shapes that
        /// have no fill.
        /// </summary>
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
        internal Button rectangleTS_UP;
        internal Image imageTS_UP;
        internal Button rectangleTS_DOWN;
        internal Image imageTS_DOWN;
        internal Grid Seasons;
        internal Label labelBypassOFF;
        /// <summary>
        /// An Ellipse, so LayOut gives it the light grey fill; the label after it is not taken as
        /// its face, because only a label that follows a rectangle can be one.
        /// </summary>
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
        /// Inside this class the simple name DateTime refers to this grid, so the system type has
        /// to be written System.DateTime here.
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
        /// The unnamed "+" label added right after it has the same handler and, because it follows
        /// a rectangle that takes presses, shares its cell; timeDateMinus pairs with "-" in the
        /// same way.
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
        /// <summary>
        /// Follows a label, not a shape or a button, so LayOut gives it a cell of its own rather
        /// than treating it as a face.
        /// </summary>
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
        /// <summary>
        /// Not hit-test visible, so LayOut does not take the label after it as its face; that label
        /// gets its own cell.
        /// </summary>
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
        /// <summary>
        /// A nested grid, so LayOut gives it a whole row of StatusContainer and then lays out its
        /// picture and alarm label inside its own four columns.
        /// </summary>
        internal Grid HomeBar;
        internal Image Menu;
        internal Label labelActiveAlarm;
        internal Grid NavBar;
        internal Image Back;
        internal Image Home;
        internal Image info;
        internal Image SettingsScreen;
        /// <summary>
        /// Sits in mainGrid's last, auto-sized row and is not passed to LayOut.
        /// </summary>
        internal Grid SNavigationContainer;

        /// <summary>
        /// Adds child at the end of parent's children and hands it back typed, so one expression
        /// creates, inserts and stores a control. The order of these calls is the children's order:
        /// LayOut reads that order to assign cells and faces, and a later child is drawn above an
        /// earlier one in the same cell.
        /// </summary>
        private static T AddTo<T>(Panel parent, T child) where T : UIElement
        {
            parent.Children.Add(child);
            return child;
        }

        /// <summary>
        /// Gives element a new TranslateTransform as its whole RenderTransform, replacing any it
        /// had, and returns it so that a field can move the element later.
        /// </summary>
        private static TranslateTransform Translate(UIElement element)
        {
            TranslateTransform transform = new TranslateTransform();
            element.RenderTransform = transform;
            return transform;
        }

        /// <summary>
        /// Creating every control is what fills the internal fields; before this runs they are
        /// null. The order of steps matters: tags, fills and hit-test flags are set before LayOut,
        /// which reads fills and IsHitTestVisible to choose faces and colours. Children are also
        /// added in the order that puts each face right after its button. On a synoptic canvas,
        /// child i after the first goes to place i-1: for i = 6 that is place 5, so left is 20 +
        /// 190*1 = 210 and top is 20 + 40*1 = 60.
        /// </summary>
        public void InitializeComponent()
        {
            Closing += Window_Closing;

            mainGrid = new Grid { Name = "mainGrid" };
            Content = mainGrid;

            // Banner
            BannerContainer = AddTo(mainGrid, new Grid { Name = "BannerContainer" });
            labelTitle = AddTo(BannerContainer, new Label { Name = "labelTitle" });
            labelDate = AddTo(BannerContainer, new Label { Name = "labelDate" });
            labelTime = AddTo(BannerContainer, new Label { Name = "labelTime" });

            CanvasContainer = AddTo(mainGrid, new Grid { Name = "CanvasContainer" });

            // Connessione
            InitScreen = AddTo(CanvasContainer, new Grid { Name = "InitScreen" });
            labelInit = AddTo(InitScreen, new Label { Name = "labelInit" });
            imageConnect = AddTo(InitScreen, new Image { Name = "imageConnect" });
            InitRot = new RotateTransform();
            imageConnect.RenderTransform = InitRot;
            buttonCom = AddTo(InitScreen, new Button { Name = "buttonCom" });
            buttonCom.Click += Button_Click;

            // Sinottico PX
            SynopticPX = AddTo(CanvasContainer, new Canvas { Name = "SynopticPX" });
            Layout = AddTo(SynopticPX, new Image { Name = "Layout" });
            ScaleTransformPX = new ScaleTransform();
            Layout.RenderTransform = ScaleTransformPX;
            Damper_in_Open = AddTo(SynopticPX, new Image { Name = "Damper_in_Open" });
            TranslateTransformDamper_in_Open = Translate(Damper_in_Open);
            Damper_out_Open = AddTo(SynopticPX, new Image { Name = "Damper_out_Open" });
            TranslateTransformDamper_out_Open = Translate(Damper_out_Open);
            Damper_in_Opening = AddTo(SynopticPX, new Image { Name = "Damper_in_Opening" });
            TranslateTransformDamper_in_Opening = Translate(Damper_in_Opening);
            Damper_out_Opening = AddTo(SynopticPX, new Image { Name = "Damper_out_Opening" });
            TranslateTransformDamper_out_Opening = Translate(Damper_out_Opening);
            Damper_in_Closed = AddTo(SynopticPX, new Image { Name = "Damper_in_Closed" });
            TranslateTransformDamper_in_Closed = Translate(Damper_in_Closed);
            Damper_out_Closed = AddTo(SynopticPX, new Image { Name = "Damper_out_Closed" });
            TranslateTransformDamper_out_Closed = Translate(Damper_out_Closed);
            IBA = AddTo(SynopticPX, new Image { Name = "IBA" });
            TranslateTransformIBA = Translate(IBA);
            labelIBA = AddTo(SynopticPX, new Label { Name = "labelIBA" });
            TranslateTransformLabelIBA = Translate(labelIBA);
            KWout = AddTo(SynopticPX, new Image { Name = "KWout" });
            TranslateTransformKWout = Translate(KWout);
            labelKWout = AddTo(SynopticPX, new Label { Name = "labelKWout" });
            TranslateTransformLabelKWout = Translate(labelKWout);
            EBA = AddTo(SynopticPX, new Image { Name = "EBA" });
            TranslateTransformEBA = Translate(EBA);
            labelEBA = AddTo(SynopticPX, new Label { Name = "labelEBA" });
            TranslateTransformLabelEBA = Translate(labelEBA);
            EBA_REV = AddTo(SynopticPX, new Image { Name = "EBA_REV" });
            TranslateTransformEBA_REV = Translate(EBA_REV);
            labelEBA_REV = AddTo(SynopticPX, new Label { Name = "labelEBA_REV" });
            TranslateTransformLabelEBA_REV = Translate(labelEBA_REV);
            EBA_M = AddTo(SynopticPX, new Image { Name = "EBA_M" });
            TranslateTransformEBA_M = Translate(EBA_M);
            labelEBA_M = AddTo(SynopticPX, new Label { Name = "labelEBA_M" });
            TranslateTransformLabelEBA_M = Translate(labelEBA_M);
            KWext = AddTo(SynopticPX, new Image { Name = "KWext" });
            TranslateTransformKWext = Translate(KWext);
            labelKWext = AddTo(SynopticPX, new Label { Name = "labelKWext" });
            TranslateTransformLabelKWext = Translate(labelKWext);
            KWin = AddTo(SynopticPX, new Image { Name = "KWin" });
            TranslateTransformKWin = Translate(KWin);
            labelKWin = AddTo(SynopticPX, new Label { Name = "labelKWin" });
            TranslateTransformLabelKWin = Translate(labelKWin);
            KWin_LP = AddTo(SynopticPX, new Image { Name = "KWin_LP" });
            TranslateTransformKWin_LP = Translate(KWin_LP);
            labelKWin_LP = AddTo(SynopticPX, new Label { Name = "labelKWin_LP" });
            TranslateTransformLabelKWin_LP = Translate(labelKWin_LP);
            Bypass = AddTo(SynopticPX, new Image { Name = "Bypass" });
            BypassRot = new RotateTransform();
            TranslateTransformBypass = new TranslateTransform();
            TransformGroup bypassTransform = new TransformGroup();
            bypassTransform.Children.Add(BypassRot);
            bypassTransform.Children.Add(TranslateTransformBypass);
            Bypass.RenderTransform = bypassTransform;
            labelT1 = AddTo(SynopticPX, new Label { Name = "labelT1" });
            TranslateTransformLabelT1 = Translate(labelT1);
            labelT2 = AddTo(SynopticPX, new Label { Name = "labelT2" });
            TranslateTransformLabelT2 = Translate(labelT2);
            labelT2_SP = AddTo(SynopticPX, new Label { Name = "labelT2_SP" });
            TranslateTransformLabelT2_SP = Translate(labelT2_SP);
            labelT5 = AddTo(SynopticPX, new Label { Name = "labelT5" });
            TranslateTransformLabelT5 = Translate(labelT5);
            labelT5_SP = AddTo(SynopticPX, new Label { Name = "labelT5_SP" });
            TranslateTransformLabelT5_SP = Translate(labelT5_SP);
            labelQE_SP = AddTo(SynopticPX, new Label { Name = "labelQE_SP" });
            TranslateTransformLabelQE_SP = Translate(labelQE_SP);
            labelQE = AddTo(SynopticPX, new Label { Name = "labelQE" });
            TranslateTransformLabelQE = Translate(labelQE);
            labelQS_SP = AddTo(SynopticPX, new Label { Name = "labelQS_SP" });
            TranslateTransformLabelQS_SP = Translate(labelQS_SP);
            labelQS = AddTo(SynopticPX, new Label { Name = "labelQS" });
            TranslateTransformLabelQS = Translate(labelQS);

            // Sinottico RX
            SynopticRX = AddTo(CanvasContainer, new Canvas { Name = "SynopticRX" });
            LayoutRX = AddTo(SynopticRX, new Image { Name = "LayoutRX" });
            ScaleTransformRX = new ScaleTransform();
            LayoutRX.RenderTransform = ScaleTransformRX;
            Damper_in_Open_RX = AddTo(SynopticRX, new Image { Name = "Damper_in_Open_RX" });
            TranslateTransformDamper_in_Open_RX = Translate(Damper_in_Open_RX);
            Damper_out_Open_RX = AddTo(SynopticRX, new Image { Name = "Damper_out_Open_RX" });
            TranslateTransformDamper_out_Open_RX = Translate(Damper_out_Open_RX);
            Damper_in_Opening_RX = AddTo(SynopticRX, new Image { Name = "Damper_in_Opening_RX" });
            TranslateTransformDamper_in_Opening_RX = Translate(Damper_in_Opening_RX);
            Damper_out_Opening_RX = AddTo(SynopticRX, new Image { Name = "Damper_out_Opening_RX" });
            TranslateTransformDamper_out_Opening_RX = Translate(Damper_out_Opening_RX);
            Damper_in_Closed_RX = AddTo(SynopticRX, new Image { Name = "Damper_in_Closed_RX" });
            TranslateTransformDamper_in_Closed_RX = Translate(Damper_in_Closed_RX);
            Damper_out_Closed_RX = AddTo(SynopticRX, new Image { Name = "Damper_out_Closed_RX" });
            TranslateTransformDamper_out_Closed_RX = Translate(Damper_out_Closed_RX);
            labelT1_RX = AddTo(SynopticRX, new Label { Name = "labelT1_RX" });
            TranslateTransformLabelT1_RX = Translate(labelT1_RX);
            labelT2_RX = AddTo(SynopticRX, new Label { Name = "labelT2_RX" });
            TranslateTransformLabelT2_RX = Translate(labelT2_RX);
            labelT2_SP_RX = AddTo(SynopticRX, new Label { Name = "labelT2_SP_RX" });
            TranslateTransformlabelT2_SP_RX = Translate(labelT2_SP_RX);
            labelT5_RX = AddTo(SynopticRX, new Label { Name = "labelT5_RX" });
            TranslateTransformlabelT5_RX = Translate(labelT5_RX);
            labelT5_SP_RX = AddTo(SynopticRX, new Label { Name = "labelT5_SP_RX" });
            TranslateTransformlabelT5_SP_RX = Translate(labelT5_SP_RX);
            labelQS_SP_RX = AddTo(SynopticRX, new Label { Name = "labelQS_SP_RX" });
            TranslateTransformlabelQS_SP_RX = Translate(labelQS_SP_RX);
            labelQS_RX = AddTo(SynopticRX, new Label { Name = "labelQS_RX" });
            TranslateTransformlabelQS_RX = Translate(labelQS_RX);
            labelQE_SP_RX = AddTo(SynopticRX, new Label { Name = "labelQE_SP_RX" });
            TranslateTransformlabelQE_SP_RX = Translate(labelQE_SP_RX);
            labelQE_RX = AddTo(SynopticRX, new Label { Name = "labelQE_RX" });
            TranslateTransformlabelQE_RX = Translate(labelQE_RX);
            IBA_RX = AddTo(SynopticRX, new Image { Name = "IBA_RX" });
            TranslateTransformIBA_RX = Translate(IBA_RX);
            labelIBA_RX = AddTo(SynopticRX, new Label { Name = "labelIBA_RX" });
            TranslateTransformlabelIBA_RX = Translate(labelIBA_RX);
            KWout_RX = AddTo(SynopticRX, new Image { Name = "KWout_RX" });
            TranslateTransformKWout_RX = Translate(KWout_RX);
            labelKWout_RX = AddTo(SynopticRX, new Label { Name = "labelKWout_RX" });
            TranslateTransformlabelKWout_RX = Translate(labelKWout_RX);
            EBA_RX = AddTo(SynopticRX, new Image { Name = "EBA_RX" });
            TranslateTransformEBA_RX = Translate(EBA_RX);
            labelEBA_RX = AddTo(SynopticRX, new Label { Name = "labelEBA_RX" });
            TranslateTransformlabelEBA_RX = Translate(labelEBA_RX);
            EBA_REV_RX = AddTo(SynopticRX, new Image { Name = "EBA_REV_RX" });
            TranslateTransformEBA_REV_RX = Translate(EBA_REV_RX);
            labelEBA_REV_RX = AddTo(SynopticRX, new Label { Name = "labelEBA_REV_RX" });
            TranslateTransformlabelEBA_REV_RX = Translate(labelEBA_REV_RX);
            EBA_M_RX = AddTo(SynopticRX, new Image { Name = "EBA_M_RX" });
            TranslateTransformEBA_M_RX = Translate(EBA_M_RX);
            labelEBA_M_RX = AddTo(SynopticRX, new Label { Name = "labelEBA_M_RX" });
            TranslateTransformlabelEBA_M_RX = Translate(labelEBA_M_RX);
            KWext_RX = AddTo(SynopticRX, new Image { Name = "KWext_RX" });
            TranslateTransformKWext_RX = Translate(KWext_RX);
            labelKWext_RX = AddTo(SynopticRX, new Label { Name = "labelKWext_RX" });
            TranslateTransformlabelKWext_RX = Translate(labelKWext_RX);

            // Menu principale
            MenuRot = AddTo(CanvasContainer, new Grid { Name = "MenuRot" });
            AddTo(MenuRot, new Rectangle()).MouseDown += Nav2M_MouseDown;
            Nav2M = AddTo(MenuRot, new Image { Name = "Nav2M" });
            Nav2M.MouseDown += Nav2M_MouseDown;
            AddTo(MenuRot, new Rectangle()).MouseDown += Nav1M_MouseDown;
            Nav1M = AddTo(MenuRot, new Image { Name = "Nav1M" });
            Nav1M.MouseDown += Nav1M_MouseDown;
            AddTo(MenuRot, new Rectangle()).MouseDown += Nav0_MouseDown;
            Nav0 = AddTo(MenuRot, new Image { Name = "Nav0" });
            Nav0.MouseDown += Nav0_MouseDown;
            labelMenu = AddTo(MenuRot, new Label { Name = "labelMenu" });
            AddTo(MenuRot, new Rectangle()).MouseDown += Nav1_MouseDown;
            Nav1 = AddTo(MenuRot, new Image { Name = "Nav1" });
            Nav1.MouseDown += Nav1_MouseDown;
            AddTo(MenuRot, new Rectangle()).MouseDown += Nav2_MouseDown;
            Nav2 = AddTo(MenuRot, new Image { Name = "Nav2" });
            Nav2.MouseDown += Nav2_MouseDown;

            // Controllo
            ControlScreen = AddTo(CanvasContainer, new Grid { Name = "ControlScreen" });
            AddTo(ControlScreen, new Rectangle()).MouseDown += ControlButtonStart_MouseDown;
            ControlButtonStart = AddTo(ControlScreen, new Image { Name = "ControlButtonStart" });
            ControlButtonStart.MouseDown += ControlButtonStart_MouseDown;
            ControlTextStart = AddTo(ControlScreen, new Label { Name = "ControlTextStart" });
            AddTo(ControlScreen, new Rectangle()).MouseDown += ControlButtonSpeed_MouseDown;
            ControlButtonSpeed = AddTo(ControlScreen, new Image { Name = "ControlButtonSpeed" });
            ControlButtonSpeed.MouseDown += ControlButtonSpeed_MouseDown;
            ControlTextSpeed = AddTo(ControlScreen, new Label { Name = "ControlTextSpeed" });
            ControlButtonComfortContainer = AddTo(ControlScreen, new Rectangle { Name = "ControlButtonComfortContainer" });
            ControlButtonComfortContainer.MouseDown += ControlButtonComfort_MouseDown;
            ControlButtonComfort = AddTo(ControlScreen, new Image { Name = "ControlButtonComfort" });
            ControlButtonComfort.MouseDown += ControlButtonComfort_MouseDown;
            ControlTextComfort = AddTo(ControlScreen, new Label { Name = "ControlTextComfort" });
            AddTo(ControlScreen, new Rectangle()).MouseDown += ControlButtonBoost_MouseDown;
            ControlButtonBoost = AddTo(ControlScreen, new Image { Name = "ControlButtonBoost" });
            ControlButtonBoost.MouseDown += ControlButtonBoost_MouseDown;
            ControlTextBoost = AddTo(ControlScreen, new Label { Name = "ControlTextBoost" });

            // Setpoint
            ControlSetpoints = AddTo(CanvasContainer, new Grid { Name = "ControlSetpoints" });
            HeatSP = AddTo(ControlSetpoints, new Grid { Name = "HeatSP" });
            ControlTextHeatSetpoint = AddTo(HeatSP, new Label { Name = "ControlTextHeatSetpoint" });
            ControlHeatSPL = AddTo(HeatSP, new Image { Name = "ControlHeatSPL" });
            ControlHeatSPL.MouseDown += ControlHeatSPL_MouseDown;
            ControlHeatSPR = AddTo(HeatSP, new Image { Name = "ControlHeatSPR" });
            ControlHeatSPR.MouseDown += ControlHeatSPR_MouseDown;
            ControlTextHeatSetpointT = AddTo(HeatSP, new Label { Name = "ControlTextHeatSetpointT" });
            CoolSP = AddTo(ControlSetpoints, new Grid { Name = "CoolSP" });
            ControlTextCoolSetpoint = AddTo(CoolSP, new Label { Name = "ControlTextCoolSetpoint" });
            ControlCoolSPL = AddTo(CoolSP, new Image { Name = "ControlCoolSPL" });
            ControlCoolSPL.MouseDown += ControlCoolSPL_MouseDown;
            ControlCoolSPR = AddTo(CoolSP, new Image { Name = "ControlCoolSPR" });
            ControlCoolSPR.MouseDown += ControlCoolSPR_MouseDown;
            ControlTextCoolSetpointT = AddTo(CoolSP, new Label { Name = "ControlTextCoolSetpointT" });
            FreecoolSP = AddTo(ControlSetpoints, new Grid { Name = "FreecoolSP" });
            ControlTextFreecoolSetpoint = AddTo(FreecoolSP, new Label { Name = "ControlTextFreecoolSetpoint" });
            ControlFreecoolSPL = AddTo(FreecoolSP, new Image { Name = "ControlFreecoolSPL" });
            ControlFreecoolSPL.MouseDown += ControlFreecoolSPL_MouseDown;
            ControlFreecoolSPR = AddTo(FreecoolSP, new Image { Name = "ControlFreecoolSPR" });
            ControlFreecoolSPR.MouseDown += ControlFreecoolSPR_MouseDown;
            ControlTextFreecoolSetpointT = AddTo(FreecoolSP, new Label { Name = "ControlTextFreecoolSetpointT" });

            // Menu a tre voci
            Menu3 = AddTo(CanvasContainer, new Grid { Name = "Menu3" });
            AddTo(Menu3, new Rectangle()).MouseDown += NavLeft_MouseDown;
            NavLeft = AddTo(Menu3, new Image { Name = "NavLeft" });
            NavLeft.MouseDown += NavLeft_MouseDown;
            labelMenu3Left = AddTo(Menu3, new Label { Name = "labelMenu3Left" });
            AddTo(Menu3, new Rectangle()).MouseDown += NavCenter_MouseDown;
            NavCenter = AddTo(Menu3, new Image { Name = "NavCenter" });
            NavCenter.MouseDown += NavCenter_MouseDown;
            labelMenu3Center = AddTo(Menu3, new Label { Name = "labelMenu3Center" });
            AddTo(Menu3, new Rectangle()).MouseDown += NavRight_MouseDown;
            NavRight = AddTo(Menu3, new Image { Name = "NavRight" });
            NavRight.MouseDown += NavRight_MouseDown;
            labelMenu3Right = AddTo(Menu3, new Label { Name = "labelMenu3Right" });

            // Programmazione oraria
            TimeSchedule = AddTo(CanvasContainer, new Grid { Name = "TimeSchedule" });
            TimeSlots = AddTo(TimeSchedule, new Grid { Name = "TimeSlots" });
            rectangleTS1 = AddTo(TimeSlots, new Rectangle { Name = "rectangleTS1" });
            rectangleTS1.MouseDown += rectangleTS1_MouseDown;
            TS1 = AddTo(TimeSlots, new TextBox { Name = "TS1" });
            TS1.MouseDown += TS1_MouseDown;
            rectangleTS2 = AddTo(TimeSlots, new Rectangle { Name = "rectangleTS2" });
            rectangleTS2.MouseDown += rectangleTS2_MouseDown;
            TS2 = AddTo(TimeSlots, new TextBox { Name = "TS2" });
            TS2.MouseDown += TS2_MouseDown;
            rectangleTS3 = AddTo(TimeSlots, new Rectangle { Name = "rectangleTS3" });
            rectangleTS3.MouseDown += rectangleTS3_MouseDown;
            TS3 = AddTo(TimeSlots, new TextBox { Name = "TS3" });
            TS3.MouseDown += TS3_MouseDown;
            rectangleTS4 = AddTo(TimeSlots, new Rectangle { Name = "rectangleTS4" });
            rectangleTS4.MouseDown += rectangleTS4_MouseDown;
            TS4 = AddTo(TimeSlots, new TextBox { Name = "TS4" });
            TS4.MouseDown += TS4_MouseDown;
            rectangleTS5 = AddTo(TimeSlots, new Rectangle { Name = "rectangleTS5" });
            rectangleTS5.MouseDown += rectangleTS5_MouseDown;
            TS5 = AddTo(TimeSlots, new TextBox { Name = "TS5" });
            TS5.MouseDown += TS5_MouseDown;
            rectangleTS6 = AddTo(TimeSlots, new Rectangle { Name = "rectangleTS6" });
            rectangleTS6.MouseDown += rectangleTS6_MouseDown;
            TS6 = AddTo(TimeSlots, new TextBox { Name = "TS6" });
            TS6.MouseDown += TS6_MouseDown;
            TS_SET_Container = AddTo(TimeSchedule, new Grid { Name = "TS_SET_Container" });
            TS_DAY = AddTo(TS_SET_Container, new Grid { Name = "TS_DAY" });
            TS_DAY_LEFT = AddTo(TS_DAY, new Image { Name = "TS_DAY_LEFT" });
            TS_DAY_LEFT.MouseDown += TS_DAY_LEFT_MouseDown;
            TS_DAY_NAME = AddTo(TS_DAY, new Label { Name = "TS_DAY_NAME" });
            TS_DAY_RIGHT = AddTo(TS_DAY, new Image { Name = "TS_DAY_RIGHT" });
            TS_DAY_RIGHT.MouseDown += TS_DAY_RIGHT_MouseDown;
            TS_SET = AddTo(TS_SET_Container, new Grid { Name = "TS_SET" });
            labelTS_Start = AddTo(TS_SET, new Label { Name = "labelTS_Start" });
            rectangleTS_Hour = AddTo(TS_SET, new Rectangle { Name = "rectangleTS_Hour" });
            rectangleTS_Hour.MouseDown += rectangleTS_Hour_MouseDown_1;
            labelTS_Hour = AddTo(TS_SET, new Label { Name = "labelTS_Hour" });
            labelTS_Hour.MouseDown += labelTS_Hour_MouseDown;
            rectangleTS_Minute = AddTo(TS_SET, new Rectangle { Name = "rectangleTS_Minute" });
            rectangleTS_Minute.MouseDown += rectangleTS_Minute_MouseDown_1;
            labelTS_Minute = AddTo(TS_SET, new Label { Name = "labelTS_Minute" });
            labelTS_Minute.MouseDown += labelTS_Minute_MouseDown;
            labelTS_Mode = AddTo(TS_SET, new Label { Name = "labelTS_Mode" });
            rectangleTS_Mode = AddTo(TS_SET, new Rectangle { Name = "rectangleTS_Mode" });
            rectangleTS_Mode.MouseDown += labelTS_Mode_Set_MouseDown;
            labelTS_Mode_Set = AddTo(TS_SET, new Label { Name = "labelTS_Mode_Set" });
            labelTS_Mode_Set.MouseDown += labelTS_Mode_Set_MouseDown;
            rectangleTS_ButtonSpeed = AddTo(TS_SET, new Rectangle { Name = "rectangleTS_ButtonSpeed" });
            rectangleTS_ButtonSpeed.MouseDown += imageTS_ButtonSpeed_MouseDown;
            imageTS_ButtonSpeed = AddTo(TS_SET, new Image { Name = "imageTS_ButtonSpeed" });
            imageTS_ButtonSpeed.MouseDown += imageTS_ButtonSpeed_MouseDown;
            labelTS_ButtonSpeed = AddTo(TS_SET, new Label { Name = "labelTS_ButtonSpeed" });
            gridTS_TEMPERATURE = AddTo(TS_SET_Container, new Grid { Name = "gridTS_TEMPERATURE" });
            labelTS_SP_COOL = AddTo(gridTS_TEMPERATURE, new Label { Name = "labelTS_SP_COOL" });
            rectangleTS_T_COOL = AddTo(gridTS_TEMPERATURE, new Rectangle { Name = "rectangleTS_T_COOL" });
            rectangleTS_T_COOL.MouseDown += rectangleTS_T_COOL_MouseDown_1;
            labelTS_SP_COOL_T = AddTo(gridTS_TEMPERATURE, new Label { Name = "labelTS_SP_COOL_T" });
            labelTS_SP_COOL_T.MouseDown += labelTS_SP_COOL_T_MouseDown;
            labelTS_SP_COOL_DEGREE = AddTo(gridTS_TEMPERATURE, new Label { Name = "labelTS_SP_COOL_DEGREE" });
            labelTS_SP_HEAT = AddTo(gridTS_TEMPERATURE, new Label { Name = "labelTS_SP_HEAT" });
            rectangleTS_T_HEAT = AddTo(gridTS_TEMPERATURE, new Rectangle { Name = "rectangleTS_T_HEAT" });
            rectangleTS_T_HEAT.MouseDown += rectangleTS_T_HEAT_MouseDown_1;
            labelTS_SP_HEAT_T = AddTo(gridTS_TEMPERATURE, new Label { Name = "labelTS_SP_HEAT_T" });
            labelTS_SP_HEAT_T.MouseDown += labelTS_SP_HEAT_T_MouseDown;
            labelTS_SP_HEAT_DEGREE = AddTo(gridTS_TEMPERATURE, new Label { Name = "labelTS_SP_HEAT_DEGREE" });
            gridTS_UP_DOWN = AddTo(TimeSchedule, new Grid { Name = "gridTS_UP_DOWN" });
            rectangleTS_UP = AddTo(gridTS_UP_DOWN, new Button { Name = "rectangleTS_UP" });
            rectangleTS_UP.Click += rectangleTS_UP_Click;
            imageTS_UP = AddTo(gridTS_UP_DOWN, new Image { Name = "imageTS_UP" });
            imageTS_UP.MouseDown += rectangleTS_UP_Click;
            rectangleTS_DOWN = AddTo(gridTS_UP_DOWN, new Button { Name = "rectangleTS_DOWN" });
            rectangleTS_DOWN.Click += rectangleTS_DOWN_Click;
            imageTS_DOWN = AddTo(gridTS_UP_DOWN, new Image { Name = "imageTS_DOWN" });
            imageTS_DOWN.MouseDown += rectangleTS_DOWN_Click;

            // Stagioni
            Seasons = AddTo(CanvasContainer, new Grid { Name = "Seasons" });
            labelBypassOFF = AddTo(Seasons, new Label { Name = "labelBypassOFF" });
            ButtonSeasonBypass = AddTo(Seasons, new Ellipse { Name = "ButtonSeasonBypass" });
            ButtonSeasonBypass.MouseDown += ButtonSeasonBypass_MouseDown;
            labelBypassOFF_From = AddTo(Seasons, new Label { Name = "labelBypassOFF_From" });
            labelBypassOFF_From_Day = AddTo(Seasons, new Label { Name = "labelBypassOFF_From_Day" });
            labelBypassOFF_From_Month = AddTo(Seasons, new Label { Name = "labelBypassOFF_From_Month" });
            rectangleSeasonBypass_From_Day = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonBypass_From_Day" });
            rectangleSeasonBypass_From_Day.MouseDown += rectangleSeasonBypass_From_Day_MouseDown;
            labelBypassOFF_From_Day_Set = AddTo(Seasons, new Label { Name = "labelBypassOFF_From_Day_Set" });
            labelBypassOFF_From_Day_Set.MouseDown += rectangleSeasonBypass_From_Day_MouseDown;
            rectangleSeasonBypass_From_Month = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonBypass_From_Month" });
            rectangleSeasonBypass_From_Month.MouseDown += rectangleSeasonBypass_From_Month_MouseDown;
            labelBypassOFF_From_Month_Set = AddTo(Seasons, new Label { Name = "labelBypassOFF_From_Month_Set" });
            labelBypassOFF_From_Month_Set.MouseDown += rectangleSeasonBypass_From_Month_MouseDown;
            labelBypassOFF_To = AddTo(Seasons, new Label { Name = "labelBypassOFF_To" });
            labelBypassOFF_To_Day = AddTo(Seasons, new Label { Name = "labelBypassOFF_To_Day" });
            labelBypassOFF_To_Month = AddTo(Seasons, new Label { Name = "labelBypassOFF_To_Month" });
            rectangleSeasonBypass_To_Day = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonBypass_To_Day" });
            rectangleSeasonBypass_To_Day.MouseDown += rectangleSeasonBypass_To_Day_MouseDown;
            labelBypassOFF_To_Day_Set = AddTo(Seasons, new Label { Name = "labelBypassOFF_To_Day_Set" });
            labelBypassOFF_To_Day_Set.MouseDown += rectangleSeasonBypass_To_Day_MouseDown;
            rectangleSeasonBypass_To_Month = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonBypass_To_Month" });
            rectangleSeasonBypass_To_Month.MouseDown += rectangleSeasonBypass_To_Month_MouseDown;
            labelBypassOFF_To_Month_Set = AddTo(Seasons, new Label { Name = "labelBypassOFF_To_Month_Set" });
            labelBypassOFF_To_Month_Set.MouseDown += rectangleSeasonBypass_To_Month_MouseDown;
            labelHeatOFF = AddTo(Seasons, new Label { Name = "labelHeatOFF" });
            ButtonSeasonHeat = AddTo(Seasons, new Ellipse { Name = "ButtonSeasonHeat" });
            ButtonSeasonHeat.MouseDown += ButtonSeasonHeat_MouseDown;
            labelHeatOFF_From = AddTo(Seasons, new Label { Name = "labelHeatOFF_From" });
            labelHeatOFF_From_Day = AddTo(Seasons, new Label { Name = "labelHeatOFF_From_Day" });
            labelHeatOFF_From_Month = AddTo(Seasons, new Label { Name = "labelHeatOFF_From_Month" });
            rectangleSeasonHeat_From_Day = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonHeat_From_Day" });
            rectangleSeasonHeat_From_Day.MouseDown += rectangleSeasonHeat_From_Day_MouseDown;
            labelHeatOFF_From_Day_Set = AddTo(Seasons, new Label { Name = "labelHeatOFF_From_Day_Set" });
            labelHeatOFF_From_Day_Set.MouseDown += rectangleSeasonHeat_From_Day_MouseDown;
            rectangleSeasonHeat_From_Month = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonHeat_From_Month" });
            rectangleSeasonHeat_From_Month.MouseDown += rectangleSeasonHeat_From_Month_MouseDown;
            labelHeatOFF_From_Month_Set = AddTo(Seasons, new Label { Name = "labelHeatOFF_From_Month_Set" });
            labelHeatOFF_From_Month_Set.MouseDown += rectangleSeasonHeat_From_Month_MouseDown;
            labelHeatOFF_To = AddTo(Seasons, new Label { Name = "labelHeatOFF_To" });
            labelHeatOFF_To_Day = AddTo(Seasons, new Label { Name = "labelHeatOFF_To_Day" });
            labelHeatOFF_To_Month = AddTo(Seasons, new Label { Name = "labelHeatOFF_To_Month" });
            rectangleSeasonHeat_To_Day = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonHeat_To_Day" });
            rectangleSeasonHeat_To_Day.MouseDown += rectangleSeasonHeat_To_Day_MouseDown;
            labelHeatOFF_To_Day_Set = AddTo(Seasons, new Label { Name = "labelHeatOFF_To_Day_Set" });
            labelHeatOFF_To_Day_Set.MouseDown += rectangleSeasonHeat_To_Day_MouseDown;
            rectangleSeasonHeat_To_Month = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonHeat_To_Month" });
            rectangleSeasonHeat_To_Month.MouseDown += rectangleSeasonHeat_To_Month_MouseDown;
            labelHeatOFF_To_Month_Set = AddTo(Seasons, new Label { Name = "labelHeatOFF_To_Month_Set" });
            labelHeatOFF_To_Month_Set.MouseDown += rectangleSeasonHeat_To_Month_MouseDown;
            labelCoolOFF = AddTo(Seasons, new Label { Name = "labelCoolOFF" });
            ButtonSeasonCool = AddTo(Seasons, new Ellipse { Name = "ButtonSeasonCool" });
            ButtonSeasonCool.MouseDown += ButtonSeasonCool_MouseDown;
            labelCoolOFF_From = AddTo(Seasons, new Label { Name = "labelCoolOFF_From" });
            labelCoolOFF_From_Day = AddTo(Seasons, new Label { Name = "labelCoolOFF_From_Day" });
            labelCoolOFF_From_Month = AddTo(Seasons, new Label { Name = "labelCoolOFF_From_Month" });
            rectangleSeasonCool_From_Day = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonCool_From_Day" });
            rectangleSeasonCool_From_Day.MouseDown += rectangleSeasonCool_From_Day_MouseDown;
            labelCoolOFF_From_Day_Set = AddTo(Seasons, new Label { Name = "labelCoolOFF_From_Day_Set" });
            labelCoolOFF_From_Day_Set.MouseDown += rectangleSeasonCool_From_Day_MouseDown;
            rectangleSeasonCool_From_Month = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonCool_From_Month" });
            rectangleSeasonCool_From_Month.MouseDown += rectangleSeasonCool_From_Month_MouseDown;
            labelCoolOFF_From_Month_Set = AddTo(Seasons, new Label { Name = "labelCoolOFF_From_Month_Set" });
            labelCoolOFF_From_Month_Set.MouseDown += rectangleSeasonCool_From_Month_MouseDown;
            labelCoolOFF_To = AddTo(Seasons, new Label { Name = "labelCoolOFF_To" });
            labelCoolOFF_To_Day = AddTo(Seasons, new Label { Name = "labelCoolOFF_To_Day" });
            labelCoolOFF_To_Month = AddTo(Seasons, new Label { Name = "labelCoolOFF_To_Month" });
            rectangleSeasonCool_To_Day = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonCool_To_Day" });
            rectangleSeasonCool_To_Day.MouseDown += rectangleSeasonCool_To_Day_MouseDown;
            labelCoolOFF_To_Day_Set = AddTo(Seasons, new Label { Name = "labelCoolOFF_To_Day_Set" });
            labelCoolOFF_To_Day_Set.MouseDown += rectangleSeasonCool_To_Day_MouseDown;
            rectangleSeasonCool_To_Month = AddTo(Seasons, new Rectangle { Name = "rectangleSeasonCool_To_Month" });
            rectangleSeasonCool_To_Month.MouseDown += rectangleSeasonCool_To_Month_MouseDown;
            labelCoolOFF_To_Month_Set = AddTo(Seasons, new Label { Name = "labelCoolOFF_To_Month_Set" });
            labelCoolOFF_To_Month_Set.MouseDown += rectangleSeasonCool_To_Month_MouseDown;
            gridSeason_UP_DOWN = AddTo(Seasons, new Grid { Name = "gridSeason_UP_DOWN" });
            rectangleSeason_UP = AddTo(gridSeason_UP_DOWN, new Button { Name = "rectangleSeason_UP" });
            rectangleSeason_UP.Click += rectangleSeason_UP_Click;
            imageSeason_UP = AddTo(gridSeason_UP_DOWN, new Image { Name = "imageSeason_UP" });
            imageSeason_UP.MouseDown += rectangleSeason_UP_Click;
            rectangleSeason_DOWN = AddTo(gridSeason_UP_DOWN, new Button { Name = "rectangleSeason_DOWN" });
            rectangleSeason_DOWN.Click += rectangleSeason_DOWN_Click;
            imageSeason_DOWN = AddTo(gridSeason_UP_DOWN, new Image { Name = "imageSeason_DOWN" });
            imageSeason_DOWN.MouseDown += rectangleSeason_DOWN_Click;

            // Data e ora
            DateTime = AddTo(CanvasContainer, new Grid { Name = "DateTime" });
            rectangleSetHour = AddTo(DateTime, new Rectangle { Name = "rectangleSetHour" });
            rectangleSetHour.MouseDown += RectangleSetHour_MouseDown;
            labelSetHour = AddTo(DateTime, new Label { Name = "labelSetHour" });
            labelSetHour.MouseDown += RectangleSetHour_MouseDown;
            rectangleSetMinute = AddTo(DateTime, new Rectangle { Name = "rectangleSetMinute" });
            rectangleSetMinute.MouseDown += RectangleSetMinute_MouseDown;
            labelSetMinute = AddTo(DateTime, new Label { Name = "labelSetMinute" });
            labelSetMinute.MouseDown += RectangleSetMinute_MouseDown;
            rectangleSetDay = AddTo(DateTime, new Rectangle { Name = "rectangleSetDay" });
            rectangleSetDay.MouseDown += RectangleSetDay_MouseDown;
            labelSetDay = AddTo(DateTime, new Label { Name = "labelSetDay" });
            labelSetDay.MouseDown += RectangleSetDay_MouseDown;
            rectangleSetMonth = AddTo(DateTime, new Rectangle { Name = "rectangleSetMonth" });
            rectangleSetMonth.MouseDown += RectangleSetMonth_MouseDown;
            labelSetMonth = AddTo(DateTime, new Label { Name = "labelSetMonth" });
            labelSetMonth.MouseDown += RectangleSetMonth_MouseDown;
            rectangleSetYear = AddTo(DateTime, new Rectangle { Name = "rectangleSetYear" });
            rectangleSetYear.MouseDown += RectangleSetYear_MouseDown;
            labelSetYear = AddTo(DateTime, new Label { Name = "labelSetYear" });
            labelSetYear.MouseDown += RectangleSetYear_MouseDown;
            timeDatePus = AddTo(DateTime, new Rectangle { Name = "timeDatePus" });
            timeDatePus.MouseDown += timeDatePus_MouseDown;
            AddTo(DateTime, new Label { Content = "+" }).MouseDown += timeDatePus_MouseDown;
            timeDateMinus = AddTo(DateTime, new Rectangle { Name = "timeDateMinus" });
            timeDateMinus.MouseDown += timeDateMinus_MouseDown;
            AddTo(DateTime, new Label { Content = "-" }).MouseDown += timeDateMinus_MouseDown;

            // Impostazioni
            Setup = AddTo(CanvasContainer, new Grid { Name = "Setup" });
            labelSetup1_Desc = AddTo(Setup, new Label { Name = "labelSetup1_Desc" });
            ButtonSetup1 = AddTo(Setup, new Rectangle { Name = "ButtonSetup1" });
            ButtonSetup1.MouseDown += ButtonSetup1_MouseDown;
            labelSetup1_Val = AddTo(Setup, new Label { Name = "labelSetup1_Val" });
            labelSetup1_Val.MouseDown += ButtonSetup1_MouseDown;
            labelSetup2_Desc = AddTo(Setup, new Label { Name = "labelSetup2_Desc" });
            ButtonSetup2 = AddTo(Setup, new Rectangle { Name = "ButtonSetup2" });
            ButtonSetup2.MouseDown += ButtonSetup2_MouseDown;
            labelSetup2_Val = AddTo(Setup, new Label { Name = "labelSetup2_Val" });
            labelSetup2_Val.MouseDown += ButtonSetup2_MouseDown;
            labelSetup3_Desc = AddTo(Setup, new Label { Name = "labelSetup3_Desc" });
            ButtonSetup3 = AddTo(Setup, new Rectangle { Name = "ButtonSetup3" });
            ButtonSetup3.MouseDown += ButtonSetup3_MouseDown;
            labelSetup3_Val = AddTo(Setup, new Label { Name = "labelSetup3_Val" });
            labelSetup3_Val.MouseDown += ButtonSetup3_MouseDown;
            labelSetup4_Desc = AddTo(Setup, new Label { Name = "labelSetup4_Desc" });
            ButtonSetup4 = AddTo(Setup, new Rectangle { Name = "ButtonSetup4" });
            ButtonSetup4.MouseDown += ButtonSetup4_MouseDown;
            labelSetup4_Val = AddTo(Setup, new Label { Name = "labelSetup4_Val" });
            labelSetup4_Val.MouseDown += ButtonSetup4_MouseDown;
            labelSetup5_Desc = AddTo(Setup, new Label { Name = "labelSetup5_Desc" });
            ButtonSetup5 = AddTo(Setup, new Rectangle { Name = "ButtonSetup5" });
            ButtonSetup5.MouseDown += ButtonSetup5_MouseDown;
            labelSetup5_Val = AddTo(Setup, new Label { Name = "labelSetup5_Val" });
            labelSetup5_Val.MouseDown += ButtonSetup5_MouseDown;
            gridSet_UP_DOWN = AddTo(Setup, new Grid { Name = "gridSet_UP_DOWN" });
            ButtonSet_UP = AddTo(gridSet_UP_DOWN, new Button { Name = "ButtonSet_UP" });
            ButtonSet_UP.Click += ButtonSet_UP_Click;
            imageSet_UP = AddTo(gridSet_UP_DOWN, new Image { Name = "imageSet_UP" });
            imageSet_UP.MouseDown += ButtonSet_UP_Click;
            ButtonSet_DOWN = AddTo(gridSet_UP_DOWN, new Button { Name = "ButtonSet_DOWN" });
            ButtonSet_DOWN.Click += ButtonSet_DOWN_Click;
            imageSet_DOWN = AddTo(gridSet_UP_DOWN, new Image { Name = "imageSet_DOWN" });
            imageSet_DOWN.MouseDown += ButtonSet_DOWN_Click;

            // Modifica valore
            SetupEdit = AddTo(CanvasContainer, new Grid { Name = "SetupEdit" });
            labelMin = AddTo(SetupEdit, new Label { Name = "labelMin" });
            labelMinValue = AddTo(SetupEdit, new Label { Name = "labelMinValue" });
            labelMax = AddTo(SetupEdit, new Label { Name = "labelMax" });
            labelMaxValue = AddTo(SetupEdit, new Label { Name = "labelMaxValue" });
            labelCurrent = AddTo(SetupEdit, new Label { Name = "labelCurrent" });
            labelCurValue = AddTo(SetupEdit, new Label { Name = "labelCurValue" });
            textBoxSetupEdit = AddTo(SetupEdit, new TextBox { Name = "textBoxSetupEdit" });
            textBoxSetupEdit.TextChanged += textBoxSetupEdit_TextChanged;
            labelUnitSetupEdit = AddTo(SetupEdit, new Label { Name = "labelUnitSetupEdit" });

            // Selezione valore
            SetupSelect = AddTo(CanvasContainer, new Grid { Name = "SetupSelect" });
            buttonSelSet1 = AddTo(SetupSelect, new Button { Name = "buttonSelSet1" });
            buttonSelSet1.Click += buttonSelSet1_Click;
            buttonSelSet2 = AddTo(SetupSelect, new Button { Name = "buttonSelSet2" });
            buttonSelSet2.Click += buttonSelSet2_Click;
            buttonSelSet3 = AddTo(SetupSelect, new Button { Name = "buttonSelSet3" });
            buttonSelSet3.Click += buttonSelSet3_Click;
            buttonSelSet4 = AddTo(SetupSelect, new Button { Name = "buttonSelSet4" });
            buttonSelSet4.Click += buttonSelSet4_Click;
            gridSelectSet_UP_DOWN = AddTo(SetupSelect, new Grid { Name = "gridSelectSet_UP_DOWN" });
            ButtonSelectSet_UP = AddTo(gridSelectSet_UP_DOWN, new Rectangle { Name = "ButtonSelectSet_UP" });
            ButtonSelectSet_UP.MouseDown += ButtonSelectSet_UP_MouseDown;
            imageSelectSet_UP = AddTo(gridSelectSet_UP_DOWN, new Image { Name = "imageSelectSet_UP" });
            imageSelectSet_UP.MouseDown += ButtonSelectSet_UP_MouseDown;
            ButtonSelectSet_DOWN = AddTo(gridSelectSet_UP_DOWN, new Rectangle { Name = "ButtonSelectSet_DOWN" });
            ButtonSelectSet_DOWN.MouseDown += ButtonSelectSet_DOWN_MouseDown;
            imageSelectSet_DOWN = AddTo(gridSelectSet_UP_DOWN, new Image { Name = "imageSelectSet_DOWN" });
            imageSelectSet_DOWN.MouseDown += ButtonSelectSet_DOWN_MouseDown;

            // Informazioni
            InfoScreen = AddTo(CanvasContainer, new Grid { Name = "InfoScreen" });
            labelInfo1_Desc = AddTo(InfoScreen, new Label { Name = "labelInfo1_Desc" });
            labelInfo1_Val = AddTo(InfoScreen, new Label { Name = "labelInfo1_Val" });
            labelInfo2_Desc = AddTo(InfoScreen, new Label { Name = "labelInfo2_Desc" });
            labelInfo2_Val = AddTo(InfoScreen, new Label { Name = "labelInfo2_Val" });
            labelInfo3_Desc = AddTo(InfoScreen, new Label { Name = "labelInfo3_Desc" });
            labelInfo3_Val = AddTo(InfoScreen, new Label { Name = "labelInfo3_Val" });
            labelInfo4_Desc = AddTo(InfoScreen, new Label { Name = "labelInfo4_Desc" });
            labelInfo4_Val = AddTo(InfoScreen, new Label { Name = "labelInfo4_Val" });
            labelInfo5_Desc = AddTo(InfoScreen, new Label { Name = "labelInfo5_Desc" });
            labelInfo5_Val = AddTo(InfoScreen, new Label { Name = "labelInfo5_Val" });
            labelInfo6_Desc = AddTo(InfoScreen, new Label { Name = "labelInfo6_Desc" });
            labelInfo6_Val = AddTo(InfoScreen, new Label { Name = "labelInfo6_Val" });

            // Manutenzione
            screenMaintenance = AddTo(CanvasContainer, new Grid { Name = "screenMaintenance" });
            gridMaintenance = AddTo(screenMaintenance, new Grid { Name = "gridMaintenance" });
            labelPeriodicMaint = AddTo(gridMaintenance, new Label { Name = "labelPeriodicMaint" });
            buttonMaintenance3 = AddTo(gridMaintenance, new Button { Name = "buttonMaintenance3" });
            buttonMaintenance3.Click += buttonMaintenance3_Click;
            buttonMaintenance3Reset = AddTo(gridMaintenance, new Button { Name = "buttonMaintenance3Reset" });
            buttonMaintenance3Reset.Click += buttonMaintenance3Reset_Click;
            buttonMaintenance12 = AddTo(gridMaintenance, new Button { Name = "buttonMaintenance12" });
            buttonMaintenance12.Click += buttonMaintenance12_Click;
            buttonMaintenance12Reset = AddTo(gridMaintenance, new Button { Name = "buttonMaintenance12Reset" });
            buttonMaintenance12Reset.Click += buttonMaintenance12Reset_Click;
            labelDayToMaintenance3 = AddTo(gridMaintenance, new Label { Name = "labelDayToMaintenance3" });
            labelDayToMaintenance3Value = AddTo(gridMaintenance, new Label { Name = "labelDayToMaintenance3Value" });
            labelDayToMaintenance12 = AddTo(gridMaintenance, new Label { Name = "labelDayToMaintenance12" });
            labelDayToMaintenance12Value = AddTo(gridMaintenance, new Label { Name = "labelDayToMaintenance12Value" });
            labelPaAlarm = AddTo(gridMaintenance, new Label { Name = "labelPaAlarm" });
            buttonMaintenancePa = AddTo(gridMaintenance, new Button { Name = "buttonMaintenancePa" });
            buttonMaintenancePa.Click += buttonMaintenancePa_Click;
            buttonMaintenancePaInit = AddTo(gridMaintenance, new Button { Name = "buttonMaintenancePaInit" });
            buttonMaintenancePaInit.Click += buttonMaintenancePaInit_Click;
            labelMaintenanceClogSup = AddTo(gridMaintenance, new Label { Name = "labelMaintenanceClogSup" });
            rectangleMaintenanceClogSup = AddTo(gridMaintenance, new Rectangle { Name = "rectangleMaintenanceClogSup" });
            labelMaintenanceClogExh = AddTo(gridMaintenance, new Label { Name = "labelMaintenanceClogExh" });
            rectangleMaintenanceClogExh = AddTo(gridMaintenance, new Rectangle { Name = "rectangleMaintenanceClogExh" });

            // Allarmi
            screenAlarms = AddTo(CanvasContainer, new Grid { Name = "screenAlarms" });
            labelAlarms1_Desc = AddTo(screenAlarms, new Label { Name = "labelAlarms1_Desc" });
            ButtonAlarms1 = AddTo(screenAlarms, new Rectangle { Name = "ButtonAlarms1" });
            ButtonAlarms1.MouseDown += ButtonAlarms1_MouseDown;
            labelAlarms1_Val = AddTo(screenAlarms, new Label { Name = "labelAlarms1_Val" });
            labelAlarms1_Val.MouseDown += ButtonAlarms1_MouseDown;
            gridAlarms_UP_DOWN = AddTo(screenAlarms, new Grid { Name = "gridAlarms_UP_DOWN" });
            ButtonAlarms_UP = AddTo(gridAlarms_UP_DOWN, new Rectangle { Name = "ButtonAlarms_UP" });
            ButtonAlarms_DOWN = AddTo(gridAlarms_UP_DOWN, new Rectangle { Name = "ButtonAlarms_DOWN" });

            // Barra di stato e navigazione
            StatusContainer = AddTo(mainGrid, new Grid { Name = "StatusContainer" });
            HomeBar = AddTo(StatusContainer, new Grid { Name = "HomeBar" });
            Menu = AddTo(HomeBar, new Image { Name = "Menu" });
            Menu.MouseDown += Menu_MouseDown;
            labelActiveAlarm = AddTo(HomeBar, new Label { Name = "labelActiveAlarm" });
            labelActiveAlarm.MouseDown += labelActiveAlarm_MouseDown;
            NavBar = AddTo(StatusContainer, new Grid { Name = "NavBar" });
            Back = AddTo(NavBar, new Image { Name = "Back" });
            Back.MouseDown += Back_MouseDown;
            Home = AddTo(NavBar, new Image { Name = "Home" });
            Home.MouseDown += Home_MouseDown;
            info = AddTo(NavBar, new Image { Name = "info" });
            info.MouseDown += info_MouseDown;
            SettingsScreen = AddTo(NavBar, new Image { Name = "SettingsScreen" });
            SettingsScreen.MouseDown += Settings_MouseDown;

            SNavigationContainer = AddTo(mainGrid, new Grid { Name = "SNavigationContainer" });

            // Window
            Title = "TAC PC UI";
            Width = 800;
            Height = 600;

            // Each screen has a number of its own, which HideOtherScreens and ShowScreen switch on;
            // the settings menu is "100" + MenuRot.Tag.
            InitScreen.Tag = "0";
            SynopticPX.Tag = "1";
            MenuRot.Tag = "2";
            ControlScreen.Tag = "3";
            Menu3.Tag = "4";
            TimeSchedule.Tag = "5";
            Seasons.Tag = "6";
            DateTime.Tag = "7";
            Setup.Tag = "8";
            SetupEdit.Tag = "9";
            SetupSelect.Tag = "10";
            InfoScreen.Tag = "11";
            screenMaintenance.Tag = "12";
            screenAlarms.Tag = "13";

            // Tags read before the code sets them: stopped, speed I, no boost, first slot, first day.
            ControlButtonStart.Tag = "0";
            ControlButtonSpeed.Tag = "1";
            ControlButtonBoost.Tag = "0";
            TimeSlots.Tag = "0";
            TS_DAY_NAME.Tag = "0";

            // The constructor takes the focus brush from rectangleTS_Hour and the idle ones from
            // the other fills, which LayOut makes light grey.
            rectangleTS_Hour.Fill = Brushes.Orange;
            buttonSelSet1.BorderBrush = Brushes.Gray;

            // A press on a slot's name goes to the slot's rectangle beneath it.
            foreach (TextBox slot in new[] { TS1, TS2, TS3, TS4, TS5, TS6 })
                slot.IsHitTestVisible = false;
            // The clogging bars show a colour and take no press.
            rectangleMaintenanceClogSup.IsHitTestVisible = rectangleMaintenanceClogExh.IsHitTestVisible = false;

            // The text a markup would have given the labels that the code reads before it writes them.
            foreach (Label label in new[] { labelSetHour, labelSetMinute, labelSetDay, labelSetMonth, labelSetYear,
                ControlTextHeatSetpointT, ControlTextCoolSetpointT, ControlTextFreecoolSetpointT, labelTS_SP_HEAT_T, labelTS_SP_COOL_T,
                labelBypassOFF_From_Day_Set, labelBypassOFF_From_Month_Set, labelBypassOFF_To_Day_Set, labelBypassOFF_To_Month_Set,
                labelHeatOFF_From_Day_Set, labelHeatOFF_From_Month_Set, labelHeatOFF_To_Day_Set, labelHeatOFF_To_Month_Set,
                labelCoolOFF_From_Day_Set, labelCoolOFF_From_Month_Set, labelCoolOFF_To_Day_Set, labelCoolOFF_To_Month_Set })
                label.Content = "0";
            labelTS_Hour.Content = labelTS_Minute.Content = "--";

            // Banner on top, the screens in the middle, the status bar below.
            foreach (double dHeight in new[] { 1.0, 8.0, 1.0 })
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(dHeight, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(CanvasContainer, 1);
            Grid.SetRow(StatusContainer, 2);
            Grid.SetRow(SNavigationContainer, 3);
            LayOut(BannerContainer);
            LayOut(StatusContainer);
            // The screens share the whole area, but for the control screen, which takes its upper
            // half, and its setpoints, shown with it in the lower half.
            CanvasContainer.RowDefinitions.Add(new RowDefinition());
            CanvasContainer.RowDefinitions.Add(new RowDefinition());
            foreach (UIElement screen in CanvasContainer.Children)
            {
                Grid.SetRowSpan(screen, 2);
                if (screen is Grid)
                    LayOut((Grid)screen);
            }
            Grid.SetRowSpan(ControlScreen, 1);
            Grid.SetRowSpan(ControlSetpoints, 1);
            Grid.SetRow(ControlSetpoints, 1);
            ControlSetpoints.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("Visibility") { Source = ControlScreen });

            // The overview's drawing at the top left, and each part and value at a place of its own,
            // four to a row.
            foreach (Canvas synoptic in new[] { SynopticPX, SynopticRX })
            {
                for (int i = 0; i < synoptic.Children.Count; i++)
                {
                    int nPlace = i - 1;
                    Canvas.SetLeft(synoptic.Children[i], i == 0 ? 0 : 20 + 190 * (nPlace % 4));
                    Canvas.SetTop(synoptic.Children[i], i == 0 ? 0 : 20 + 40 * (nPlace / 4));
                }
            }
        }

        /// <summary>
        /// One bitmap from the application's Images/Blank.png resource, created with the type and
        /// set as the Source of every picture LayOut finds empty, so all of those pictures share
        /// it.
        /// </summary>
        private static readonly ImageSource s_blank = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Blank.png"));

        /// <summary>
        /// The plainest layout: the children of a grid take its cells in turn, four to a row, all
        /// of one size, so that each control is seen and can be pressed. The face of a button lies
        /// on it in the same cell: a picture or a text box that follows a Shape or a Button, or a
        /// label that follows a rectangle taking presses. Any other control, such as a caption,
        /// takes a cell of its own. A shape with no fill takes the idle light grey and a picture
        /// with no source the one blank picture, since WPF hit-tests neither without them. A nested
        /// grid takes a whole row and is laid out alike.
        /// </summary>
        private static void LayOut(Grid grid)
        {
            // Cells are numbered row by row: cell n lies in row n / 4 and column n % 4.
            const int nColumns = 4;
            // Starts before the first cell, so the first child that is not a face moves it to 0.
            int nCell = -1;
            // Null at the start, so the first child can never be a face.
            UIElement previous = null;
            foreach (UIElement child in grid.Children)
            {
                // A face is a picture or text box that follows any shape or button, or a label
                // that follows a rectangle taking presses. For example, imageTS_UP after
                // rectangleTS_UP is a face. A label after rectangleMaintenanceClogSup, which is
                // not hit-test visible, is not a face, nor is a label after an Ellipse.
                bool bFace = (previous is Shape || previous is Button) && (child is Image || child is TextBox)
                    || (previous is Rectangle && previous.IsHitTestVisible && child is Label);
                // A face leaves nCell unchanged, so it lands in its button's cell and is drawn
                // above the button because it comes later.
                if (!bFace)
                    nCell++;
                else if (child is Image)
                    // the control under a picture takes presses only while the picture is enabled
                    ((FrameworkElement)previous).SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("IsEnabled") { Source = child });
                // Rounds nCell up to the start of a row. Example: in Setup the five value rows end
                // at cell 9, so gridSet_UP_DOWN first moves to 10, then to (10 + 3) / 4 * 4 = 12,
                // which is row 3, column 0; a grid reaching cell 8 stays at 8.
                if (child is Grid)
                {
                    // a nested grid takes a whole row of its own
                    nCell = (nCell + nColumns - 1) / nColumns * nColumns;
                    Grid.SetColumnSpan(child, nColumns);
                }
                // A face gets the same row and column as the control before it.
                Grid.SetRow(child, nCell / nColumns);
                Grid.SetColumn(child, nCell % nColumns);
                // Set for faces too, so a second label after a face is never a face itself.
                previous = child;

                // Shapes given a fill earlier, such as rectangleTS_Hour with its orange, keep it;
                // buttons are not shapes and are left as they are.
                if (child is Shape && ((Shape)child).Fill == null)
                    ((Shape)child).Fill = Brushes.LightGray;
                else if (child is Image && ((Image)child).Source == null)
                    ((Image)child).Source = s_blank;
                else if (child is Grid)
                {
                    // Example: gridSet_UP_DOWN at cell 12 leaves nCell at 15, so the next control
                    // starts row 4 at cell 16.
                    nCell += nColumns - 1; // the rest of its row stays free
                    // The nested grid gets its own cell counter, columns and rows.
                    LayOut((Grid)child);
                }
            }
            // Four equal star-sized columns; each call adds four more, so a grid must be laid out
            // only once.
            for (int i = 0; i < nColumns; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            // One row for each row used: a last cell of 15 gives rows 0 to 3. With no children
            // nCell stays -1, and -1 / 4 is 0 in C#, so one row is still added.
            for (int i = 0; i <= nCell / nColumns; i++)
                grid.RowDefinitions.Add(new RowDefinition());
        }
    }
}
