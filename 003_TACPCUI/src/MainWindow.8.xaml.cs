/*
 * Handles clicks on the window's maintenance and alarm controls: each handler passes the request
 * to m_dataTAC, and the maintenance handlers then redraw through UpdateMaintenance(true). The
 * toggle buttons keep no separate flag; their current brush or caption is the state, read once to
 * choose the value sent and then flipped.
 */
using DataTACLib;
using ModbusLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TAC_PC_UI
{
    public partial class MainWindow : Window
    {
        // -------------------------------------------------------------------------- //
        // ---------- PRIVATE METHODS --------------------------------------- > ------ //
        // -------------------------------------------------------------------------- //
        private void buttonMaintenance3Reset_Click(object sender, RoutedEventArgs e)
        {
            // The 12 reset handler makes the same call with true.
            m_dataTAC.ResetMaintenanceHours(false);

            // Shows zero days at once; the Substring spans all of ID_DAY, so the label reads 0
            // followed by the whole unit text.
            labelDayToMaintenance3Value.Content = string.Format("{0}{1}", 0, Properties.Resources.ID_DAY.Substring(0, Properties.Resources.ID_DAY.Length));
            UpdateMaintenance(true);
        }

        private void buttonMaintenance12_Click(object sender, RoutedEventArgs e)
        {
            // Sends true when the button is still idle, that is, when it is being switched on; the
            // brush is flipped only after this read.
            m_dataTAC.SetMaintenancePeriod(true, (buttonMaintenance12.Background == m_brushSelectButtonIdle));
            buttonMaintenance12.Background = (buttonMaintenance12.Background == m_brushSelectButtonIdle) ? m_brushSelectButtonFocus : m_brushSelectButtonIdle;
            m_nUpdate = 40;

            UpdateMaintenance(true);
        }

        private void buttonMaintenance12Reset_Click(object sender, RoutedEventArgs e)
        {
            m_dataTAC.ResetMaintenanceHours(true);

            labelDayToMaintenance12Value.Content = string.Format("{0}{1}", 0, Properties.Resources.ID_DAY.Substring(0, Properties.Resources.ID_DAY.Length));
            UpdateMaintenance(true);
        }

        private void buttonMaintenancePa_Click(object sender, RoutedEventArgs e)
        {
            // The caption is the state: ID_OFF now means the click switches it on, so true is
            // sent.
            m_dataTAC.SetPaAl(buttonMaintenancePa.Content.ToString() == Properties.Resources.ID_OFF);
            buttonMaintenancePa.Content = (buttonMaintenancePa.Content.ToString() == Properties.Resources.ID_OFF) ? Properties.Resources.ID_ON : Properties.Resources.ID_OFF;
            // Reads the caption just replaced, so the brush follows the new state.
            buttonMaintenancePa.Background = (buttonMaintenancePa.Content.ToString() == Properties.Resources.ID_OFF) ? m_brushSelectButtonIdle : m_brushSelectButtonFocus;
            // The init button and clog indicators appear only if the Pa alarm label is visible and
            // the new state is not off.
            buttonMaintenancePaInit.Visibility = labelMaintenanceClogSup.Visibility = rectangleMaintenanceClogSup.Visibility = labelMaintenanceClogExh.Visibility = rectangleMaintenanceClogExh.Visibility = (labelPaAlarm.Visibility == Visibility.Visible && buttonMaintenancePa.Content.ToString() != Properties.Resources.ID_OFF) ? Visibility.Visible : Visibility.Collapsed;

            UpdateMaintenance(true);
        }

        private void buttonMaintenancePaInit_Click(object sender, RoutedEventArgs e)
        {
            m_dataTAC.DoPaAlInit();

            UpdateMaintenance(true);
        }
        private void ButtonAlarms1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PopupBox popupBox = new PopupBox(Properties.Resources.AL_L_ALARMS_RESET);
            popupBox.ShowDialog();
            // The reset is sent only when the dialog returns 1.
            if (popupBox.RESULT == 1)
            {
                m_dataTAC.DoReset();
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The timer is stopped before the settings view opens.
            m_timerInitRot.IsEnabled = false;

            ShowSettings("ST_S_SETTINGS_APP", "");
        }
    }
}
