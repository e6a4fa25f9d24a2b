/*
 * Builds each screen of the main window and fills it with values from m_dataTAC. Each Show method
 * follows the same pattern. It calls HideOtherScreens with a screen id taken from the target
 * panel's Tag. It asks m_dataTAC to re-read the data groups the screen needs and sets labelTitle
 * and m_sInfoMessage. Then it makes NavBar and the panel visible. Methods that run on a refresh
 * timer turn that timer off while they work and turn it back on afterwards. Several fields are
 * shared between the methods: m_menuRotCurrent is the menu that the navigation acts on, and
 * m_editDataTAC is the parameter being edited. The control buttons keep their state as strings in
 * their Tag properties.
 */
using DataTACLib;
using ModbusLib;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace TAC_PC_UI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		#region HELP methods ------------------------------------------------------------------------------------------------

        private void ShowTime(bool bShowDate, bool bShowTime)
        {
            // When both date and time are hidden, the method returns before reading the clock, so
            // m_dataTAC is not queried at all.
            if (!bShowDate && !bShowTime)
            {
                labelDate.Visibility = Visibility.Collapsed;
                labelTime.Visibility = Visibility.Collapsed;
                return;
            }
            labelDate.Visibility = bShowDate ? Visibility.Visible : Visibility.Collapsed;
            labelTime.Visibility = bShowTime ? Visibility.Visible : Visibility.Collapsed;

            // These starting values never reach the labels. If GetTimeCB fails, the method returns
            // and the labels keep their previous text, but the visibility set above still applies.
            Int16 nSeconds = 0, nMinutes = 0, nHours = 0, nWeekday = 0, nDay = 1, nMonth = 1, nYear = 2020;
            if (!m_dataTAC.GetTimeCB(ref nSeconds, ref nMinutes, ref nHours, ref nDay, ref nMonth, ref nYear, ref nWeekday))
                return;

            string sDayOfWeek = GetTextForDayOfWeek(nWeekday);

            // Day and month are padded to two digits and the year is printed as is, with colons
            // between all three parts.
            labelDate.Content = string.Format("{0:00}:{1:00}:{2}", nDay, nMonth, nYear);
            // Only the first two characters of the weekday text are shown. For example, hours 8
            // and minutes 7 print as the short day name followed by "08:07".
            labelTime.Content = string.Format("{0} {1:00}:{2:00}", sDayOfWeek.Substring(0, 2), nHours, nMinutes);
        }
        private string GetTextForDayOfWeek(Int16 nWeekday)
        {
            // The weekday code is zero-based starting from Monday: 0 is Monday and 6 is Sunday.
            // Code 7 gives the range Monday - Friday and code 8 gives Saturday - Sunday. Any other
            // code falls back to the Sunday text set here.
            string sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_SUNDAY;
            if (nWeekday == 0) sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_MONDAY;
            else if (nWeekday == 1) sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_TUESDAY;
            else if (nWeekday == 2) sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_WEDNESDAY;
            else if (nWeekday == 3) sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_THURSDAY;
            else if (nWeekday == 4) sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_FRIDAY;
            else if (nWeekday == 5) sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_SATURDAY;
            else if (nWeekday == 6) sCalendarWeekDay = Properties.Resources.CK_S_DAY_OF_WEEK_SUNDAY;
            else if (nWeekday == 7) sCalendarWeekDay = string.Format("{0} - {1}", Properties.Resources.CK_S_DAY_OF_WEEK_MONDAY, Properties.Resources.CK_S_DAY_OF_WEEK_FRIDAY);
            else if (nWeekday == 8) sCalendarWeekDay = string.Format("{0} - {1}", Properties.Resources.CK_S_DAY_OF_WEEK_SATURDAY, Properties.Resources.CK_S_DAY_OF_WEEK_SUNDAY);

            return sCalendarWeekDay;
        }
        private void ShowMenuRot()
        {
            // The id for the rotary menu comes from MenuRot.Tag, so the Tag must hold an integer
            // that fits in Int16.
            HideOtherScreens(Convert.ToInt16(MenuRot.Tag.ToString()), "", "");
            m_dataTAC.ReadGroupBS(true);

            labelTitle.Content = Properties.Resources.TIT_MENU;
            ShowTime(true, true);
            // The menu is cleared before the six entries are added. This is what keeps repeated
            // calls from adding the same entries again.
            m_menuRotMain.ResetMenu();
            m_menuRotMain.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Control.png")), "TIT_S_CONTROL", "TIT_L_CONTROL");
            m_menuRotMain.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Settings.png")), "TIT_S_SETTINGS", "TIT_L_SETTINGS");
            m_menuRotMain.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Maintenance.png")), "TIT_S_MAINTENANCE", "TIT_L_MAINTENANCE");
            m_menuRotMain.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Alarms.png")), "TIT_S_ALARMS", "TIT_L_ALARMS");
            m_menuRotMain.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/TimeSchedule.png")), "TIT_S_SCHEDULER", "TIT_L_SCHEDULER");
            m_menuRotMain.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Info.png")), "TIT_S_INFO", "TIT_L_INFO");
            // After this assignment, the shared navigation handlers act on the main menu. The
            // title and info text are taken from the entry at the current MenuNav position.
            m_menuRotCurrent = m_menuRotMain;
            labelMenu.Content = m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav);
            m_sInfoMessage = m_menuRotCurrent.GetMenuInfo(m_menuRotCurrent.MenuNav);
            NavBar.Visibility = Visibility.Visible;
            MenuRot.Visibility = Visibility.Visible;
            UpdateNavRot(RotaryMenuInfo.MENU_ROT_TYPE.MAIN);
        }
        private void ShowControl()
        {
            // The control refresh timer is paused so that a timer tick cannot re-enter this method
            // while it runs. Every exit path turns the timer back on.
            m_timerShowControl.IsEnabled = false;

            m_dataTAC.ReadGroupCL(true);
            m_dataTAC.ReadGroupST(true);
            m_dataTAC.ReadGroupIO(true);
            m_dataTAC.ReadGroupBS(true);
            // The post-increment compares the old value of the counter. Starting from 0, the AS
            // and PS groups are re-read only on the call where the counter was 100, which is once
            // every 101 calls. The counter then goes back to 0.
            if (m_nQTickShow++ == 100)
            {
                m_dataTAC.ReadGroupAS(true);
                m_dataTAC.ReadGroupPS(true);
                m_nQTickShow = 0;
            }

            HideOtherScreens(Convert.ToInt16(ControlScreen.Tag.ToString()), "", "");
            labelTitle.Content = Properties.Resources.TIT_S_CONTROL;
            m_sInfoMessage = Properties.Resources.TIT_L_CONTROL;

            NavBar.Visibility = Visibility.Visible;
            ControlScreen.Visibility = Visibility.Visible;

            Int16 nStart = 0, nSpeed = 0, nBoost = 0;
            // If the start feedback cannot be read, the screen is shown without updating the
            // buttons and the timer is restarted.
            if (!m_dataTAC.UserStartFeedback(ref nStart, ref nSpeed, ref nBoost))
            {
                m_timerShowControl.IsEnabled = true;
                return;
            }

            // The start argument is 1 if any of the three feedback values is above 0. The first
            // feedback value goes in as the auto selection and the third as the boost selection.
            // For example, feedback (0, 2, 0) gives start 1, speed 2, auto 0 and boost 0.
            UpdateControlButtons(false, (Int16)((nStart > 0 || nSpeed > 0 || nBoost > 0) ? 1 : 0), nSpeed, nStart, nBoost);

            UpdateComfortButton(false);

            m_timerShowControl.IsEnabled = true;
        }
        /// <summary>
        /// Brings the start, speed and boost buttons in line with the given values. When
        /// bAfterUserAction is true, it also sends the user's command to m_dataTAC. A value of -1
        /// means the caller gave no value, and the current button Tag is used instead.
        /// </summary>
        private void UpdateControlButtons(bool bAfterUserAction, Int16 nStart = -1, Int16 nSelSpeed = -1, Int16 nSelAuto = -1, Int16 nSelBoost = -1)
        {
            // A user action sets m_nUpdate to 40. No other line here reads that field.
            if (bAfterUserAction)
                m_nUpdate = 40;

            // The refresh timer is paused while the buttons change and is restored to the state it
            // had before the call, not simply turned on.
            bool bEnableTimerShowControl = m_timerShowControl.IsEnabled;
            m_timerShowControl.IsEnabled = false;

            // A user stop that comes with no other selection sends UserStart(0, 0, 0) before the
            // Tags are read.
            if (bAfterUserAction && nStart == 0 && nSelSpeed < 0 && nSelAuto < 0 && nSelBoost < 0)
                m_dataTAC.UserStart(0, 0, 0);
            if (nStart < 0) nStart = Convert.ToInt16(ControlButtonStart.Tag.ToString());
            if (nSelBoost < 0) nSelBoost = Convert.ToInt16(ControlButtonBoost.Tag.ToString());
            // When neither speed nor auto was given with a positive value, the selection is
            // rebuilt from the speed button's Tag. The Tag is clamped to the range 1 to 4, and 4
            // means auto. Examples: Tag "2" gives auto 0 and speed 2. Tag "4" or "9" gives auto 1
            // and speed 1. Tag "0" gives auto 0 and speed 1.
            if (nSelSpeed <= 0 && nSelAuto <= 0)
            {
                // Only an explicit 0 for both speed and auto, together with start 0 after a user
                // action, sends the zero speed and zero auto commands.
                if (bAfterUserAction && nStart == 0 && nSelSpeed == 0 && nSelAuto == 0)
                {
                    m_dataTAC.UserSpeed(0);
                    m_dataTAC.UserAuto(0);
                }
                nSelSpeed = Convert.ToInt16(ControlButtonSpeed.Tag.ToString());
                nSelSpeed = Math.Min((Int16)4, Math.Max((Int16)1, nSelSpeed));
                nSelAuto = (Int16)(nSelSpeed > 3 ? 1 : 0);
                nSelSpeed = (Int16)(nSelAuto > 0 ? 1 : nSelSpeed);
                // A user start sends the auto, speed and boost values just derived from the Tags.
                if (bAfterUserAction && nStart == 1)
                    m_dataTAC.UserStart(nSelAuto, nSelSpeed, nSelBoost);
            }

            DataTAC.OPERATING_MODE eMode = DataTAC.OPERATING_MODE.UNDEFINED;
            // If the operating mode cannot be read, the method returns with the buttons unchanged.
            // The timer state is restored on this path as well.
            if (!m_dataTAC.GetOperatingModeSet(ref eMode))
            {
                m_timerShowControl.IsEnabled = bEnableTimerShowControl;
                return;
            }

            // The start Tag holds "1" when running and "0" when stopped. The image and text below
            // are chosen by comparing that Tag with "1".
            ControlButtonStart.Tag = string.Format("{0}", nStart);
            ControlButtonStart.Source = ControlButtonStart.Tag.ToString() == "1" ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonStop.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonStart.png"));
            ControlTextStart.Content = ControlButtonStart.Tag.ToString() == "1" ? Properties.Resources.CTL_STOP : Properties.Resources.CTL_START;

            // The speed Tag is never set below 1. The branches below can overwrite it again, to 4
            // for auto, 3 for reduced and 1 for the default case.
            ControlButtonSpeed.Tag = string.Format("{0}", Math.Max((Int16)1, nSelSpeed));
            // Auto uses the III image and the text "AUTO", and stores Tag 4. This makes the next
            // call without arguments come back to auto through the clamp above.
            if (nSelAuto > 0)
            {
                ControlButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII.png"));
                ControlButtonSpeed.Tag = string.Format("{0}", 4);
                ControlTextSpeed.Content = "AUTO";
            }
            else
            {
                switch (nSelSpeed)
                {
                    case 2:
                        ControlButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedII.png"));
                        ControlTextSpeed.Content = "II";
                        break;
                    case 3:
                        if (m_dataTAC.GetFixedOperatingMode(eMode))
                        {
                            ControlButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII.png"));
                            ControlTextSpeed.Content = "III";
                        }
                        else
                        {
                            ControlButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedI.png"));
                            ControlTextSpeed.Content = Properties.Resources.CTL_SPEED_REDUCED;
                            ControlButtonSpeed.Tag = string.Format("{0}", 3);
                        }
                        break;
                    // Speed 1, and any value other than 2 or 3, ends up here with Tag 1. The image
                    // and text depend on GetFixedOperatingMode, as in case 3.
                    default:
                        if (m_dataTAC.GetFixedOperatingMode(eMode))
                        {
                            ControlButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedI.png"));
                            ControlTextSpeed.Content = "I";
                            ControlButtonSpeed.Tag = string.Format("{0}", 1);
                        }
                        else
                        {
                            ControlButtonSpeed.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedII.png"));
                            ControlTextSpeed.Content = Properties.Resources.CTL_SPEED_NORMAL;
                            ControlButtonSpeed.Tag = string.Format("{0}", 1);
                        }
                        break;
                }
            }

            ControlButtonBoost.Tag = string.Format("{0}", nSelBoost);

            DataTAC.CONTROLED_BY eControlBy = DataTAC.CONTROLED_BY.VIEWER;
            // The result of GetControlType is ignored, so eControlBy starts out as VIEWER.
            m_dataTAC.GetControlType(ref eControlBy);

            bool bAcceptInput = true;
            // Only the digital-input, COM and AESIM sources accept start and speed input, and only
            // when the mode is neither UNDEFINED nor DEFROST. Every other source, including the
            // display, disables them here.
            switch (eControlBy)
            {
                case DataTAC.CONTROLED_BY.CBR:
                case DataTAC.CONTROLED_BY.VIEWSCHED:
                case DataTAC.CONTROLED_BY.MB40201:
                case DataTAC.CONTROLED_BY.MBSCHED:
                case DataTAC.CONTROLED_BY.MB40204:
                case DataTAC.CONTROLED_BY.KNX:
                    bAcceptInput = (eMode != DataTAC.OPERATING_MODE.UNDEFINED && eMode != DataTAC.OPERATING_MODE.DEFROST);
                    break;
                default:
                    bAcceptInput = false;
                    break;
            }
            // The speed and start buttons share one enable flag. Start is disabled in addition
            // while either the start timer or the stop timer is running.
            ControlButtonSpeed.IsEnabled = ControlButtonStart.IsEnabled = bAcceptInput;
            ControlButtonStart.IsEnabled &= !m_timerControlStart.IsEnabled && !m_timerControlStop.IsEnabled;
            // Boost accepts VIEWER as well as the six sources allowed for start and speed, again
            // only outside DEFROST and UNDEFINED. This means VIEWER can use boost but not start or
            // speed.
            ControlButtonBoost.IsEnabled = (eControlBy == DataTAC.CONTROLED_BY.VIEWER || eControlBy == DataTAC.CONTROLED_BY.CBR || eControlBy == DataTAC.CONTROLED_BY.VIEWSCHED ||
                                            eControlBy == DataTAC.CONTROLED_BY.MB40201 || eControlBy == DataTAC.CONTROLED_BY.MBSCHED || eControlBy == DataTAC.CONTROLED_BY.MB40204 || eControlBy == DataTAC.CONTROLED_BY.KNX) &&
                                            eMode != DataTAC.OPERATING_MODE.DEFROST && eMode != DataTAC.OPERATING_MODE.UNDEFINED;

            // With boost on, start is enabled and speed disabled. This overrides the timer check
            // made just above.
            if (ControlButtonBoost.Tag.ToString() == "1")
            {
                ControlButtonStart.IsEnabled = true;
                ControlButtonSpeed.IsEnabled = false;
            }
            // While stopped, speed is always disabled.
            if (ControlButtonStart.Tag.ToString() == "0")
            {
                ControlButtonSpeed.IsEnabled = false;
            }

            // The matched name includes the dot, so it only matches the normal Start image and not
            // the disabled one. This works because the Source was set to the normal image above,
            // so the check tells Start apart from Stop.
            if (ControlButtonStart.Source.ToString().IndexOf("ControlButtonStart.") >= 0)
            {
                ControlButtonStart.Source = ControlButtonStart.IsEnabled ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonStart.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonStart_disabled.png"));
            }
            else
            {
                ControlButtonStart.Source = ControlButtonStart.IsEnabled ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonStop.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonStop_disabled.png"));
            }

            if (ControlButtonSpeed.Source.ToString().IndexOf("ControlButtonSpeedI.") >= 0)
            {
                ControlButtonSpeed.Source = ControlButtonSpeed.IsEnabled ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedI.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedI_disabled.png"));
            }
            else if (ControlButtonSpeed.Source.ToString().IndexOf("ControlButtonSpeedII.") >= 0)
            {
                ControlButtonSpeed.Source = ControlButtonSpeed.IsEnabled ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedII.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedII_disabled.png"));
            }
            else
            {
                ControlButtonSpeed.Source = ControlButtonSpeed.IsEnabled ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII_disabled.png"));
            }

            // Boost picks its image from its Tag and IsEnabled. Tag "0" shows the Off image when
            // enabled, and any other Tag shows the On image.
            if (ControlButtonBoost.Tag.ToString() == "0")
            {
                ControlButtonBoost.Source = ControlButtonBoost.IsEnabled ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonBoostOff.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII_disabled.png"));
            }
            else
            {
                ControlButtonBoost.Source = ControlButtonBoost.IsEnabled ? new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonBoostOn.png")) : new BitmapImage(new Uri(@"pack://application:,,,/Images/ControlButtonSpeedIII_disabled.png"));
            }
            // This puts the timer back the way the caller had it, so a call made from inside
            // ShowControl does not start the timer early.
            m_timerShowControl.IsEnabled = bEnableTimerShowControl;
        }
        private void ShowSettings()
        {
            // The id is built by joining the text "100" and the Tag string, not by adding numbers.
            // For example, Tag "3" becomes "1003", which gives 1003. A Tag of three or more digits
            // makes a number too large for Int16.
            HideOtherScreens(Convert.ToInt16(100 + MenuRot.Tag.ToString()), "", "");

            labelTitle.Content = Properties.Resources.TIT_S_SETTINGS;
            m_dataTAC.ReadGroupBS(true);

            ShowTime(true, true);

            m_menuRotSetup.ResetMenu();
            // Each settings group is added only if GetSetting finds it and it is marked visible.
            // This means the number of entries can change from one call to the next.
            MenuSettings menuSettings = MenuSettings.GetSetting("ST_S_SETTINGS_MODEL_SELECTION", "");
            if (menuSettings != null && menuSettings.IsSettingVisible())
                m_menuRotSetup.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/ModelSel.png")), "ST_S_SETTINGS_MODEL_SELECTION", "ST_L_SETTINGS_MODEL_SELECTION");
            menuSettings = MenuSettings.GetSetting("ST_S_SETTINGS_BASE", "");
            if (menuSettings != null && menuSettings.IsSettingVisible())
                m_menuRotSetup.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Basic-setup.png")), "ST_S_SETTINGS_BASE", "ST_L_SETTINGS_BASE");
            menuSettings = MenuSettings.GetSetting("ST_S_SETTINGS_ADVANCED", "");
            if (menuSettings != null && menuSettings.IsSettingVisible())
                m_menuRotSetup.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Advanced-setup.png")), "ST_S_SETTINGS_ADVANCED", "ST_L_SETTINGS_ADVANCED");
            menuSettings = MenuSettings.GetSetting("ST_S_SETTINGS_PRODUCT", "");
            if (menuSettings != null && menuSettings.IsSettingVisible())
                m_menuRotSetup.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/Product-Setup.png")), "ST_S_SETTINGS_PRODUCT", "ST_L_SETTINGS_PRODUCT");
            menuSettings = MenuSettings.GetSetting("ST_S_SETTINGS_APP", "");
            if (menuSettings != null && menuSettings.IsSettingVisible())
                m_menuRotSetup.AddMenu(new BitmapImage(new Uri(@"pack://application:,,,/Images/COM-setup.png")), "ST_S_SETTINGS_APP", "ST_L_SETTINGS_APP");

            // The saved menu position is clamped to the last entry, because entries may have
            // disappeared since the last visit. If no entry is visible, the position becomes -1.
            m_menuRotSetup.MenuNav = (Int16)Math.Min(m_menuRotSetup.MenuNav, m_menuRotSetup.ListMenu.Count - 1);

            m_menuRotCurrent = m_menuRotSetup;
            labelMenu.Content = m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav);
            m_sInfoMessage = m_menuRotCurrent.GetMenuInfo(m_menuRotCurrent.MenuNav);
            NavBar.Visibility = Visibility.Visible;
            MenuRot.Visibility = Visibility.Visible;
            UpdateNavRot(RotaryMenuInfo.MENU_ROT_TYPE.SETUP);
        }
        /// <summary>
        /// Shows the parameter list for one settings group, or for one submenu of it when sSubMenu
        /// is not empty.
        /// </summary>
        private void ShowSettings(string sTypeSetup, string sSubMenu)
		{
            // The settings refresh timer is paused while the data groups are re-read and the list
            // is built.
            m_timerShowSettings.IsEnabled = false;
            HideOtherScreens(Convert.ToInt16(Setup.Tag.ToString()), sTypeSetup, sSubMenu);
            m_dataTAC.ReadGroupAS(true);
            m_dataTAC.ReadGroupBS(true);
            m_dataTAC.ReadGroupCL(true);
            m_dataTAC.ReadGroupPS(true);
            m_dataTAC.ReadGroupST(true);
            MenuSettings menuSettings = MenuSettings.GetSetting(sTypeSetup, sSubMenu);
            // A missing or hidden top-level group returns to ShowInit and leaves this timer off. A
            // missing or hidden submenu keeps the timer running and shows no list.
            if (menuSettings == null || !menuSettings.IsSettingVisible())
            {
                if (sSubMenu == "")
                    ShowInit(false);
                else
                    m_timerShowSettings.IsEnabled = true;
                return;
            }

            m_sInfoMessage = menuSettings.DESCRIPTION_TEXT;
            // The title uses the translated submenu name when one is given, and the group name
            // otherwise.
            labelTitle.Content = sSubMenu == "" ? ShowDataTAC.GetTextTranslated(sTypeSetup) : ShowDataTAC.GetTextTranslated(sSubMenu);
            NavBar.Visibility = Visibility.Visible;
            Setup.Visibility = Visibility.Visible;

            m_arParToShow = menuSettings.GetParameterToShow();
            ShowParameters();
            m_timerShowSettings.IsEnabled = true;

            // Only the commissioning and model-selection groups start m_timerCommissiong.
            if (sTypeSetup == "ST_S_SETTINGS_COMMISSIONING" || sTypeSetup == "ST_S_SETTINGS_MODEL_SELECTION")
                m_timerCommissiong.IsEnabled = true;
        }
        private void ShowParameters()
        {
            // All slots are cleared first, so slots beyond the end of a short list stay empty.
            for (Int16 nParCnt = 0; nParCnt < m_nQMaxParToShow; nParCnt++)
            {
                m_arListParDesc[nParCnt].Content = "";
                m_arListParDesc[nParCnt].ToolTip = m_arListParDesc[nParCnt].Content;
                m_arListParVal[nParCnt].Content = "";
                m_arListParVal[nParCnt].ToolTip = m_arListParVal[nParCnt].Content;
            }

            // The first index is clamped so that the page stays full whenever there are enough
            // parameters. For example, with 10 parameters and 6 slots, the index is at most 4.
            // With 3 parameters, 3 - 6 is -3, so the index becomes 0.
            m_nIndexParToShow = (Int16)Math.Max(0, Math.Min(m_nIndexParToShow, m_arParToShow.Count - m_nQMaxParToShow));
            for (Int16 nParCnt = 0, nParShowCnt= m_nIndexParToShow; nParCnt < m_nQMaxParToShow && nParShowCnt < m_arParToShow.Count; nParCnt++, nParShowCnt++)
            {
                m_arListParDesc[nParCnt].Content = m_arParToShow[nParShowCnt].NAME_TEXT;
                m_arListParDesc[nParCnt].ToolTip = string.Format("{0}\r\n{1}", m_arListParDesc[nParCnt].Content, m_arParToShow[nParShowCnt].DESCRIPTION_TEXT);
                // The value text is printed with m_editDataTAC passed in, which is the parameter
                // that was last opened for editing.
                m_arListParVal[nParCnt].Content = m_arParToShow[nParShowCnt].GetPrintedValue(true, m_editDataTAC);
                m_arListParVal[nParCnt].ToolTip = m_arListParVal[nParCnt].Content;
            }
        }
        private void ShowSettingsEdit(ShowDataTAC showDataTAC)
        {
            HideOtherScreens(Convert.ToInt16(SetupEdit.Tag.ToString()), "", "");

            labelTitle.Content = showDataTAC.NAME_TEXT;
            m_sInfoMessage = showDataTAC.DESCRIPTION_TEXT;
            SettingsScreen.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ValidIcon.png"));
            labelMin.Content = Properties.Resources.ID_MIN;
            labelMax.Content = Properties.Resources.ID_MAX;
            labelCurrent.Content = Properties.Resources.ID_CURRENT;

            NavBar.Visibility = Visibility.Visible;
            SetupEdit.Visibility = Visibility.Visible;

            // m_editDataTAC becomes the parameter under edit. The other handlers and
            // ShowParameters read it from this field.
            m_editDataTAC = showDataTAC;
            // The edit buffer starts from the current value in unformatted form, the same text
            // that is placed in the text box below.
            m_editDataTAC.UpdateEditedValue(m_editDataTAC.GetPrintedValue(false));
            Int32 nValue = 0;
            // nValue is reused for both limits. A limit that GetLimitValue cannot provide leaves
            // its label empty.
            labelMinValue.Content = m_editDataTAC.GetLimitValue(ref nValue, false) ? m_editDataTAC.PrintValue(true, nValue) : "";
            labelMaxValue.Content = m_editDataTAC.GetLimitValue(ref nValue, true) ? m_editDataTAC.PrintValue(true, nValue) : "";
            labelCurValue.Content = m_editDataTAC.GetPrintedValue(true);
            textBoxSetupEdit.Text = m_editDataTAC.GetPrintedValue(false);
            labelUnitSetupEdit.Content = m_editDataTAC.GetPrintedUnit();

            // Focusing the box and selecting all of its text means the user's first keystroke
            // replaces the old value.
            textBoxSetupEdit.Focus();
            textBoxSetupEdit.SelectAll();
        }
        private void ShowSettingsSelect(ShowDataTAC showDataTAC) 
        {
            HideOtherScreens(Convert.ToInt16(SetupSelect.Tag.ToString()), "", "");

            labelTitle.Content = showDataTAC.NAME_TEXT;
            m_sInfoMessage = showDataTAC.DESCRIPTION_TEXT;
            SettingsScreen.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/ValidIcon.png"));

            NavBar.Visibility = Visibility.Visible;
            SetupSelect.Visibility = Visibility.Visible;

            m_editDataTAC = showDataTAC;            
            Int32 nValue = 0;
            // The value that is shown as selected starts from the parameter's current value. The
            // result of GetValue is ignored.
            showDataTAC.GetValue(ref nValue);
            m_editDataTAC.EDITING_VALUE = nValue;

            // The up/down arrows appear only when there are more discrete values than the four
            // buttons can show. The Tag is reset to "0" so that the list starts at the top.
            gridSelectSet_UP_DOWN.Visibility = m_editDataTAC.GetDiscreteValues().Count > 4 ? Visibility.Visible : Visibility.Collapsed;
            gridSelectSet_UP_DOWN.Tag = "0";
            ShowSettingsSelectVisible();
        }
        /// <summary>
        /// Fills the four select buttons from the discrete values, starting at the page position
        /// kept in the Tag of gridSelectSet_UP_DOWN.
        /// </summary>
        private void ShowSettingsSelectVisible()
        {
            List<KeyValuePair<string, ushort>> llDiscrValues = m_editDataTAC.GetDiscreteValues();
            Int16 nStart = Convert.ToInt16(gridSelectSet_UP_DOWN.Tag.ToString());
            // Each step of the page position skips two values. For example, Tag "1" drops the
            // first two values, and the buttons then show values 3 to 6. Twice the page position
            // must not be larger than the number of values.
            llDiscrValues.RemoveRange(0, 2 * nStart);
            Button[] arSelectButton = new Button[4];
            arSelectButton[0] = buttonSelSet1;
            arSelectButton[1] = buttonSelSet2;
            arSelectButton[2] = buttonSelSet3;
            arSelectButton[3] = buttonSelSet4;

            for (Int16 i = 0; i < arSelectButton.Length; i++)
            {
                // Buttons left over after the values run out are hidden rather than cleared.
                if (i >= llDiscrValues.Count)
                {
                    arSelectButton[i].Visibility = Visibility.Collapsed;
                    continue;
                }

                arSelectButton[i].Visibility = Visibility.Visible;
                arSelectButton[i].Content = llDiscrValues[i].Key;
                // The button Tag holds the numeric value it stands for. The border marks the
                // button whose value equals EDITING_VALUE.
                arSelectButton[i].Tag = string.Format("{0}", llDiscrValues[i].Value);
                arSelectButton[i].BorderBrush = m_editDataTAC.EDITING_VALUE == llDiscrValues[i].Value ? m_brushSelectButtonFocus : m_brushSelectButtonIdle;
            }
        }
        private void ShowMaintenance()
        {
            // The maintenance refresh timer is paused while the data groups are re-read and the
            // screen is filled. It is turned back on at the end.
            m_timerShowMaintenance.IsEnabled = false;
            HideOtherScreens(Convert.ToInt16(screenMaintenance.Tag.ToString()), "", "");
            m_dataTAC.ReadGroupAS(true);
            m_dataTAC.ReadGroupBS(true);
            m_dataTAC.ReadGroupCL(true);
            m_dataTAC.ReadGroupPS(true);
            m_dataTAC.ReadGroupST(true);

            labelTitle.Content = Properties.Resources.TIT_S_MAINTENANCE;
            m_sInfoMessage = Properties.Resources.TIT_L_MAINTENANCE;
            labelPeriodicMaint.Content = Properties.Resources.MA_S_MAINTENANCE_PERIOD;
            buttonMaintenance3.Content = Properties.Resources.MA_S_MAINTENANCE_3;
            buttonMaintenance12.Content = Properties.Resources.MA_S_MAINTENANCE_12;
            buttonMaintenance12Reset.Content = buttonMaintenance3Reset.Content = Properties.Resources.ID_RESET;
            labelDayToMaintenance3.Content = Properties.Resources.MA_S_MAINTENANCE_3_DAYS;
            labelDayToMaintenance12.Content = Properties.Resources.MA_S_MAINTENANCE_12_DAYS;
            labelPaAlarm.Content = Properties.Resources.MA_S_MAINTENANCE_PA;
            buttonMaintenancePa.Content = Properties.Resources.ID_OFF;
            buttonMaintenancePaInit.Content = Properties.Resources.MA_S_MAINTENANCE_PA_INIT;
            labelMaintenanceClogSup.Content = Properties.Resources.MA_S_MAINTENANCE_PA_CLOG_SUP;
            labelMaintenanceClogExh.Content = Properties.Resources.MA_S_MAINTENANCE_PA_CLOG_EXH;

            NavBar.Visibility = Visibility.Visible;
            screenMaintenance.Visibility = Visibility.Visible;

            // A period button is highlighted when GetMaintenancePeriodSet returns a value above 0.
            // The false argument is passed for the 3 button and true for the 12 button.
            buttonMaintenance3.Background = m_dataTAC.GetMaintenancePeriodSet(false) > 0 ? m_brushSelectButtonFocus : m_brushSelectButtonIdle;
            buttonMaintenance12.Background = m_dataTAC.GetMaintenancePeriodSet(true) > 0 ? m_brushSelectButtonFocus : m_brushSelectButtonIdle;
            // A GetPaAl value of 1 shows the On text with the focus brush. Any other value shows
            // Off with the idle brush.
            buttonMaintenancePa.Content = m_dataTAC.GetPaAl() == 1 ? Properties.Resources.ID_ON : Properties.Resources.ID_OFF;
            buttonMaintenancePa.Background = m_dataTAC.GetPaAl() == 1 ? m_brushSelectButtonFocus : m_brushSelectButtonIdle;

            UpdateMaintenance(false);

            m_timerShowMaintenance.IsEnabled = true;
        }
        #endregion HELP methods ---------------------------------------------------------------------------------------------
    }
}
