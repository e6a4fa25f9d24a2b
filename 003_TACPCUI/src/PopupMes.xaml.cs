/*
 * Shows a popup with one message at a time from a list, plus an icon chosen from that message's
 * level. The constructor copies the lists and closes the window at once if there are no messages;
 * otherwise it fills the labels through UpdateMessage. Clicking the grid steps to the next
 * message, and clicking the close image closes the popup. A negative start index turns off the
 * counter and stepping, and shows the first message with the info icon.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TAC_PC_UI.Properties;
using System.Windows.Controls;
using Microsoft.Win32;
using DataTACLib;

namespace TAC_PC_UI {
    /// <summary>
    /// Interaction logic for PopupMes.xaml
    /// </summary>
    public partial class PopupMes {

        private List<string> m_arMessage;
        private List<short> m_arLevels;
        private short m_nIndexMessage;


        /// <summary>
        /// arLevels is read at the same positions as arMessage, so it needs at least as many
        /// entries.
        /// </summary>
        public PopupMes(List<string> arMessage, List<short> arLevels, short nIndexMes = 0) {
            InitializeComponent();
            m_arMessage = new List<string>(arMessage);
            m_arLevels = new List<short>(arLevels);
            m_nIndexMessage = nIndexMes;
            this.labelActiveAlarm.Content = (m_nIndexMessage < 0 ? "" : Properties.Resources.AL_ACTIVES);
            if (m_arMessage.Count == 0) {
                this.Close();
                return;
            }

            this.UpdateMessage();
        }



        #region Gui Updade
        private void UpdateMessage() {
            this.labelActiveAlarmIndex.Content = (m_nIndexMessage >= m_arMessage.Count || m_nIndexMessage<0 ? "" : string.Format("{0}/{1}", m_nIndexMessage + 1, m_arMessage.Count));
            // A negative index is clamped to 0 here, so the first message is still displayed.
            short m_nReadIding = Math.Max(((short)0), m_nIndexMessage);
            this.labelPopupMessage.Text = (m_nReadIding < m_arMessage.Count ? m_arMessage[m_nReadIding] : "");
            // Levels of 1 or less give the info icon, level 2 gives the warning icon, and higher
            // levels give the bell.
            if ((m_nReadIding >= m_arMessage.Count) || (m_nIndexMessage<0) || (m_arLevels[m_nReadIding] <= 1)) {            // set icon for info
                this.imageAlarmLevel.Source = new BitmapImage(new Uri("pack://application:,,,/Images/info2.png"));
            } else if (m_arLevels[m_nIndexMessage] == 2) {
                this.imageAlarmLevel.Source = new BitmapImage(new Uri("pack://application:,,,/Images/warning.png"));
            } else {
                this.imageAlarmLevel.Source = new BitmapImage(new Uri("pack://application:,,,/Images/bell.png"));
            }
        }




        #endregion

        #region User Actions

        private void imageClose_MouseDown(object sender, MouseButtonEventArgs e) {
            this.Close();
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
            if (m_nIndexMessage < 0) {
                return;
            }
            // Wraps around to the start: with 3 messages, index 2 becomes 0.
            m_nIndexMessage = (short)((m_nIndexMessage + 1) % m_arMessage.Count);
            this.UpdateMessage();

        }
        #endregion

    }
}
