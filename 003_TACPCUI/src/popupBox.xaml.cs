/*
 * Shows a message with OK and Cancel and reports the choice through RESULT: 1 for OK, 0 for Cancel
 * or for closing the window any other way.
 */
using System.Windows;

namespace TAC_PC_UI {
    /// <summary>
    /// Interaction logic for popupBox.xaml
    /// </summary>
    public partial class PopupBox : Window {
        private short m_nResult = 0;

        public short RESULT { get { return m_nResult; } }

        public PopupBox(string sMessage) {
            this.InitializeComponent();

            this.labelPopupBox.Text = sMessage;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e) {
            m_nResult = (short)1;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e) {
            m_nResult = (short)0; // cancel
            this.Close();
        }
    }
}
