/*
 * Holds the private state of the main WPF window as fields only: counters, indices and tick
 * values, paired idle and focus brushes, the current rotary menu, an XML configuration document
 * and connection and timeout flags.
 */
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
    private int m_nQGoodSend;
    private int m_nQBadSend;
    /// <summary>
    /// Being a byte, this tick count holds only 0 to 255.
    /// </summary>
    private byte m_nQTickShow;
    private short m_nCheckTimeout;
    private short m_nIndexTS;
    private short m_nIndexDay;
    /// <summary>
    /// Brushes come in idle and focus pairs per control group, and each stays null until assigned.
    /// </summary>
    private Brush m_brushControlColorIdleTS;
    private Brush m_brushControlColorFocusTS;
    private Brush m_brushControlColorIdleSeasonButton;
    private Brush m_brushControlColorFocusSeasonButton;
    private Brush m_brushControlColorIdleDateTimeButton;
    private Brush m_brushControlColorFocusDateTimeButton;
    private Brush m_brushSelectButtonIdle;
    private Brush m_brushSelectButtonFocus;
    private short m_nTimerControlStartTick;
    private short m_nTimerControlStopTick;
    private short m_nTimerInitRot;
    private short m_nQTickCheck;
    private RotaryMenuInfo m_menuRotCurrent;
    private short m_nIndexParToShow;
    private short m_nIndexInfoScreen;
    /// <summary>
    /// Protected rather than private, so subclasses of the window can reach the configuration
    /// document.
    /// </summary>
    protected XmlDocument m_docConfig;
    private bool m_bConnected;
    private bool m_bTimeoutRead;
    private bool m_bTimeoutWrite;
    private short m_nUpdate;
  }
}
