/*
 * Handlers for the main window's simulation commissioning tick, rotary menu and screen history
 * navigation, control buttons, setpoint steps and time-schedule screen, mostly reading from and
 * writing to m_dataTAC. Several controls keep state in their Tag strings or visibility, so a later
 * refresh can rebuild the display from the screen without going to the device. UpdateComfortButton
 * and ShowTimeSlots each have two sources: device reads when not driven by a user action, and
 * on-screen values when called right after one; in that case they set m_nUpdate to 40. Both switch
 * off their refresh timer while they run and switch it back on at every exit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using System.Windows.Threading;

using System.IO.Ports;
using System.Net.Sockets;
using System.Timers;
using DataTACLib;

using ModbusLib;

namespace TAC_PC_UI
{
   public partial class MainWindow : Window
   {
      /// <summary>
      /// Only runs in simulation mode. It rebuilds the record type only when exchanger, size and
      /// impeller are positive, unit type is non-negative, and at least one of the four differs
      /// from the cached m_n* values. Because the caches are updated before the lookup, a failed
      /// lookup is not retried until one of the parameters changes again.
      /// </summary>
      private void timerCommissiong_Tick(object sender, EventArgs e)
      {
         if (m_dataTAC.SIM_MODE == false)
         {
            return;
         }

         short nExchangerType = Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_EXCHANGER_TYPE"));
         short nUnitType = Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_UNIT_TYPE"));
         short nUnitSize = Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_UNIT_SIZE"));
         short nImpellerType = Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_IMPELLER_TYPE"));
         short nKitCA = Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_KIT_CA"));

         // Unit type may be 0, but the other three must be at least 1. A value of zero or less
         // means the setting is not yet known, so nothing is looked up.
         if (nExchangerType > 0 && nUnitType >= 0 && nUnitSize > 0 && nImpellerType > 0)
         {
            if ((nExchangerType != m_nExchangerType) || (nUnitType != m_nUnitType) || (nUnitSize != m_nUnitSize) || (nImpellerType != m_nImpellerType))
            {
               m_nExchangerType = nExchangerType;
               m_nUnitType = nUnitType;
               m_nUnitSize = nUnitSize;
               m_nImpellerType = nImpellerType;

               // A value of 1 gives "PX", and any other positive value gives "RX".
               string exchType = Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_EXCHANGER_TYPE")) == 1 ? "PX" : "RX";

               string typeTOP = "GLOBAL";
               // Unit type 0, or any value other than 1 or 2, leaves plain "GLOBAL"; 1 gives
               // "GLOBAL TOP" and 2 gives "GLOBAL LP".
               if (Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_UNIT_TYPE")) == 1) { typeTOP += " TOP"; }
               if (Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_UNIT_TYPE")) == 2) { typeTOP += " LP"; }

               // The size is padded to two digits: 5 gives "05" and 12 stays "12".
               string size = string.Format("{0:00}", Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_UNIT_SIZE")));
               // Example: exchanger 1, unit type 2, size 5, impeller 2 searches for "PX", "GLOBAL
               // LP", "05", "ZA".
               string impeller = Convert.ToInt16(ShowDataTAC.GetInternalValue("BS_S_IMPELLER_TYPE")) == 1 ? "ALU" : "ZA";

               int nRecordTypeFound = m_dataTAC.FindRecTypeFromSimPar(exchType, typeTOP, size, impeller);
               // Record numbers of zero or less mean no match, and the current record type is left
               // unchanged.
               if (nRecordTypeFound > 0)
               {
                  m_dataTAC.SetRecTypeCB(nRecordTypeFound);
               }

               // After a unit change the previously cached kit value is taken instead of the one
               // just read, and the cache is set to -1. This forces the check below to send
               // SetKitCA again, unless the cache was still -1. Example: cached 1 becomes nKitCA 1
               // and cache -1, so SetKitCA(true) is sent and the cache goes back to 1.
               nKitCA = m_nKitCA;
               m_nKitCA = -1;
            }
         }

         // Kit CA is sent only when it differs from the cache. Only the value 1 means enabled; 0
         // or any other value sends false.
         if (nKitCA != m_nKitCA)
         {
            m_dataTAC.SetKitCA((nKitCA == 1 ? true : false));
            m_nKitCA = nKitCA;
         }         
         return;
      }

      /// <summary>
      /// Fills five image slots around the current menu position: Nav0 is the current entry, Nav1
      /// and Nav2 the next two, Nav1M and Nav2M the previous two, all wrapping modulo the image
      /// count. The menuRotType argument is not read here.
      /// </summary>
      private void UpdateNavRot(RotaryMenuInfo.MENU_ROT_TYPE menuRotType)
      {
         Nav0.Source = m_menuRotCurrent.ListImageMenuRot[m_menuRotCurrent.MenuNav];
         Nav1.Source = m_menuRotCurrent.ListImageMenuRot[(m_menuRotCurrent.MenuNav + 1) % m_menuRotCurrent.ListImageMenuRot.Count];
         Nav2.Source = m_menuRotCurrent.ListImageMenuRot[(m_menuRotCurrent.MenuNav + 2) % m_menuRotCurrent.ListImageMenuRot.Count];

         // Count-1 and Count-2 are added before the modulo so the index never goes negative.
         // Example with 5 images and MenuNav 0: Nav1M uses index 4 and Nav2M uses index 3. An
         // empty image list would make the modulo divide by zero.
         Nav1M.Source = m_menuRotCurrent.ListImageMenuRot[((m_menuRotCurrent.ListImageMenuRot.Count - 1) + m_menuRotCurrent.MenuNav) % m_menuRotCurrent.ListImageMenuRot.Count];
         Nav2M.Source = m_menuRotCurrent.ListImageMenuRot[((m_menuRotCurrent.ListImageMenuRot.Count - 2) + m_menuRotCurrent.MenuNav) % m_menuRotCurrent.ListImageMenuRot.Count];

         labelMenu.Content = m_menuRotCurrent.GetMenuTitle(m_menuRotCurrent.MenuNav);
      }

      private void Back_MouseDown(object sender, MouseButtonEventArgs e)
      {
         GoBack();
      }

      /// <summary>
      /// The three parallel lists form a screen history whose last entry is the screen on display.
      /// With more than one entry, the last one is dropped from each list and the new last entry is
      /// shown. Example: indexes [0,3,7] show screen 3 and become [0,3]. With one entry or none,
      /// the lists stay unchanged and screen 0 with empty type and subtype is shown.
      /// </summary>
      private void GoBack()
      {
         short nIndexScreenToShow = 0;
         string sTypeScreenToShow = "";
         string sSubTypeScreenToShow = "";
         // All three lists are checked so that reading Count-2 cannot go out of range if their
         // lengths ever differ.
         if ((m_arIndexScreenToShow.Count > 1) && (m_arTypeScreenToShow.Count > 1) && (m_arSubTypeScreenToShow.Count > 1))
         {
            nIndexScreenToShow = m_arIndexScreenToShow[m_arIndexScreenToShow.Count - 2];
            sTypeScreenToShow = m_arTypeScreenToShow[m_arTypeScreenToShow.Count - 2];
            sSubTypeScreenToShow = m_arSubTypeScreenToShow[m_arSubTypeScreenToShow.Count - 2];
            m_arIndexScreenToShow.RemoveAt(m_arIndexScreenToShow.Count - 1);
            m_arTypeScreenToShow.RemoveAt(m_arTypeScreenToShow.Count - 1);
            m_arSubTypeScreenToShow.RemoveAt(m_arSubTypeScreenToShow.Count - 1);
         }
         ShowScreen(nIndexScreenToShow, sTypeScreenToShow, sSubTypeScreenToShow);
      }

      /// <summary>
      /// Redisplays the last history entry without removing it, or screen 0 with empty type and
      /// subtype when any list is empty.
      /// </summary>
      private void ShowCurrentScreen()
      {
         short nIndexScreenToShow = 0;
         string sTypeScreenToShow = "";
         string sSubTypeScreenToShow = "";
         if ((m_arIndexScreenToShow.Count > 0) && (m_arTypeScreenToShow.Count > 0)  && (m_arSubTypeScreenToShow.Count > 0))
         {
            nIndexScreenToShow = m_arIndexScreenToShow[m_arIndexScreenToShow.Count - 1];
            sTypeScreenToShow = m_arTypeScreenToShow[m_arTypeScreenToShow.Count - 1];
            sSubTypeScreenToShow = m_arSubTypeScreenToShow[m_arSubTypeScreenToShow.Count - 1];
         }
         ShowScreen(nIndexScreenToShow, sTypeScreenToShow, sSubTypeScreenToShow);
      }

      private void Home_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // Only the index history is cleared before ShowInit(true) rebuilds the start screen.
         m_arIndexScreenToShow.Clear();
         ShowInit(true);
      }

      private void info_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The icon's role is chosen by its image file. The left-arrow image steps the info menu
         // back; any other image opens a modal popup with m_sInfoMessage and title style 1.
         if (info.Source.ToString().IndexOf("infoLeft.") >= 0)
         {
            MenuInfoMove(false);
         }
         else
         {
            List<string> l = new List<string> { m_sInfoMessage };
            List<short> titleStyle = new List<short> { 1 };
            PopupMes p = new PopupMes(l, titleStyle, -1) {Title = ""};
            p.ShowDialog();
         }
      }

      private void Settings_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The same icon serves three roles, chosen by the image currently loaded. The settings
         // image opens the base settings screen, the valid image commits the edit, and the
         // right-arrow image steps the info menu forward. Any other image does nothing.
         if (SettingsScreen.Source.ToString().IndexOf("SettingsIcon.") >= 0)
         {
            ShowSettings("ST_S_SETTINGS_BASE", "");
         }
         else if (SettingsScreen.Source.ToString().IndexOf("ValidIcon.") >= 0)
         {
            // The typed text must be stored before UpdateValueFromEditing applies it. GoBack then
            // leaves the edit screen by popping its history entry.
            m_editDataTAC.UpdateEditedValue(textBoxSetupEdit.Text);
            m_editDataTAC.UpdateValueFromEditing();
            GoBack();
         }
         else if (SettingsScreen.Source.ToString().IndexOf("infoRight.") >= 0)
         {
            MenuInfoMove(true);
         }
      }

      private void NavLeft_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // Passing false makes the screen read its values from the device rather than from the
         // current display.
         ShowSeasonManager(false);
      }

      private void NavCenter_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // false selects the device-reading path of ShowTimeSlots, which also requests the week's
         // slot data.
         ShowTimeSlots(false);
      }

      private void ControlButtonStart_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The button's Tag holds the current state: "0" requests 1 (start), and any other Tag
         // requests 0.
         UpdateControlButtons(true, (short)(this.ControlButtonStart.Tag.ToString() == "0" ? 1 : 0));
      }

      /// <summary>
      /// Cycles the fan speed kept in the button Tag and returns without change if the operating
      /// mode cannot be read. Tag 1 goes to 2, but skips to 3 when GetFixedOperatingMode is false
      /// for the mode. Tag 2 goes to 3, Tag 3 goes to speed 1 with auto on, and any other value
      /// goes to speed 1 with auto off. A non-numeric Tag makes Convert.ToInt32 throw.
      /// </summary>
      private void ControlButtonSpeed_MouseDown(object sender, MouseButtonEventArgs e)
      {
         DataTAC.OPERATING_MODE operatingMode = DataTAC.OPERATING_MODE.UNDEFINED;
         if (! m_dataTAC.GetOperatingModeSet(ref operatingMode))
         {
            return;
         }
         short nSpeed = 0, nAuto = 0;
         if ((Convert.ToInt32(this.ControlButtonSpeed.Tag.ToString()) >= 1) && (Convert.ToInt32(this.ControlButtonSpeed.Tag.ToString()) < 3))
         {
            nSpeed = (short)(Convert.ToInt32(this.ControlButtonSpeed.Tag.ToString()) + 1);
            // Example: Tag "1" in a mode that is not fixed gives speed 2, which is raised to 3, so
            // speed 2 is never offered there.
            if ((nSpeed == 2) && (! m_dataTAC.GetFixedOperatingMode(operatingMode)))
            {
               nSpeed++;
            }
         }
         else if (Convert.ToInt32(this.ControlButtonSpeed.Tag.ToString()) == 3)
         {
            nSpeed = 1; nAuto = 1;
         }
         else
         {
            nSpeed = 1;
         }

         // Auto is sent before speed, and the buttons are then redrawn from the chosen values, not
         // reread from the device.
         m_dataTAC.UserAuto(nAuto);
         m_dataTAC.UserSpeed(nSpeed);
         UpdateControlButtons(true, -1, nSpeed, nAuto);
      }

      private void ControlButtonBoost_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The Tag is tested twice with the same result, so the value sent and the value drawn
         // match: "0" turns boost on and anything else turns it off.
         m_dataTAC.UserBoost((short)(this.ControlButtonBoost.Tag.ToString() == "0" ? 1 : 0));
         UpdateControlButtons(true, -1, -1, -1, (short)(this.ControlButtonBoost.Tag.ToString() == "0" ? 1 : 0));
      }

      /// <summary>
      /// Cycles comfort through the Tag states that UpdateComfortButton sets: "0" heat, "1" cool,
      /// "2" off. From heat it goes to cool if a postcooler exists, otherwise to off. From cool it
      /// goes to off. From off it goes to heat if a postheater exists, otherwise to cool. Nothing
      /// changes if either presence query fails.
      /// </summary>
      private void ControlButtonComfort_MouseDown(object sender, MouseButtonEventArgs e)
      {
         bool bHeat = false, bCool = false;
         if (! m_dataTAC.HasPostcooler(ref bCool))
         {
            return;
         }
         if (! m_dataTAC.HasPostheater(ref bHeat))
         {
            return;
         }

         short nHeatEnabled = 0, nCoolEnabled = 0;
         if (this.ControlButtonComfort.Tag.ToString() == "0")
         {
            m_dataTAC.EnableComfort(false, bCool);
            nCoolEnabled = (short)(bCool ? 1 : 0);
         }
         else if (this.ControlButtonComfort.Tag.ToString() == "1")
         {
            m_dataTAC.EnableComfort(false, false);
         }
         else
         {
            // Example: no postheater but a postcooler gives EnableComfort(false, true), heat 0 and
            // cool 1, so the button shows cool.
            m_dataTAC.EnableComfort(bHeat, !bHeat);
            nHeatEnabled = (short)(bHeat ? 1 : 0);
            nCoolEnabled = (short)((! bHeat) & bCool ? 1 : 0);
         }

         UpdateComfortButton(true, nHeatEnabled, nCoolEnabled);
      }

      /// <summary>
      /// Redraws the comfort button and the three setpoint rows. It saves and pauses
      /// m_timerShowControl, and every return path restores the saved state. Without a user action,
      /// heater, cooler, change-over and the three setpoints all come from the device, and any
      /// failed read returns with the display untouched.
      /// </summary>
      private void UpdateComfortButton(bool bAfterUserAction, short nUserHeatEnabled = -1, short nUserCoolEnabled = -1)
      {
         bool bTimerShowControlState = m_timerShowControl.IsEnabled;
         m_timerShowControl.IsEnabled = false;

         bool bHeat = false, bCool = false;
         bool bUserHeat = (nUserHeatEnabled == 1), bUserCool = (nUserCoolEnabled == 1);
         short nChangeOver = 0;
         double fFreecoolSp = 0.0, fHeatSp = 0.0, fCoolSp = 0.0;
         if ( ! bAfterUserAction)
         {
             if (! m_dataTAC.HasPostheater(ref bHeat))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
             if (!m_dataTAC.HasPostcooler(ref bCool))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
             if (!m_dataTAC.GetChangeOver(ref nChangeOver))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
             if (!m_dataTAC.GetFreecoolingT(ref fFreecoolSp))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
             if (!m_dataTAC.GetHeatSP(ref fHeatSp))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
             if (!m_dataTAC.GetCoolSP(ref fCoolSp))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
         }

         // After a user action the values are rebuilt from the screen: change-over from the
         // container Tag, heater and cooler from setpoint-row visibility, and setpoints from the
         // label text. A null Tag means the device path has not run yet, so the method returns.
         if ((bAfterUserAction))
         {
             if (this.ControlButtonComfortContainer.Tag == null)
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
             nChangeOver = Convert.ToInt16(this.ControlButtonComfortContainer.Tag.ToString());
             bHeat = (HeatSP.Visibility == Visibility.Visible);
             bCool = (CoolSP.Visibility == Visibility.Visible);
             fFreecoolSp = Convert.ToDouble(this.ControlTextFreecoolSetpointT.Content);
             fHeatSp = Convert.ToDouble(this.ControlTextHeatSetpointT.Content);
             fCoolSp = Convert.ToDouble(this.ControlTextCoolSetpointT.Content);
             m_nUpdate = 40;
         }

         // The change-over value is kept in the container Tag so the next user-action refresh can
         // read it without asking the device.
         this.ControlButtonComfortContainer.Tag = String.Format("{0}", nChangeOver);

         // The user heat and cool flags are read from the device only when the caller passed
         // neither value, meaning both are -1.
         if ((nUserHeatEnabled == -1) && (nUserCoolEnabled == -1))
         {
             if (!m_dataTAC.IsUserHeatEnabled(ref bUserHeat))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
             if (!m_dataTAC.IsUserCoolEnabled(ref bUserCool))
             {
                 m_timerShowControl.IsEnabled = bTimerShowControlState;
                 return;
             }
         }

         // The comfort control is hidden when the unit has neither heater nor cooler, or when
         // change-over is 1.
         this.ControlButtonComfort.Visibility = this.ControlButtonComfortContainer.Visibility = this.ControlTextComfort.Visibility = (! bHeat && ! bCool) || (nChangeOver == 1) ? Visibility.Hidden : Visibility.Visible;
         // Heat wins when both user flags are set. The Tag number written here is what
         // ControlButtonComfort_MouseDown reads on the next click.
         if (this.ControlButtonComfort.Visibility == Visibility.Visible & bUserHeat)
         {
            this.ControlButtonComfort.Tag = String.Format("{0}", 0);
            this.ControlTextComfort.Content = "+";
            this.ControlButtonComfort.Source = new BitmapImage(new Uri("pack://application:,,,/Images/ControlButtonComfortHeat.png"));
         }
         else if (this.ControlButtonComfort.Visibility == Visibility.Visible & bUserCool)
         {
            this.ControlButtonComfort.Tag = String.Format("{0}", 1);
            this.ControlTextComfort.Content = "-";
            this.ControlButtonComfort.Source = new BitmapImage(new Uri("pack://application:,,,/Images/ControlButtonComfortCool.png"));
         }
         else if (this.ControlButtonComfort.Visibility == Visibility.Visible)
         {
            this.ControlButtonComfort.Tag = String.Format("{0}", 2);
            this.ControlTextComfort.Content = "OFF";
            this.ControlButtonComfort.Source = new BitmapImage(new Uri("pack://application:,,,/Images/ControlButtonComfortStop.png"));
         }

         // Under change-over (1) only the heat row shows, relabelled as comfort. Cool and freecool
         // rows need change-over 0, and freecool also needs an RX unit or a modulating bypass.
         this.HeatSP.Visibility = (bHeat || nChangeOver == 1) ? Visibility.Visible : Visibility.Hidden;
         this.CoolSP.Visibility = (bCool && (nChangeOver == 0)) ? Visibility.Visible : Visibility.Hidden;
         this.FreecoolSP.Visibility = (m_dataTAC.RX || m_dataTAC.HasModulatingBypass()) && (nChangeOver == 0) ? Visibility.Visible : Visibility.Hidden;

         this.ControlTextHeatSetpoint.Content = (nChangeOver == 0 ? TAC_PC_UI.Properties.Resources.CTL_SP_HEAT : TAC_PC_UI.Properties.Resources.CTL_SP_COMFORT);
         this.ControlTextCoolSetpoint.Content = TAC_PC_UI.Properties.Resources.CTL_SP_COOL;
         this.ControlTextFreecoolSetpoint.Content = TAC_PC_UI.Properties.Resources.CTL_SP_FREECOOL;

         // Setpoints are shown with one decimal. The setpoint buttons parse this text back, so it
         // must stay numeric.
         this.ControlTextHeatSetpointT.Content = String.Format("{0:0.0}", fHeatSp);
         this.ControlTextCoolSetpointT.Content = String.Format("{0:0.0}", fCoolSp);
         this.ControlTextFreecoolSetpointT.Content = String.Format("{0:0.0}", fFreecoolSp);

         m_timerShowControl.IsEnabled = bTimerShowControlState;
         return;
      }

      private void ControlHeatSPL_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // Each click moves the setpoint by 0.5 from the text on screen. Example: 21.0 becomes
         // 20.5. No limit is applied here; the new value is sent to the device and then displayed.
         double fHeatSp = Convert.ToDouble(this.ControlTextHeatSetpointT.Content.ToString()) - 0.5;
         m_dataTAC.SetHeatSP(fHeatSp);
         this.ControlTextHeatSetpointT.Content = String.Format("{0:0.0}", fHeatSp);
      }

      private void ControlHeatSPR_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // Same 0.5 step upward. Example: 21.0 becomes 21.5.
         double fHeatSp = Convert.ToDouble(this.ControlTextHeatSetpointT.Content.ToString()) + 0.5;
         m_dataTAC.SetHeatSP(fHeatSp);
         this.ControlTextHeatSetpointT.Content = String.Format("{0:0.0}", fHeatSp);
      }

      private void ControlCoolSPL_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The cool setpoint is lowered by 0.5 from its displayed value and sent with SetCoolSP.
         double fCoolSp = Convert.ToDouble(this.ControlTextCoolSetpointT.Content.ToString()) - 0.5;
         m_dataTAC.SetCoolSP(fCoolSp);
         this.ControlTextCoolSetpointT.Content = String.Format("{0:0.0}", fCoolSp);
      }

      private void ControlCoolSPR_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The cool setpoint is raised by 0.5 and sent before the label is updated.
         double fCoolSp = Convert.ToDouble(this.ControlTextCoolSetpointT.Content.ToString()) + 0.5;
         m_dataTAC.SetCoolSP(fCoolSp);
         this.ControlTextCoolSetpointT.Content = String.Format("{0:0.0}", fCoolSp);
      }

      private void ControlFreecoolSPL_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The freecooling setpoint is lowered by 0.5 from its displayed value.
         double fFreecoolSp = Convert.ToDouble(this.ControlTextFreecoolSetpointT.Content.ToString()) - 0.5;
         m_dataTAC.SetFreecoolSP(fFreecoolSp);
         this.ControlTextFreecoolSetpointT.Content = String.Format("{0:0.0}", fFreecoolSp);
      }

      private void ControlFreecoolSPR_MouseDown(object sender, MouseButtonEventArgs e)
      {
         // The freecooling setpoint is raised by 0.5 and sent with SetFreecoolSP.
         double fFreecoolSp = Convert.ToDouble(this.ControlTextFreecoolSetpointT.Content.ToString()) + 0.5;
         m_dataTAC.SetFreecoolSP(fFreecoolSp);
         this.ControlTextFreecoolSetpointT.Content = String.Format("{0:0.0}", fFreecoolSp);
      }

      /// <summary>
      /// Draws the time-slot editor for the slot in TimeSlots.Tag (0 to 5) and the day in
      /// TS_DAY_NAME.Tag. With bForceRefresh false, values are read from the device, and any failed
      /// read returns early, leaving the display unchanged. With true, values are rebuilt from the
      /// controls, so local edits redraw at once. m_timerTimeSchedules is off during the update and
      /// is switched on at every exit, even if it was off before.
      /// </summary>
      private void ShowTimeSlots(bool bForceRefresh = true)
      {
         if (bForceRefresh)
         {
             m_nUpdate = 40;
         }
         HideOtherScreens(Convert.ToInt16(this.TimeSchedule.Tag.ToString()));
         m_timerTimeSchedules.IsEnabled = false;

         labelTitle.Content = TAC_PC_UI.Properties.Resources.TD_S_TIME_SCHEDULE;
         m_sInfoMessage = TAC_PC_UI.Properties.Resources.TD_L_TIME_SCHEDULE;

         rectangleTS1.Fill = m_brushControlColorIdleTS;
         rectangleTS2.Fill = m_brushControlColorIdleTS;
         rectangleTS3.Fill = m_brushControlColorIdleTS;
         rectangleTS4.Fill = m_brushControlColorIdleTS;
         rectangleTS5.Fill = m_brushControlColorIdleTS;
         rectangleTS6.Fill = m_brushControlColorIdleTS;

         TS1.Text = string.Format("{0}", TAC_PC_UI.Properties.Resources.TS_TIME_SLOT_1);
         TS2.Text = string.Format("{0}", TAC_PC_UI.Properties.Resources.TS_TIME_SLOT_2);
         TS3.Text = string.Format("{0}", TAC_PC_UI.Properties.Resources.TS_TIME_SLOT_3);
         TS4.Text = string.Format("{0}", TAC_PC_UI.Properties.Resources.TS_TIME_SLOT_4);
         TS5.Text = string.Format("{0}", TAC_PC_UI.Properties.Resources.TS_TIME_SLOT_5);
         TS6.Text = string.Format("{0}", TAC_PC_UI.Properties.Resources.TS_TIME_SLOT_6);

         labelTS_Start.Content = TAC_PC_UI.Properties.Resources.TS_START_TIME;
         labelTS_Mode.Content = TAC_PC_UI.Properties.Resources.TS_CONTROL_MODE;
         labelTS_SP_COOL.Content = TAC_PC_UI.Properties.Resources.CTL_SP_COOL;

         short nSlot = Convert.ToInt16(this.TimeSlots.Tag.ToString());
         short nDayName = Convert.ToInt16(this.TS_DAY_NAME.Tag.ToString());
         // Day names 7 and 8 are grouped entries: 7 reads and writes day 0 and also copies writes
         // to days 1 to 4, while 8 uses day 5 and copies to day 6. Example: day name 8 reads day 5
         // and writes days 5 and 6. The unmapped name is still used for the day label.
         short nDay = nDayName;
         if (nDay == 7)
         {
            nDay = 0;
         }
         else if (nDay == 8)
         {
            nDay = 5;
         }

         // Hour and minute start at -2 so that an unread value still counts as unset for the reset
         // check below.
         short nUserMode = 0, nTsHour = -2, nTsMinute = -2, nTsSpeed = -1;
         DataTAC.OPERATING_MODE nTsMode = DataTAC.OPERATING_MODE.UNDEFINED; 
         bool bHeat = false, bCool = false;
         double fSetHeat = 0.0, fSetCool = 0.0;
         if (bForceRefresh == false)
         {
            // The week is asked for before the shown slot's values are read, so that a slot not
            // read yet arrives by a later tick.
            m_dataTAC.ReadGroupTS(true);
            if (!m_dataTAC.GetChangeOver(ref nUserMode))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.GetTimeSlotHour(ref nTsHour, nSlot, nDay))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.GetTimeSlotMinute(ref nTsMinute, nSlot, nDay))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.GetTimeSlotWorkingMode(ref nTsMode, nSlot, nDay))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.GetTimeSlotSetpoint(ref nTsSpeed, nSlot, nDay))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.HasPostheater(ref bHeat))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.GetTimeSlotSetpointHeat(ref fSetHeat, nSlot, nDay))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.HasPostcooler(ref bCool))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            if (!m_dataTAC.GetTimeSlotSetpointCool(ref fSetCool, nSlot, nDay))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            // The post-increment compares the old value, so the BS group is requested on the 11th
            // successful pass and the counter is then reset to 0.
            if (m_nQTickShow++ == 10)
            {
               m_dataTAC.ReadGroupBS(true);
               m_nQTickShow = 0;
            }
            ShowTime(true, true);
         }
         else
         {
            // In refresh mode the user mode comes back from the Tag stored on the heat rectangle
            // during the previous draw. A missing Tag means 0.
            if (this.rectangleTS_T_HEAT.Tag != null)
            {
               nUserMode = Convert.ToInt16(this.rectangleTS_T_HEAT.Tag.ToString());
            }
            else
            {
               nUserMode = 0;
            }
            // "--" marks an unset time and maps to -1.
            nTsHour = (short)(labelTS_Hour.Content.ToString() == "--" ? -1 : Convert.ToInt32(labelTS_Hour.Content.ToString()));
            nTsMinute = (short)(labelTS_Minute.Content.ToString() == "--" ? -1 : Convert.ToInt32(labelTS_Minute.Content.ToString()));
            if (labelTS_Mode_Set.Tag != null)
            {
               nTsMode = (DataTAC.OPERATING_MODE)Convert.ToInt16(this.labelTS_Mode_Set.Tag);
            }
            else
            {
               nTsMode = 0;
            }
            if (this.rectangleTS_ButtonSpeed.Tag != null)
            {
               // The speed button Tag is negated to give nTsSpeed. A null Tag gives speed 0.
               nTsSpeed = (short)(-Convert.ToInt16(this.rectangleTS_ButtonSpeed.Tag));
            }
            else
            {
               nTsSpeed = 0;
            }
            bHeat = (this.labelTS_SP_HEAT.Tag != null && (bool)this.labelTS_SP_HEAT.Tag == true);
            // Text that is not a number leaves the heat setpoint at 0.0 instead of throwing.
            try 
            {
               fSetHeat = Convert.ToDouble(labelTS_SP_HEAT_T.Content.ToString());
            }
            catch(FormatException) 
            {
            }
            bCool = (this.labelTS_SP_COOL.Tag != null && (bool)this.labelTS_SP_COOL.Tag == true);
            try 
            {
               fSetCool = Convert.ToDouble(labelTS_SP_COOL_T.Content.ToString());
            }
            catch(FormatException) 
            {
            }
         }

         // Stored so a later forced refresh can recover the user mode; 0 labels the row heat,
         // anything else comfort.
         this.rectangleTS_T_HEAT.Tag = String.Format("{0}", nUserMode);
         this.labelTS_SP_HEAT.Content = (nUserMode == 0 ? TAC_PC_UI.Properties.Resources.CTL_SP_HEAT : TAC_PC_UI.Properties.Resources.CTL_SP_COMFORT);

         this.NavBar.Visibility = Visibility.Visible;
         this.TimeSchedule.Visibility = Visibility.Visible;

         // Only the control whose name matches m_sFocusCtrlTS gets the focus brush; every other
         // control is drawn idle.
         this.rectangleTS_Hour.Fill = this.m_sFocusCtrlTS == this.rectangleTS_Hour.Name ? this.m_brushControlColorFocusTS : this.m_brushControlColorIdleTS;
         this.rectangleTS_Minute.Fill = this.m_sFocusCtrlTS == this.rectangleTS_Minute.Name ? this.m_brushControlColorFocusTS : this.m_brushControlColorIdleTS;
         this.rectangleTS_Mode.Fill = this.m_sFocusCtrlTS == this.rectangleTS_Mode.Name ? this.m_brushControlColorFocusTS : this.m_brushControlColorIdleTS;
         this.rectangleTS_T_HEAT.Fill = this.m_sFocusCtrlTS == this.rectangleTS_T_HEAT.Name ? this.m_brushControlColorFocusTS : this.m_brushControlColorIdleTS;
         this.rectangleTS_T_COOL.Fill = this.m_sFocusCtrlTS == this.rectangleTS_T_COOL.Name ? this.m_brushControlColorFocusTS : this.m_brushControlColorIdleTS;

         this.TS_DAY_NAME.Content = GetTextForDayOfWeek(nDayName);

         // The selected slot, 0 to 5, is highlighted among the six slot rectangles.
         rectangleTS1.Fill = (nSlot == 0 ? m_brushControlColorFocusTS : m_brushControlColorIdleTS);
         rectangleTS2.Fill = (nSlot == 1 ? m_brushControlColorFocusTS : m_brushControlColorIdleTS);
         rectangleTS3.Fill = (nSlot == 2 ? m_brushControlColorFocusTS : m_brushControlColorIdleTS);
         rectangleTS4.Fill = (nSlot == 3 ? m_brushControlColorFocusTS : m_brushControlColorIdleTS);
         rectangleTS5.Fill = (nSlot == 4 ? m_brushControlColorFocusTS : m_brushControlColorIdleTS);
         rectangleTS6.Fill = (nSlot == 5 ? m_brushControlColorFocusTS : m_brushControlColorIdleTS);

         this.labelTS_Hour.Content = (nTsHour >= 0 ? String.Format("{0:00}", nTsHour) : "--");
         this.labelTS_Minute.Content = (nTsMinute >= 0 ? String.Format("{0:00}", nTsMinute) : "--");

         // A slot with no start time is treated as stopped. Its heat and cool setpoints are then
         // replaced below by the unit's general setpoints and copied to the grouped days.
         bool bResetFromStop = (nTsHour < 0) || (nTsMinute < 0);

         // A speed of zero with a real operating mode is inconsistent, so the slot is reset to
         // mode UNDEFINED with setpoint -1; the same reset is copied to the days the grouped entry
         // covers.
         if ((nTsSpeed == 0) && (nTsMode != DataTAC.OPERATING_MODE.UNDEFINED))
         {
             // The displayed speed becomes 1, while the device receives setpoint -1 for this slot.
             nTsSpeed = 1;
             nTsMode = DataTAC.OPERATING_MODE.UNDEFINED;

             m_dataTAC.SetTimeSlotWorkingMode(nTsMode, nSlot, nDay);
             m_dataTAC.SetTimeSlotSetpoint(-1, nSlot, nDay);

             if (nDayName == 7)
             {
                for (short i = 1; i <= 4; i++)
                {
                   m_dataTAC.SetTimeSlotWorkingMode(nTsMode, nSlot, (short)(i));
                   m_dataTAC.SetTimeSlotSetpoint(-1, nSlot, (short)(i));
                }
             }
             else if (nDayName == 8)
             {
                m_dataTAC.SetTimeSlotWorkingMode(nTsMode, nSlot, 6);
                m_dataTAC.SetTimeSlotSetpoint(-1, nSlot, 6);
             }
         }
         //
         //  Operating mode
         //

         UpdateOperatingModeTS(bForceRefresh, nTsMode);
         
         //
         //  Speeds 
         //
         if (!UpdateSpeedTS(bForceRefresh, nTsSpeed, nTsMode))
         {
             // If the speed row cannot be drawn, the setpoint rows are skipped and only the timer
             // is restored.
             m_timerTimeSchedules.IsEnabled = true;
             return;
         }
         
         //
         //  SP-HEAT
         //
         this.labelTS_SP_HEAT.Visibility = this.rectangleTS_T_HEAT.Visibility = this.labelTS_SP_HEAT_T.Visibility = this.labelTS_SP_HEAT_DEGREE.Visibility = (bHeat || nUserMode == 1) ? Visibility.Visible : Visibility.Hidden;

         // Heater presence is kept in the Tag so the forced-refresh path can rebuild bHeat from
         // it.
         this.labelTS_SP_HEAT.Tag = bHeat;

         // Example: a slot showing "--" for its hour takes the current heat setpoint, writes it to
         // the slot, and with day name 7 also writes it to days 1 to 4.
         if (bResetFromStop)
         {
            if (!m_dataTAC.GetHeatSP(ref fSetHeat))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            m_dataTAC.SetTimeSlotSetpointHeat(fSetHeat, nSlot, nDay);

            if (nDayName == 7)
            {
               for (short i = 1; i <= 4; i++)
               {
                  m_dataTAC.SetTimeSlotSetpointHeat(fSetHeat, nSlot, i);
               }
            }
            else if (nDayName == 8)
            {
               m_dataTAC.SetTimeSlotSetpointHeat(fSetHeat, nSlot, 6);
            }
         }
         // The shown value is either the slot's own setpoint or the general one copied in above.
         this.labelTS_SP_HEAT_T.Content = string.Format("{0:0.0}", fSetHeat);

         //
         //  SP-COOL
         //
         this.labelTS_SP_COOL.Visibility = this.rectangleTS_T_COOL.Visibility = this.labelTS_SP_COOL_T.Visibility = this.labelTS_SP_COOL_DEGREE.Visibility = (bCool && (nUserMode == 0)) ? Visibility.Visible : Visibility.Hidden;

         // Cooler presence is stored for the same forced-refresh rebuild as heat.
         this.labelTS_SP_COOL.Tag = bCool;

         // The cool setpoint follows the same reset and day-group copy as the heat setpoint.
         if (bResetFromStop)
         {
            if (!m_dataTAC.GetCoolSP(ref fSetCool))
            {
               m_timerTimeSchedules.IsEnabled = true;
               return;
            }
            m_dataTAC.SetTimeSlotSetpointCool(fSetCool, nSlot, nDay);

            if (nDayName == 7)
            {
               for (short i = 1; i <= 4; i++)
               {
                  m_dataTAC.SetTimeSlotSetpointCool(fSetCool, nSlot, i);
               }
            }
            else if (nDayName == 8)
            {
               m_dataTAC.SetTimeSlotSetpointCool(fSetCool, nSlot, 6);
            }
         }
         this.labelTS_SP_COOL_T.Content = string.Format("{0:0.0}", fSetCool);

         // Reached only when every step succeeded, so the next timer tick can refresh the slot
         // again.
         m_timerTimeSchedules.IsEnabled = true;
         return;
      }
   }
}
