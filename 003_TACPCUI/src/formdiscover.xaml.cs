/*
 * Runs a network discovery of control boards in a dialog and lets the user pick one by its IP
 * address. The constructor subscribes to the Modbus discovered event and starts both the broadcast
 * and a 10 ms timer. The event handler only collects boards with a new MAC address and raises a
 * flag. The timer tick rebinds the list view and, after 20 ticks, stops the discovery. After the
 * dialog closes, the caller reads RESULT and GetSelectedIP.
 */
using DataTACLib;
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace TAC_PC_UI {
    /// <summary>
    /// Interaction logic for FormDiscover.xaml
    /// </summary>
    public partial class FormDiscover : Window
    {
        public class DiscoverData
        {
            public string CB { get; set; }
            public string MACADDRESS { get; set; }
            public string IPADDRESS { get; set; }
        }

        /// <summary>
        /// Boards found so far, at most one per MAC address; list view rows index directly into
        /// this list.
        /// </summary>
        private List<DiscoverData> m_arControlBoard = new List<DiscoverData>();
        private bool m_bDiscoverUpdate = false;
        /// <summary>
        /// Tick counter for the discovery window; -1 means no discovery is running.
        /// </summary>
        private short m_nDiscoverRequest = -1;
        private DispatcherTimer m_timerDiscover = new System.Windows.Threading.DispatcherTimer();
        private Modbus m_modbus = null;
        private short m_nResult = 0;

        public short RESULT { get { return m_nResult; } }

        public FormDiscover(Modbus modbus, string sTitle)
        {
            this.InitializeComponent();

            this.labelPopupBox.Text = sTitle;
            m_modbus = modbus;
            if (m_modbus == null)
                return;

            buttonOK.IsEnabled = false;
            m_nDiscoverRequest = 0;
            m_modbus.m_modbusEventHandler.RaiseDiscoveredEvent += new EventHandler<DiscoveredEventArgs>(modbus_DiscoveredEvent);
            // The long-lived Modbus object lets go of the dialog once it is closed.
            this.Closed += (sender, e) => m_modbus.m_modbusEventHandler.RaiseDiscoveredEvent -= modbus_DiscoveredEvent;
            m_modbus.Discover(true);

            TimeSpan timerUpdate = new TimeSpan();
            timerUpdate = TimeSpan.FromMilliseconds(10); // ogni 10 ms
            m_timerDiscover.Interval = timerUpdate;
            // The timer starts with the broadcast, so the 200 ms window closes the discovery even
            // when no board answers.
            m_timerDiscover.Tick += new EventHandler(timerDiscover_Tick);
            m_timerDiscover.IsEnabled = true;
        }

        void modbus_DiscoveredEvent(object sender, DiscoveredEventArgs e)
        {
            // A reply that lacks any of these lists is ignored, because the lists are read in
            // parallel by index.
            if (e.Type == null || e.MacAddress == null || e.IPAdddress == null)
                return;

            for (short n = 0; n < e.MacAddress.Count; n++)
            {
                DiscoverData data = new DiscoverData();
                data.MACADDRESS = (string)e.MacAddress[n];
                bool bFind = false;
                foreach (DiscoverData dataItem in m_arControlBoard)
                {
                    if (dataItem.MACADDRESS == data.MACADDRESS)
                    {
                        bFind = true;
                        break;
                    }
                }
                // Only the first reply for a MAC address is kept, so a board that answers twice
                // keeps its first IP address and type.
                if (!bFind)
                {
                    data.IPADDRESS = (string)e.IPAdddress[n];
                    data.CB = (string)e.ControlBoard[n];
                    m_arControlBoard.Add(data);
                }
            }
            m_bDiscoverUpdate = true;
            // Turning the timer back on lets a reply that arrives after the window has closed
            // still reach the list view. The counter stays at -1, so the timer then only redraws.
            m_timerDiscover.IsEnabled = true;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (!buttonOK.IsEnabled)
                return;
            // RESULT stays 0 unless OK is used, so closing the window any other way reads as
            // cancel.
            m_nResult = (short)1;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            m_nResult = (short)0; // cancel
            this.Close();
        }

        private void timerDiscover_Tick(object sender, EventArgs e)
        {
            if (m_bDiscoverUpdate)
            {
                m_bDiscoverUpdate = false;
                // A List raises no change notifications, so ItemsSource is cleared and set again
                // to make the list view rebuild its rows.
                if (this.listViewDiscover.Items.Count > 0)
                    this.listViewDiscover.ItemsSource = null;
                this.listViewDiscover.ItemsSource = m_arControlBoard;
            }

            if (m_nDiscoverRequest >= 0)
            {
                m_nDiscoverRequest++;
                if (m_nDiscoverRequest >= 20) // 20*10ms = 200 ms
                {
                    // After 20 ticks the broadcast is stopped and the counter is parked at -1, so
                    // this branch runs once.
                    m_modbus.Discover(false);
                    m_timerDiscover.IsEnabled = false;
                    m_nDiscoverRequest = -1;
                }
            }
        }

        private void listViewDiscover_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // OK is never disabled again here, so once a valid row has been selected it stays
            // enabled.
            if (listViewDiscover.SelectedIndex >= 0 && listViewDiscover.SelectedIndex < m_arControlBoard.Count)
            {
                buttonOK.IsEnabled = true;
            }
        }

        public string GetSelectedIP()
        {
            // Returns an empty string when no row is selected.
            if (listViewDiscover.SelectedIndex < 0 || listViewDiscover.SelectedIndex >= m_arControlBoard.Count)
                return "";

            return m_arControlBoard[listViewDiscover.SelectedIndex].IPADDRESS;
        }
    }
}
