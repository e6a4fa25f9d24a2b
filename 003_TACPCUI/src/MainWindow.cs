/*
 * Runs the main window of a control panel that talks to a unit through m_dataTAC and swaps
 * full-window screens in and out. Each Show method first calls HideOtherScreens with the target
 * screen's numeric Tag, then fills labels from m_dataTAC and makes its own panel visible.
 * ShowScreen maps a Tag number back to the matching Show method. A rotary menu is driven by
 * stepping m_menuRotCurrent.MenuNav and redrawing with UpdateNavRot. Active alarms are decoded
 * from a character string into parallel text and level lists. Closing the window ends
 * communication and then writes Config.xml next to the application.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using System.Windows.Threading;
using System.Xml.XPath;

using DataTACLib;
using ModbusLib;
using Microsoft.Win32;

namespace TAC_PC_UI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		// Alarm levels, as PopupMes shows them: up to 1 info, 2 warning, above 2 bell.
		private const short NO_LEVEL = 0;
		/// <summary>
		/// These levels are stored per alarm in m_arLevelAlarms, in the same order as the texts in
		/// m_arAllAlarms, and are passed with the active alarms to PopupMes.
		/// </summary>
		private const short TRESHOLD_SYSTEM_LOG_ALARM_LEVEL = 1;
		private const short TRESHOLD_SYSTEM_ALARM_LEVEL = 2;
		private const short TRESHOLD_EQUIPMENT_ALARM_LEVEL = 3;

		/// <summary>
		/// Refreshes the maintenance screen: remaining-days labels, filter-pressure alarm controls
		/// and the two clogging gauges, then re-arms m_timerShowMaintenance so the refresh repeats.
		/// </summary>
		private void UpdateMaintenance(bool bAfterUserAction)
		{
			if (bAfterUserAction)
			{
				// Only a user action reloads m_nUpdate; a timer-driven call leaves the current
				// value untouched.
				m_nUpdate = 40;
			}

			// Brush does not overload ==, so this compares object references. A button counts as
			// selected only if its Background is the very m_brushSelectButtonFocus instance, not
			// just a brush of the same colour.
			labelDayToMaintenance3.Visibility = labelDayToMaintenance3Value.Visibility = (buttonMaintenance3.Background == m_brushSelectButtonFocus) ? Visibility.Visible : Visibility.Collapsed;
			labelDayToMaintenance12.Visibility = labelDayToMaintenance12Value.Visibility = (buttonMaintenance12.Background == m_brushSelectButtonFocus) ? Visibility.Visible : Visibility.Collapsed;
			// The suffix is the first letter of ID_DAY, and Math.Min keeps Substring from throwing
			// when the resource is empty. For example, 45 remaining days with ID_DAY "Days" shows
			// "45D".
			labelDayToMaintenance3Value.Content = string.Format("{0}{1}", m_dataTAC.GetMaintenancePeriodRest(false), Properties.Resources.ID_DAY.Substring(0, Math.Min(1, Properties.Resources.ID_DAY.Length)));
			labelDayToMaintenance12Value.Content = string.Format("{0}{1}", m_dataTAC.GetMaintenancePeriodRest(true), Properties.Resources.ID_DAY.Substring(0, Math.Min(1, Properties.Resources.ID_DAY.Length)));

			string sFlowUnit = "";

			// The returned bool is ignored here; only the string written through ref is used.
			m_dataTAC.GetFlowUnit(ref sFlowUnit);

			DataTAC.OPERATING_MODE opMode = DataTAC.OPERATING_MODE.UNDEFINED;

			m_dataTAC.GetOperatingModeSet(ref opMode);

			// The pressure alarm label and its button appear only when the flow unit is not "%"
			// and the set operating mode is CA, CPf or CPs.
			labelPaAlarm.Visibility = buttonMaintenancePa.Visibility = (!(sFlowUnit == "%") && ((opMode == DataTAC.OPERATING_MODE.CA) || (opMode == DataTAC.OPERATING_MODE.CPf) || (opMode == DataTAC.OPERATING_MODE.CPs))) ? Visibility.Visible : Visibility.Collapsed;
			// This reads labelPaAlarm.Visibility, so it must stay after the assignment above. The
			// init button and both clogging gauges also need the Pa button to show something other
			// than ID_OFF.
			buttonMaintenancePaInit.Visibility = labelMaintenanceClogSup.Visibility = rectangleMaintenanceClogSup.Visibility = labelMaintenanceClogExh.Visibility = rectangleMaintenanceClogExh.Visibility = (labelPaAlarm.Visibility == Visibility.Visible && buttonMaintenancePa.Content.ToString() != Properties.Resources.ID_OFF) ? Visibility.Visible : Visibility.Collapsed;
			// Three colour bands per unit: up to 33 green, above 33 up to 66 amber, above 66 red.
			// A value of 50 gives amber and 70 gives red. Each comparison makes its own
			// GetDelatPaAlarm call.
			if (m_dataTAC.GetDelatPaAlarm(DataTAC.AIR_HANDLING_UNIT.SUPPLY) <= 33)
			{
				rectangleMaintenanceClogSup.Fill = new SolidColorBrush(Color.FromRgb(94, 176, 70));
			}
			else if (m_dataTAC.GetDelatPaAlarm(DataTAC.AIR_HANDLING_UNIT.SUPPLY) > 33 && m_dataTAC.GetDelatPaAlarm(DataTAC.AIR_HANDLING_UNIT.SUPPLY) <= 66)
			{
				rectangleMaintenanceClogSup.Fill = new SolidColorBrush(Color.FromRgb(234, 176, 22));
			}
			else
			{
				rectangleMaintenanceClogSup.Fill = new SolidColorBrush(Color.FromRgb(234, 61, 22));
			}

			// Same banding as the supply gauge, applied to the exhaust side.
			if (m_dataTAC.GetDelatPaAlarm(DataTAC.AIR_HANDLING_UNIT.EXHAUST) <= 33)
			{
				rectangleMaintenanceClogExh.Fill = new SolidColorBrush(Color.FromRgb(94, 176, 70));
			}
			else if (m_dataTAC.GetDelatPaAlarm(DataTAC.AIR_HANDLING_UNIT.EXHAUST) > 33 && m_dataTAC.GetDelatPaAlarm(DataTAC.AIR_HANDLING_UNIT.EXHAUST) <= 66)
			{
				rectangleMaintenanceClogExh.Fill = new SolidColorBrush(Color.FromRgb(234, 176, 22));
			}
			else
			{
				rectangleMaintenanceClogExh.Fill = new SolidColorBrush(Color.FromRgb(234, 61, 22));
			}


			// Re-enabled on every call, so the maintenance refresh keeps recurring while this
			// method is reached.
			m_timerShowMaintenance.IsEnabled = true;
		}

		/// <summary>
		/// Shows the init screen. With no connection it starts the timers that try to connect. Once
		/// connected, on a non-user call it reads every parameter group and moves on to the
		/// synoptic only if all checks succeed. A user call goes straight to the synoptic.
		/// </summary>
		private void ShowInit(bool bUser)
		{
			// Each screen's Tag must hold a string that parses as a short, or Convert.ToInt16
			// throws.
			HideOtherScreens(Convert.ToInt16(InitScreen.Tag.ToString()), "", "");

			InitScreen.Visibility = System.Windows.Visibility.Visible;
			buttonCom.Content = Properties.Resources.ID_SETUP_COM;

			// Clears date and time and starts three timers: connection start, communication and
			// the init rotation. m_nTimerInitRot restarts from 0.
			if (!m_bConnected)
			{
				m_nTimerInitRot = 0;

				labelDate.Content = "";
				labelTime.Content = "";

				m_timerStartCom.IsEnabled = true;
				m_timerCom.IsEnabled = true;
				m_timerInitRot.IsEnabled = true;
				labelInit.Content = Properties.Resources.INIT_CONNECT;
				imageConnect.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				// Non-user path: the time-slot indexes restart at slot 0, day 0 before the groups
				// are read, and ReadGroupTS and GetTimeSlotHour use them.
				if (!bUser)
				{
					m_nIndexTS = 0;
					m_nIndexDay = 0;

					// All groups are read before the getter chain below, which reads values out of
					// them.
					m_dataTAC.ReadGroupAS(true);
					m_dataTAC.ReadGroupBS(true);
					m_dataTAC.ReadGroupCL(true);
					m_dataTAC.ReadGroupPS(true);
					m_dataTAC.ReadGroupST(true);
					m_dataTAC.ReadGroupIO(true);
					m_dataTAC.ReadGroupTS(true, m_nIndexTS, m_nIndexDay);
					m_dataTAC.ReadGroupSM(true);

					short nLayout = 0;
					short nFlow_nFlow_N = 0;
					short nFlow_p = 0;
					short nFlow_n = 0;
					short nSlot_nHour = 0;
					double dFlow_FreecoolingTSetpoint = 0.0;
					bool bPostHeater0 = false;
					bool bPostCooler0 = false;
					bool bIsFlat = false;
					bool bHasEBA = false;
					bool bHasEBA_REV = false;
					bool bHasEBA_COOL = false;
					bool bHasKWext = false;
					bool bHasKWext10 = false;
					string sFlowUnit = "";

					// The && chain stops at the first getter that returns false, or at the first
					// negative fan setpoint. If any step fails, nothing below runs: the init
					// screen stays up and the rotation timer keeps whatever state it had.
					if (m_dataTAC.GetLayout(ref nLayout) &&
						m_dataTAC.GetFreecoolingT(ref dFlow_FreecoolingTSetpoint) &&
						m_dataTAC.HasPostheater(ref bPostHeater0) &&
						m_dataTAC.HasPostcooler(ref bPostCooler0) &&
						m_dataTAC.GetFlowUnit(ref sFlowUnit) &&
						m_dataTAC.IsFlat(ref bIsFlat) &&
						m_dataTAC.HasEBA(ref bHasEBA) &&
						m_dataTAC.HasEBA_REV(ref bHasEBA_REV) &&
						m_dataTAC.HasEBA_COOL(ref bHasEBA_COOL) &&
						m_dataTAC.HasKWext(ref bHasKWext) &&
						m_dataTAC.HasKWext10(ref bHasKWext10) &&
						m_dataTAC.GetInfoFeedback() &&
						m_dataTAC.GetSetpointFan(DataTAC.AIR_HANDLING_UNIT.SUPPLY) >= 0 &&
						m_dataTAC.GetSetpointFan(DataTAC.AIR_HANDLING_UNIT.EXHAUST) >= 0 &&
						m_dataTAC.UserStartFeedback(ref nFlow_nFlow_N, ref nFlow_p, ref nFlow_n) &&
						m_dataTAC.GetTimeSlotHour(ref nSlot_nHour, m_nIndexTS, m_nIndexDay))
					{
						// The rotation timer is stopped only after the whole chain has succeeded.
						m_timerInitRot.IsEnabled = false;
						m_nTimerInitRot = 0;

						// --> affiche configuration
						ShowSynoptic();

						// When commissioning is flagged "0", four internal values are preset and
						// the commissioning settings page opens after the synoptic has been shown.
						if (ShowDataTAC.GetInternalValue("BS_S_COMMISSIONING_DONE") == "0")
						{
							ShowDataTAC.SetInternalValue("BS_S_EXCHANGER_TYPE", "0");
							ShowDataTAC.SetInternalValue("BS_S_UNIT_TYPE", "-1");
							ShowDataTAC.SetInternalValue("BS_S_UNIT_SIZE", "-1");
							ShowDataTAC.SetInternalValue("BS_S_IMPELLER_TYPE", "2");
							ShowSettings("ST_S_SETTINGS_COMMISSIONING", "");
						}
					}
				}
				else
				{
					// A user call skips all group reads and shows the synoptic with the data
					// already held.
					ShowSynoptic();
				}
			}
		}

		private void ShowAlarms()
		{
			HideOtherScreens(Convert.ToInt16(screenAlarms.Tag.ToString()), "", "");
			labelTitle.Content = Properties.Resources.TIT_S_ALARMS;
			// m_sInfoMessage holds the long title; labelTitle gets the short one.
			m_sInfoMessage = Properties.Resources.TIT_L_ALARMS;
			labelAlarms1_Desc.Content = Properties.Resources.AL_S_ALARMS_RESET;
			NavBar.Visibility = Visibility.Visible;
			screenAlarms.Visibility = Visibility.Visible;
		}

		private void ShowInfo()
		{
			// The refresh timer is held off while the page is rebuilt. It is re-enabled on both
			// exits, including the early return.
			m_timerShowInfo.IsEnabled = false;
			// Visibility is refreshed first, so GetInfo and GetQInfoVisible work on the current
			// set of visible pages.
			MenuInfo.UpdateMenuVisible();

			MenuInfo mInfo = MenuInfo.GetInfo(m_nIndexInfoScreen);

			// With no page at that index, the current screen is left as it is and only the timer
			// is restarted.
			if (mInfo == null)
			{
				m_timerShowInfo.IsEnabled = true;
				return;
			}
			HideOtherScreens(Convert.ToInt16(InfoScreen.Tag.ToString()), "", "");

			// ReadGroupTS and ReadGroupSM are not part of this refresh.
			m_dataTAC.ReadGroupAS(true);
			m_dataTAC.ReadGroupBS(true);
			m_dataTAC.ReadGroupCL(true);
			m_dataTAC.ReadGroupPS(true);
			m_dataTAC.ReadGroupST(true);
			m_dataTAC.ReadGroupIO(true);

			info.Source = new BitmapImage(new Uri("pack://application:,,,/Images/infoLeft.png"));
			SettingsScreen.Source = new BitmapImage(new Uri("pack://application:,,,/Images/infoRight.png"));

			NavBar.Visibility = Visibility.Visible;
			InfoScreen.Visibility = Visibility.Visible;

			m_arInfoToShow = mInfo.GetParameterToShow();

			labelTitle.Content = MenuInfo.GetInfoTitle(m_nIndexInfoScreen);

			// labelTime is reused as a page counter, 1-based. Index 2 of 5 visible pages shows
			// "3/5".
			labelTime.Content = string.Format("{0}/{1}", m_nIndexInfoScreen + 1, MenuInfo.GetQInfoVisible());
			labelTime.Visibility = Visibility.Visible;

			// All m_nQMaxInfoToShow rows are blanked first, so rows left over from a longer
			// previous page do not stay filled.
			for (short i = 0; i < m_nQMaxInfoToShow; i++)
			{
				m_arListInfoDesc[i].Content = "";
				m_arListInfoDesc[i].ToolTip = m_arListInfoDesc[i].Content;
				m_arListInfoVal[i].Content = "";
				m_arListInfoVal[i].ToolTip = m_arListInfoVal[i].Content;
			}

			// Fills only as many rows as both the row count and the page's parameter count allow.
			// Each tooltip carries the same text as its label.
			for (short i = 0; i < m_nQMaxInfoToShow && i < m_arInfoToShow.Count; i++)
			{
				m_arListInfoDesc[i].Content = m_arInfoToShow[i].NAME_TEXT;
				m_arListInfoDesc[i].ToolTip = m_arListInfoDesc[i].Content;

				m_arListInfoVal[i].Content = m_arInfoToShow[i].GetPrintedValue(true, null);
				m_arListInfoVal[i].ToolTip = m_arListInfoVal[i].Content;
			}

			m_timerShowInfo.IsEnabled = true;
		}

		/// <summary>
		/// Moves one page with wrap-around; the visible count must not be zero. With 5 pages, right
		/// from 4 gives (4+1)%5 = 0, and left from 0 gives (4+0)%5 = 4.
		/// </summary>
		private void MenuInfoMove(bool bMoveToTheRight)
		{
			if (bMoveToTheRight)
			{
				m_nIndexInfoScreen = (short)((m_nIndexInfoScreen + 1) % MenuInfo.GetQInfoVisible());
			}
			else
			{
				// Adding count-1 instead of subtracting 1 keeps the left operand non-negative, so
				// the result never goes below zero.
				m_nIndexInfoScreen = (short)(((MenuInfo.GetQInfoVisible() - 1) + m_nIndexInfoScreen) % MenuInfo.GetQInfoVisible());
			}
			ShowInfo();
		}

		private void ShowTimeSchedule()
		{
			HideOtherScreens(Convert.ToInt16(Menu3.Tag.ToString()), "", "");
			labelTitle.Content = Properties.Resources.TIT_S_SCHEDULER;
			m_sInfoMessage = Properties.Resources.TIT_L_SCHEDULER;
			NavBar.Visibility = Visibility.Visible;
			Menu3.Visibility = Visibility.Visible;
			labelMenu3Left.Content = Properties.Resources.TD_S_SEASON;
			labelMenu3Center.Content = Properties.Resources.TD_S_TIME_SCHEDULE;
			labelMenu3Right.Content = Properties.Resources.TD_S_CLOCK_DATE;
		}

		private void Menu_MouseDown(object sender, MouseButtonEventArgs e)
		{
			ShowMenuRot();
		}

		/// <summary>
		/// Communication is ended before the configuration is saved into the application folder.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			m_dataTAC.EndCom();
			SaveDoc(m_sDirApp  + "\\Config.xml");
		}

		/// <summary>
		/// Rebuilds m_arActiveAlarms and m_arLevelActiveAlarms from the string returned by
		/// m_dataTAC. Character i set to '1' activates the alarm at index i of m_arAllAlarms, with
		/// its level at the same index of m_arLevelAlarms. The active-alarm label is then updated.
		/// </summary>
		public void GetActiveAlarmList()
		{
			// Both active lists are emptied on every call, so the result reflects only the latest
			// string.
			m_arActiveAlarms.Clear();
			m_arLevelActiveAlarms.Clear();
			short nQAlarmToShow = 0;

			string sAlarm = m_dataTAC.GetActiveAlarmList();

			// The full table is built once, on the first call. The position of each entry is the
			// position of its character in the alarm string, so inserting, removing or reordering
			// an entry shifts every alarm after it.
			if (m_arAllAlarms.Count == 0)
			{
				m_arAllAlarms.Add(Properties.Resources.AL_D_10);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_D_20);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_B_11);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_B_12);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_B_13);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_B_14);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_10);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_15);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_10);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_11);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_20);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_21);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_30);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_31);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_40);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_41);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_50);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_51);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				// Empty entries with NO_LEVEL keep two positions in the string occupied, so the
				// entries after them stay aligned.
				m_arAllAlarms.Add("");
				m_arLevelAlarms.Add(NO_LEVEL);


				m_arAllAlarms.Add("");
				m_arLevelAlarms.Add(NO_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_T_70);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_71);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_80);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_T_81);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_S_11);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_12);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_13);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_14);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_20);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_21);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_22);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_23);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_24);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_25);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_26);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_27);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_30);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_31);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_32);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_33);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_34);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_35);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_36);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_37);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_20);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_21);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_22);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_23);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_24);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_25);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_26);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_P_27);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_M_21);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_M_22);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_S_40);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_F_10);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				
				m_arAllAlarms.Add(Properties.Resources.AL_F_11);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				// NO_LEVEL entries are still added to the active list when their character is '1'
				// and count toward the label's total.
				m_arAllAlarms.Add(Properties.Resources.AL_S_70);
				m_arLevelAlarms.Add(NO_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_S_71);
				m_arLevelAlarms.Add(NO_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_10);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_11);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_21);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_LOG_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_22);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_S_50);
				m_arLevelAlarms.Add(NO_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_S_60);
				m_arLevelAlarms.Add(NO_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_C_20);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_R_10);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				
				m_arAllAlarms.Add(Properties.Resources.AL_S_65);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_B_30);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_B_20);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_40);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_41);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_42);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_43);
				m_arLevelAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_M_10);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_LOG_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_A_20);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_LOG_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_D_30);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_LOG_ALARM_LEVEL);

				m_arAllAlarms.Add(Properties.Resources.AL_M_11);
				m_arLevelAlarms.Add(TRESHOLD_SYSTEM_LOG_ALARM_LEVEL);
			}

			// The loop stops at the shorter of the string and the table. Extra characters are
			// ignored, and entries past the end of the string stay inactive. For "1010", entries 0
			// and 2 become active.
			for (int i = 0; i < sAlarm.Length && i < m_arAllAlarms.Count; i++)
			{
				if (sAlarm[i] == '1')
				{
					m_arActiveAlarms.Add(m_arAllAlarms[i]);
					m_arLevelActiveAlarms.Add(m_arLevelAlarms[i]);

					if (m_arLevelAlarms[i] > NO_LEVEL)
					{
						nQAlarmToShow++;
					}
				}
			}

			// Communication alarms
			if (!m_dataTAC.SIM_MODE && m_bConnected)
			{
				// Timeout alarms
				if (m_bTimeoutRead || m_bTimeoutWrite)
				{
					// The timeout entry is appended after the decoded ones and has no position in
					// the table or the string.
					m_arActiveAlarms.Add(Properties.Resources.INIT_TIMEOUT);
					m_arLevelActiveAlarms.Add(TRESHOLD_EQUIPMENT_ALARM_LEVEL);
				}
			}

			// The label stays empty with no active alarms. Otherwise it shows the total, including
			// timeout and NO_LEVEL entries, for example "AL_ACTIVES: 2".
			labelActiveAlarm.Content = "";

			if (m_arActiveAlarms.Count > 0)
			{
				labelActiveAlarm.Content = string.Format("{0}: {1}", Properties.Resources.AL_ACTIVES, m_arActiveAlarms.Count);
			}
		}

		private void labelActiveAlarm_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The label is empty when there is no alarm, and a popup with nothing to show closes itself.
			if (m_arActiveAlarms.Count == 0)
				return;
			// The two lists are passed as they stand, so texts and levels must stay the same
			// length and order.
			PopupMes pm = new PopupMes(m_arActiveAlarms, m_arLevelActiveAlarms, 0);
			pm.Title = string.Format("{0}", Properties.Resources.AL_ACTIVES);
			pm.ShowDialog();
		}

		/// <summary>
		/// In the root menu, the selected entry is dispatched by comparing its title with the
		/// trimmed resource titles; a title with no match does nothing. In the setup menu, the
		/// entry's title ID selects the settings page. Any other menu type is ignored.
		/// </summary>
		private void Nav0_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (m_menuRotCurrent.MENU_ROT == RotaryMenuInfo.MENU_ROT_TYPE.ROOT)
			{
				// Only the resource side is trimmed, so the menu title must already be free of
				// surrounding spaces to match.
				if (m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav) == Properties.Resources.TIT_S_CONTROL.Trim())
				{
					ShowControl();
				}
				else if (m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav) == Properties.Resources.TIT_S_SETTINGS.Trim())
				{
					ShowSettings();
				}
				else if (m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav) == Properties.Resources.TIT_S_MAINTENANCE.Trim())
				{
					ShowMaintenance();
				}
				else if (m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav) == Properties.Resources.TIT_S_ALARMS.Trim())
				{
					ShowAlarms();
				}
				else if (m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav) == Properties.Resources.TIT_S_SCHEDULER.Trim())
				{
					ShowTimeSchedule();
				}
				else if (m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav) == Properties.Resources.TIT_S_INFO.Trim())
				{
					ShowInfo();
				}
			}
			else if (m_menuRotCurrent.MENU_ROT == RotaryMenuInfo.MENU_ROT_TYPE.SETUP)
			{
				ShowSettings(m_menuRotCurrent.GetMenuTitleID(m_menuRotCurrent.MenuNav), "");
			}
		}

		/// <summary>
		/// Maps a screen number, the value held in a screen's Tag, to its Show method. The first
		/// matching branch wins, and an unknown number does nothing. sType and sSubType are only
		/// used for the Setup screen.
		/// </summary>
		private void ShowScreen(short nIndex, string sType, string sSubType)
		{
			if (nIndex == Convert.ToInt16(InitScreen.Tag.ToString()))
			{
				ShowInit(false);
			}
			else if (nIndex == Convert.ToInt16(SynopticPX.Tag.ToString()))
			{
				ShowSynoptic();
			}
			else if (nIndex == Convert.ToInt16(MenuRot.Tag.ToString()))
			{
				ShowMenuRot();
			}
			else if (nIndex == Convert.ToInt16(ControlScreen.Tag.ToString()))
			{
				ShowControl();
			}
			else if (nIndex == Convert.ToInt16(Menu3.Tag.ToString()))
			{
				ShowTimeSchedule();
			}
			else if (nIndex == Convert.ToInt16(TimeSchedule.Tag.ToString()))
			{
				ShowTimeSlots(false);
			}
			else if (nIndex == Convert.ToInt16(Seasons.Tag.ToString()))
			{
				ShowSeasonManager(false);
			}
			else if (nIndex == Convert.ToInt16(DateTime.Tag.ToString()))
			{
				// DateTime here is the control of that name on the window, not System.DateTime.
				ShowDateTime(false);
			}
			else if (nIndex == Convert.ToInt16(100 + MenuRot.Tag.ToString()))
			{
				// Reached when nIndex equals 100 concatenated with MenuRot's Tag as text, not
				// added to it. A Tag of "2" gives "1002", so the value is 1002, not 102.
				ShowSettings();
			}
			else if (nIndex == Convert.ToInt16(Setup.Tag.ToString()))
			{
				ShowSettings(sType, sSubType);
			}
			else if (nIndex == Convert.ToInt16(InfoScreen.Tag.ToString()))
			{
				ShowInfo();
			}
			else if (nIndex == Convert.ToInt16(screenMaintenance.Tag.ToString()))
			{
				ShowMaintenance();
			}
			else if (nIndex == Convert.ToInt16(screenAlarms.Tag.ToString()))
			{
				ShowAlarms();
			}
		}

		/// <summary>
		/// Steps the rotary menu one entry forward, wrapping from the last entry back to 0.
		/// </summary>
		private void Nav1_MouseDown(object sender, MouseButtonEventArgs e)
		{
			m_menuRotCurrent.MenuNav = (short)((m_menuRotCurrent.MenuNav + 1) % m_menuRotCurrent.ListImageMenuRot.Count);
			UpdateNavRot(m_menuRotCurrent.MENU_ROT);
		}

		private void Nav2_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Steps one entry now and starts m_timerNav2P, whose tick takes a second step, so this
			// control moves two entries in total.
			m_menuRotCurrent.MenuNav = (short)((m_menuRotCurrent.MenuNav + 1) % m_menuRotCurrent.ListImageMenuRot.Count);
			UpdateNavRot(m_menuRotCurrent.MENU_ROT);

			m_timerNav2P.IsEnabled = true;
		}

		private void timerNav2P_Tick(object sender, EventArgs e)
		{
			// The timer disables itself first, so it fires only once per press.
			m_timerNav2P.IsEnabled = false;
			m_menuRotCurrent.MenuNav = (short)((m_menuRotCurrent.MenuNav + 1) % m_menuRotCurrent.ListImageMenuRot.Count);
			UpdateNavRot(m_menuRotCurrent.MENU_ROT);
		}

		private void Nav1M_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Steps one entry back. Adding Count-1 avoids a negative remainder: with 6 entries,
			// back from 0 gives (5+0)%6 = 5.
			m_menuRotCurrent.MenuNav = (short)((m_menuRotCurrent.ListImageMenuRot.Count - 1 + m_menuRotCurrent.MenuNav) % m_menuRotCurrent.ListImageMenuRot.Count);
			UpdateNavRot(m_menuRotCurrent.MENU_ROT);
		}

		private void Nav2M_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Steps one entry back now; m_timerNav2M takes the second step on its tick.
			m_menuRotCurrent.MenuNav = (short)((m_menuRotCurrent.ListImageMenuRot.Count - 1 + m_menuRotCurrent.MenuNav) % m_menuRotCurrent.ListImageMenuRot.Count);
			UpdateNavRot(m_menuRotCurrent.MENU_ROT);

			m_timerNav2M.IsEnabled = true;
		}

		private void timerNav2M_Tick(object sender, EventArgs e)
		{
			m_timerNav2M.IsEnabled = false;
			m_menuRotCurrent.MenuNav = (short)((m_menuRotCurrent.ListImageMenuRot.Count - 1 + m_menuRotCurrent.MenuNav) % m_menuRotCurrent.ListImageMenuRot.Count);
			UpdateNavRot(m_menuRotCurrent.MENU_ROT);
		}
	}
}
