/*
 * Runs the window's link with the TAC board on timers: a start timer polls until the board returns
 * valid general data, then hands over to a communication timer. Each pass of the communication
 * timer feeds queued read and write completions into m_dataTAC, issues the next Modbus reads and
 * writes, redraws the current screen and checks for Modbus timeouts. Language and icon are
 * re-derived from board data after each pass of either timer, falling back to values stored under
 * internal keys. A separate timer animates the init screen until connected, and HideOtherScreens
 * keeps a history of shown screens and collapses every panel but the one requested.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Globalization;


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
        /// <summary>
        /// Retries on each tick until the board answers. On success it clears the factory-reset
        /// DOING state, so that the communication timer does not hand straight back to this timer,
        /// and sets m_bConnected, which timerInitRot reads to leave the init screen.
        /// </summary>
        private void timerTickStartCom_Tick(object sender, EventArgs e)
        {
            m_timerStartCom.IsEnabled = false;

          

            UpdateLanguage();
            UpdateIcon();

            //check com with board
            if (!m_dataTAC.HasValidGeneralDataFromBoardAsynchronous())
            {
                //get first general data timeout
                if (m_nQTickCheck++ >= 1000)
                {
                    m_nQTickCheck = 0;
                    m_timerStartCom.IsEnabled = false;       //stop Check
                    return;
                }
                m_timerStartCom.IsEnabled = true;
                return;
            }

            m_dataTAC.FactoryResetDone = DataTAC.FACTORY_RESET.DONE;
            // The count restarts at zero, so a later hand-back after a factory reset gets a full
            // 1000-tick window again.
            m_nQTickCheck = 0;
            m_timerCom.IsEnabled = true;
            m_bConnected = true;
        }

        private void timerTickCom_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the tick runs so a slow pass cannot overlap the next
            // tick; every exit path except an unexpected exception turns it back on, but for the
            // factory-reset exit, which hands over to the start timer instead.
            m_timerCom.IsEnabled = false;

            try
            {
                // ReadDoneEvent runs over a snapshot instead of over m_arEventReadDone itself, and
                // the shared list is emptied for new completions.
                List<Dictionary<int, int>> arCopyEventReadDone = new List<Dictionary<int, int>>(m_arEventReadDone);
                m_arEventReadDone.Clear();

                foreach (Dictionary<int, int> arRegisterValue in arCopyEventReadDone)
                {
                    m_dataTAC.ReadDoneEvent(arRegisterValue);
                }
            }
            catch (System.ArgumentException) //Modification de la collection pendant la lecture de celle-ci dans readDoneEvent
            {
                // An ArgumentException skips the rest of this pass, including reads, writes and
                // redraw, and retries on the next tick.
                m_timerCom.IsEnabled = true;
                return;
            }

            //WRITE done Event
            try
            {
                // Write completions are handled after read completions on every pass, through the
                // same snapshot-and-clear pattern.
                List<EventArgs> arCopyEventWriteDone = new List<EventArgs>(m_arEventWriteDone);
                m_arEventWriteDone.Clear();

                if (arCopyEventWriteDone.Count>0)
                {

                    foreach (EventArgs arRegisterValue in arCopyEventWriteDone)
                    {
                        m_dataTAC.WriteDoneEvent(arRegisterValue);
                    }
                }
            }
            catch (System.ArgumentException) //Modification de la collection pendant la lecture de celle-ci dans readDoneEvent
            {
                m_timerCom.IsEnabled = true;
                return;
            }


            // After a factory reset (a confirmed write to 40251) reads wait for the start timer,
            // which takes over again as at start-up.
            if (m_dataTAC.FactoryResetDone == DataTAC.FACTORY_RESET.DOING)
            {
                m_timerStartCom.IsEnabled = true;
                return;
            }

            //Read Registers
            if (!m_dataTAC.WritingRegister())
            {
                m_dataTAC.ReadRegistersAsynchronous((ushort)0, 0);
            }

            //Write Registers
            m_dataTAC.WriteRegistersAsynchronous();

            // A value of zero redraws on every pass; a positive value delays the redraw. Example:
            // m_nUpdate = 3 decrements to 2 and then 1 without a redraw, reaches 0 on the third
            // pass and redraws, and from then on redraws every pass.
            if ((m_nUpdate == 0) || (--m_nUpdate <= 0))
                ShowCurrentScreen();


            // The counter is compared before it is incremented, so ticks that see 0 to 40 skip the
            // check and the tick that sees 41 runs it. Timeouts are therefore checked once every
            // 42 passes.
            if (m_nCheckTimeout++ > 40)
            {
                m_nCheckTimeout = 0;
                m_bTimeoutRead = CheckReadModbusTimeout();
                m_bTimeoutWrite = CheckWriteModbusTimeout();
            }
             
            UpdateLanguage();
            UpdateIcon();
            m_timerCom.IsEnabled = true;
        }

        /// <summary>
        /// Takes the language from the board when it reports one and stores it under
        /// ID_LAST_LANGUAGE. Otherwise it reuses the stored value, or 0 when nothing is stored yet.
        /// A stored value that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        private void UpdateLanguage()
        {
            //Set language from Tac
            DataTAC.LANGUAGE_CB languageCB = 0;

            if (!m_dataTAC.GetLanguageCB(ref languageCB))
            {
                languageCB = (DataTAC.LANGUAGE_CB)(ShowDataTAC.GetInternalValue("ID_LAST_LANGUAGE") == "" ? 0 : Convert.ToInt32(ShowDataTAC.GetInternalValue("ID_LAST_LANGUAGE")));
            }
            else
            {
                ShowDataTAC.SetInternalValue("ID_LAST_LANGUAGE", string.Format("{0}", (short)languageCB));
            }

            // The cultures are changed only when the language differs from the one applied last,
            // so calling this on every tick costs little.
            if (m_languageCB == languageCB)
                return;

            m_languageCB = languageCB;
            if (languageCB == DataTAC.LANGUAGE_CB.FR)
            {
                // Both the UI culture, used for resource lookup, and the formatting culture are
                // set on the thread that runs this call.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR"); //"fr-FR"
                System.Threading.Thread.CurrentThread.CurrentCulture =   new CultureInfo("fr-FR"); //"fr-FR"
            }
            else if (languageCB == DataTAC.LANGUAGE_CB.DE)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE"); //"de-DE"
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); //"de-DE"

            }
            else if (languageCB == DataTAC.LANGUAGE_CB.NL)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");  
                System.Threading.Thread.CurrentThread.CurrentCulture =   new CultureInfo("nl-NL");           
            }
            else if (languageCB == DataTAC.LANGUAGE_CB.SW)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE");
            }
            else if (languageCB == DataTAC.LANGUAGE_CB.DK)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("da-DK");
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            }
            else if (languageCB == DataTAC.LANGUAGE_CB.NO)
            {
                // Norwegian is mapped to the nn-NO culture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("nn-NO");
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("nn-NO");
            }
            else if (languageCB == DataTAC.LANGUAGE_CB.PO)
            {
               System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("pl-PL");
               System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            }
            else if (languageCB == DataTAC.LANGUAGE_CB.IT)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT"); 
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT"); 
            }
            else
            {
                // Any language value not matched above, including the fallback 0 unless it matches
                // a listed language, gets the neutral English culture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en"); //English
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en"); //English  
            }
        }

        /// <summary>
        /// Resolves the customer ID in the same way as the language, with ID_LAST_CUSTOMER as the
        /// stored fallback. It then picks the window icon: only the ZENRILIX and EVTENEX IDs get
        /// their own icon, and every other listed or unknown ID keeps the generic icon set first.
        /// </summary>
        private void UpdateIcon()
        {

            int customerID = 0;
            if (!m_dataTAC.GetCustomerID(ref customerID))
            {
                //Try to take the last customer register in Tac
                customerID = (ShowDataTAC.GetInternalValue("ID_LAST_CUSTOMER") == "" ? 0 : Convert.ToInt32(ShowDataTAC.GetInternalValue("ID_LAST_CUSTOMER")));
            }  else
            {
                ShowDataTAC.SetInternalValue("ID_LAST_CUSTOMER", customerID.ToString());
            }

            var uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);

            if (customerID == (int)DataTAC.CUSTOMER_ID.OEM_HYDRONIC_GENERIC)
            {
                uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);
            }
            else if(customerID ==  (int)DataTAC.CUSTOMER_ID.OEM_ZENRILIX)
            {
                uri = new Uri("pack://application:,,,/Images/Zenrilix.ico", UriKind.RelativeOrAbsolute);
            } else if (customerID ==  (int)DataTAC.CUSTOMER_ID.OEM_EVTENEX)
            {
                uri = new Uri("pack://application:,,,/Images/Evtenex.ico", UriKind.RelativeOrAbsolute);
            }
            else if (customerID == (int)DataTAC.CUSTOMER_ID.OEM_GENERIC_DX)
            {
                uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);
            }
            else if (customerID == (int)DataTAC.CUSTOMER_ID.OEM_HYDRONIC_FANCOIL)
            {
                uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);
            }
            else if (customerID == (int)DataTAC.CUSTOMER_ID.OEM_GENERIC_DX_L)
            {
                uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);
            }
            else if (customerID == (int)DataTAC.CUSTOMER_ID.OEM_GENERIC_DX_H)
            {
                uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);
            }
            else if (customerID == (int)DataTAC.CUSTOMER_ID.OEM_GENERIC_FOOD)
            {
                uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);
            }
            else if (customerID == (int)DataTAC.CUSTOMER_ID.OEM_HYDRONIC_FANCOIL_ZGP)
            {
                uri = new Uri("pack://application:,,,/Images/PLCgbnobackground.ico", UriKind.RelativeOrAbsolute);
            }

            if (uri != null)
            {
                // The icon is rebuilt and reassigned on every call, even when the customer has not
                // changed.
                this.Icon = BitmapFrame.Create(uri);
            }
        }

        /// <summary>
        /// Each tick turns the init graphic by 6 degrees, which gives a full turn every 60 ticks.
        /// Once connected, it calls ShowInit(false) on each tick.
        /// </summary>
        private void timerInitRot_Tick(object sender, EventArgs e)
        {
            // After more than 4000 ticks without the timer being stopped elsewhere, the animation
            // ends and the app-settings screen is opened.
            if (m_nTimerInitRot++ > 4 * 1000)
            {
                m_timerInitRot.IsEnabled = false;
                ShowSettings("ST_S_SETTINGS_APP", "");
                return;
            }
            InitRot.Angle += 6;
            if (m_bConnected == true)
                ShowInit(false);
        }

        /// <summary>
        /// Returns the data layer's read-timeout flag. The data layer fills the queue with register
        /// numbers, which are then joined into a space-separated string.
        /// </summary>
        public bool CheckReadModbusTimeout()
        {
            Queue<UInt16> arRegister = new Queue<UInt16>();

            bool bTimeout = m_dataTAC.CheckReadModbusTimeout(ref arRegister);

            if (arRegister.Count > 0)
            {
                String strRegister = "";
                foreach(UInt16 nRegister in arRegister)
                {
                    strRegister += string.Format(" {0}", nRegister);
                }
            }
            return bTimeout;
        }

        /// <summary>
        /// The write-side counterpart of CheckReadModbusTimeout, built on the same pattern.
        /// </summary>
        public bool CheckWriteModbusTimeout()
        {
            Queue<UInt16> arRegister = new Queue<UInt16>();

            bool bTimeout = m_dataTAC.CheckWriteModbusTimeout(ref arRegister);

            if (arRegister.Count > 0)
            {
                String strRegister = "";
                foreach (UInt16 nRegister in arRegister)
                {
                    strRegister += string.Format(" {0}", nRegister);
                }
            }
            return bTimeout;
        }

        public System.Windows.Media.Imaging.BitmapImage ImageUri
        {
            get;
            set;
        }

        /// <summary>
        /// Records the request in a history made of three parallel lists: index, type and subtype.
        /// It then collapses each panel whose numeric Tag differs from nIndexScreenToShow and stops
        /// that panel's refresh timer. Each Tag must hold a string that Convert.ToInt16 can parse.
        /// </summary>
        private void HideOtherScreens(short nIndexScreenToShow, string sType = "", string sSubType = "")
        {
            ShowTime(false, true);
            // A new history entry is added only when the request differs from the last entry in at
            // least one of the three parts, so repeated calls for the same screen do not grow the
            // lists. A new entry also restarts m_nQTickShow.
            if (m_arIndexScreenToShow.Count <= 0 || m_arTypeScreenToShow.Count <= 0 || m_arSubTypeScreenToShow.Count <= 0 ||
                m_arIndexScreenToShow[m_arIndexScreenToShow.Count - 1] != nIndexScreenToShow ||
                m_arTypeScreenToShow[m_arTypeScreenToShow.Count - 1] != sType ||
                m_arSubTypeScreenToShow[m_arSubTypeScreenToShow.Count - 1] != sSubType)
            {
                m_arIndexScreenToShow.Add(nIndexScreenToShow);
                m_arTypeScreenToShow.Add(sType);
                m_arSubTypeScreenToShow.Add(sSubType);
                m_nQTickShow = 0;
            }

            // The title and the info and settings icons are reset to their defaults on every call,
            // even when no new history entry is added.
            labelTitle.Content = "";
            info.Source = new BitmapImage(new Uri("pack://application:,,,/Images/InfoIcon.png"));
            SettingsScreen.Source = new BitmapImage(new Uri("pack://application:,,,/Images/SettingsIcon.png"));


            if (nIndexScreenToShow != Convert.ToInt16(InitScreen.Tag.ToString()))
            {
                InitScreen.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
                HomeBar.Visibility = Visibility.Collapsed;
            }
            if (nIndexScreenToShow != Convert.ToInt16(SynopticPX.Tag.ToString()))
            {
                m_timerShowSynoptic.IsEnabled = false;
                SynopticPX.Visibility = Visibility.Collapsed;
                SynopticRX.Visibility = Visibility.Collapsed;
                HomeBar.Visibility = Visibility.Collapsed;
            }
            // No index can equal both the MenuRot tag and 100 plus it, so one of these two tests
            // always holds. MenuRot and NavBar therefore end up collapsed after every call, and
            // the code that shows a screen has to make them visible again.
            if (nIndexScreenToShow != Convert.ToInt16(MenuRot.Tag.ToString()))
            {
                MenuRot.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }

            if (nIndexScreenToShow != 100 + Convert.ToInt16(MenuRot.Tag.ToString()))
            {
                MenuRot.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }
            if (nIndexScreenToShow != Convert.ToInt16(ControlScreen.Tag.ToString()))
            {
                m_timerShowControl.IsEnabled = false;
                ControlScreen.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }
            
            if (nIndexScreenToShow != Convert.ToInt16(Menu3.Tag.ToString()))
            {
                Menu3.Visibility = Visibility.Collapsed;
   
                NavBar.Visibility = Visibility.Collapsed;
            }
            if (nIndexScreenToShow != Convert.ToInt16(TimeSchedule.Tag.ToString()))
            {
                m_timerTimeSchedules.IsEnabled = false;
                TimeSchedule.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }

            if (nIndexScreenToShow != Convert.ToInt16(Seasons.Tag.ToString()))
            {
                m_timerSeason.IsEnabled = false;
                Seasons.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }

            if (nIndexScreenToShow != Convert.ToInt16(DateTime.Tag.ToString()))
            {
                m_timerDateTime.IsEnabled = false;
                DateTime.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }

            if (nIndexScreenToShow != Convert.ToInt16(Setup.Tag.ToString()))
            {
                Setup.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
                m_timerShowSettings.IsEnabled = false;
            }
            // The commissioning timer keeps running only when Setup is the requested screen with
            // type ST_S_SETTINGS_COMMISSIONING or ST_S_SETTINGS_MODEL_SELECTION.
            if (nIndexScreenToShow != Convert.ToInt16(Setup.Tag.ToString()) || (sType != "ST_S_SETTINGS_COMMISSIONING" && sType != "ST_S_SETTINGS_MODEL_SELECTION"))
            { 
                m_timerCommissiong.IsEnabled = false;
            }
            
            if (nIndexScreenToShow != Convert.ToInt16(SetupEdit.Tag.ToString()))
            {
                SetupEdit.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }
            if (nIndexScreenToShow != Convert.ToInt16(SetupSelect.Tag.ToString()))
            {
                SetupSelect.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
            }
            if (nIndexScreenToShow != Convert.ToInt16(InfoScreen.Tag.ToString()))
            {
                InfoScreen.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
                m_timerShowInfo.IsEnabled = false;
            }

            if (nIndexScreenToShow != Convert.ToInt16(screenMaintenance.Tag.ToString()))
            {
                screenMaintenance.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
                m_timerShowMaintenance.IsEnabled = false;
            }
            // This alarms branch collapses the panel and NavBar but stops no timer.
            if (nIndexScreenToShow != Convert.ToInt16(screenAlarms.Tag.ToString()))
            {
                screenAlarms.Visibility = Visibility.Collapsed;
                NavBar.Visibility = Visibility.Collapsed;
               
            }
        }
    }
}
