// A small working replacement for ModbusLib, the communication library that the project uses and
// does not hold. Written from its callers: a Modbus master over TCP or RTU (functions 3 and 6) that
// queues requests, keeps the values received and announces each answer by its events; an RTU slave
// (functions 3, 6 and 16) that serves the table the caller publishes and keeps what a master
// writes; and Discover, which asks for boards over UDP.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

namespace ModbusLib
{
    public class ComDataRxEventArgs : EventArgs
    {
        public Dictionary<int, int> mapRegValRec = new Dictionary<int, int>();
    }

    public class ComWriteDoneEventArgs : EventArgs
    {
        public ushort Register;
        public ComWriteDoneEventArgs(ushort nRegister) { Register = nRegister; }
    }

    public class ComExceptionEventArgs : EventArgs
    {
        public int ErrorCode;
        public string Message;
        public ComExceptionEventArgs(int nErrorCode, string sMessage) { ErrorCode = nErrorCode; Message = sMessage; }
    }

    public class ComLogEventArgs : EventArgs
    {
        public string Message;
        public ComLogEventArgs(string sMessage) { Message = sMessage; }
    }

    public class ComWriteMultiFromMasterEventArgs : EventArgs
    {
        public ushort SlaveAddress;
        public Dictionary<int, int> mapRegValRec = new Dictionary<int, int>();
    }

    /// <summary>One board that answered Discover: its type, MAC address, IP address and board name.</summary>
    public class DiscoveredEventArgs : EventArgs
    {
        public string Type;
        public List<string> MacAddress = new List<string>();
        public List<string> IPAdddress = new List<string>();
        public List<string> ControlBoard = new List<string>();
    }

    public class ModbusEventHandler
    {
        public event EventHandler<ComDataRxEventArgs> RaiseComDataRxEvent;
        public event EventHandler<ComWriteDoneEventArgs> RaiseComWriteDoneEvent;
        public event EventHandler<ComExceptionEventArgs> RaiseComExceptionEvent;
        public event EventHandler<ComLogEventArgs> RaiseComLogEvent;
        public event EventHandler<ComWriteMultiFromMasterEventArgs> RaiseComWriteMultiFromMasterEvent;
        public event EventHandler<DiscoveredEventArgs> RaiseDiscoveredEvent;

        internal void OnDataRx(object sender, ComDataRxEventArgs e) { RaiseComDataRxEvent?.Invoke(sender, e); }
        internal void OnWriteDone(object sender, ComWriteDoneEventArgs e) { RaiseComWriteDoneEvent?.Invoke(sender, e); }
        internal void OnException(object sender, ComExceptionEventArgs e) { RaiseComExceptionEvent?.Invoke(sender, e); }
        internal void OnLog(object sender, ComLogEventArgs e) { RaiseComLogEvent?.Invoke(sender, e); }
        internal void OnDiscovered(object sender, DiscoveredEventArgs e) { RaiseDiscoveredEvent?.Invoke(sender, e); }
        internal void OnWriteMultiFromMaster(object sender, ComWriteMultiFromMasterEventArgs e) { RaiseComWriteMultiFromMasterEvent?.Invoke(sender, e); }
    }

    public class Modbus
    {
        public enum ModbusType
        {
            UNDEFINED = 0,
            RTU,
            TCPIP,
            SIM,
        }

        private class Request
        {
            public ushort Slave;
            public byte Function;
            public ushort Address;
            public short Quantity; // function 3: registers to read; function 6: the value written
        }

        public ModbusType m_modbusType = ModbusType.UNDEFINED;
        public ModbusEventHandler m_modbusEventHandler = new ModbusEventHandler();
        // How long an answer is waited for before the request is reported as failed.
        public int ResponseTimeout = 1000;
        // Where Discover asks for boards: a UDP datagram "DISCOVER" every second, answered by
        // "type;MAC address;IP address;board" from each board.
        private const string DiscoverAddress = "255.255.255.255";
        private const int DiscoverPort = 30303;
        private UdpClient m_udpDiscover;

        private int m_nOffsetAddress = 0;
        private readonly object m_lock = new object();
        private readonly List<Request> m_arRequests = new List<Request>();
        private bool m_bBusy = false;
        private bool m_bOpen = false;
        private Thread m_thread;

        private TcpClient m_tcpClient;
        private SerialPort m_serialPort;
        private Stream m_stream;
        private ushort m_nTransactionId = 0;
        private byte m_nLastFunction = 0;

        private readonly Dictionary<int, short> m_mapReceived = new Dictionary<int, short>();
        private readonly HashSet<int> m_setWriting = new HashSet<int>();
        private readonly Dictionary<ushort, List<ushort>> m_mapRequestedBeforeRead = new Dictionary<ushort, List<ushort>>();
        // Slave mode: what the master reads, and what it wrote, keyed like m_mapReceived.
        private readonly Dictionary<int, short> m_mapSlaveTable = new Dictionary<int, short>();
        private readonly Dictionary<int, short> m_mapFromMaster = new Dictionary<int, short>();

        public static Modbus CreateModbus(ModbusType modbusType)
        {
            Modbus modbus = new Modbus();
            modbus.m_modbusType = modbusType;
            return modbus;
        }

        public void SetOffsetAddress(int nOffsetAddress)
        {
            m_nOffsetAddress = nOffsetAddress;
        }

        private static int Key(ushort nSlave, ushort nRegister)
        {
            return (nSlave << 16) | nRegister;
        }

        /// <summary>
        /// RTU: opens the serial port ("NONE"/"N", "E" or "O" parity, 8 data bits, 1 stop bit).
        /// With arSlaveAddress null this is a master; with {address} it is the slave of that
        /// address. Returns 1 when the port opened.
        /// </summary>
        public int Initialize(string sPort, int nBaudrate, string sParity, ushort[] arSlaveAddress)
        {
            Parity parity = Parity.None;
            string sP = (sParity ?? "").Trim().ToUpper();
            if (sP == "E" || sP == "EVEN")
                parity = Parity.Even;
            else if (sP == "O" || sP == "ODD")
                parity = Parity.Odd;

            try
            {
                m_serialPort = new SerialPort(sPort, nBaudrate, parity, 8, StopBits.One);
                m_serialPort.Open();
                m_stream = m_serialPort.BaseStream;
            }
            catch (Exception e)
            {
                m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(-3, e.Message));
                return -1;
            }

            return Start(arSlaveAddress);
        }

        /// <summary>
        /// TCP: connects to the slave at sHost:nPort. Returns 1 when connected.
        /// </summary>
        public int Initialize(string sHost, int nPort, bool bNoDelay, ushort[] arSlaveAddress)
        {
            try
            {
                m_tcpClient = new TcpClient();
                if (!m_tcpClient.ConnectAsync(sHost, nPort).Wait(3000))
                    throw new IOException(String.Format("No answer from {0}:{1}", sHost, nPort));
                m_tcpClient.NoDelay = bNoDelay;
                m_stream = m_tcpClient.GetStream();
            }
            catch (Exception e)
            {
                m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(-3, e.Message));
                return -1;
            }

            return Start(null);
        }

        private int Start(ushort[] arSlaveAddress)
        {
            m_bOpen = true;
            m_thread = arSlaveAddress == null ? new Thread(RunMaster) : new Thread(() => RunSlave(arSlaveAddress));
            m_thread.IsBackground = true;
            m_thread.Start();
            return 1;
        }

        /// <summary>
        /// 1 when the link is open and no request waits or is under way.
        /// </summary>
        public int CanSend()
        {
            lock (m_lock)
                return (m_bOpen && !m_bBusy && m_arRequests.Count == 0) ? 1 : 0;
        }

        private void Queue(Request request)
        {
            lock (m_lock)
            {
                foreach (Request queued in m_arRequests)
                {
                    if (queued.Slave == request.Slave && queued.Function == request.Function && queued.Address == request.Address)
                    {
                        queued.Quantity = request.Quantity; // the same request is not sent twice
                        return;
                    }
                }
                m_arRequests.Add(request);
                Monitor.PulseAll(m_lock);
            }
        }

        public void ReadReg(ushort nSlave, ushort nStartRegister, short nQRegister, int nFunction)
        {
            Queue(new Request { Slave = nSlave, Function = (byte)nFunction, Address = nStartRegister, Quantity = nQRegister });
        }

        public void WriteReg(ushort nSlave, ushort nRegister, short nValue)
        {
            lock (m_lock)
                m_setWriting.Add(Key(nSlave, nRegister));
            Queue(new Request { Slave = nSlave, Function = 6, Address = nRegister, Quantity = nValue });
        }

        /// <summary>
        /// The caller gave up on that write: it is no longer sent nor waited for.
        /// </summary>
        public void WriteTimeout(ushort nSlave, ushort nRegister)
        {
            lock (m_lock)
            {
                m_setWriting.Remove(Key(nSlave, nRegister));
                m_arRequests.RemoveAll(r => r.Function == 6 && r.Slave == nSlave && r.Address == nRegister);
            }
        }

        public bool GetRegisterValueReceived(ushort nSlave, ushort nRegister, ref short nValue, bool bFromMaster, bool bCheckWriting = false)
        {
            lock (m_lock)
            {
                int nKey = Key(nSlave, nRegister);
                Dictionary<int, short> mapValues = bFromMaster ? m_mapFromMaster : m_mapReceived;
                if (bCheckWriting && m_setWriting.Contains(nKey))
                    return false;
                if (!mapValues.ContainsKey(nKey))
                    return false;
                nValue = mapValues[nKey];
                return true;
            }
        }

        public void RemoveRegisterValueReceived(ushort nSlave, ushort nRegister)
        {
            lock (m_lock)
                m_mapReceived.Remove(Key(nSlave, nRegister));
        }

        public void ResetReceivedValues()
        {
            lock (m_lock)
            {
                m_mapReceived.Clear();
                m_mapRequestedBeforeRead.Clear();
                m_mapSlaveTable.Clear();
                m_mapFromMaster.Clear();
            }
        }

        /// <summary>
        /// Registers that a read brought back while a write to them was pending: their value was
        /// not kept, so they must be read again. The list is emptied by this call.
        /// </summary>
        public List<ushort> GetRegValRequestedBeforeRead(ushort nSlave)
        {
            lock (m_lock)
            {
                List<ushort> arRegisters;
                if (!m_mapRequestedBeforeRead.TryGetValue(nSlave, out arRegisters))
                    return new List<ushort>();
                m_mapRequestedBeforeRead.Remove(nSlave);
                return arRegisters;
            }
        }

        /// <summary>
        /// Slave mode: publishes the block nStartRegister..+nQRegister for the master to read,
        /// with the values to hand on (arRegisters/arValues) in place of the ones it holds.
        /// </summary>
        public void BuildTableSlave(ushort nSlave, ushort nStartRegister, short nQRegister, List<ushort> arRegisters, List<ushort> arValues)
        {
            lock (m_lock)
            {
                for (int i = 0; i < nQRegister; i++)
                {
                    int nKey = Key(nSlave, (ushort)(nStartRegister + i));
                    if (!m_mapSlaveTable.ContainsKey(nKey))
                        m_mapSlaveTable[nKey] = 0;
                }
                for (int i = 0; i < arRegisters.Count && i < arValues.Count; i++)
                    m_mapSlaveTable[Key(nSlave, arRegisters[i])] = (short)arValues[i];
            }
        }

        public void EndCom()
        {
            lock (m_lock)
            {
                m_bOpen = false;
                m_arRequests.Clear();
                m_setWriting.Clear();
                Monitor.PulseAll(m_lock);
            }
            try
            {
                if (m_stream != null)
                    m_stream.Close();
                if (m_tcpClient != null)
                    m_tcpClient.Close();
                if (m_serialPort != null)
                    m_serialPort.Close();
            }
            catch (Exception)
            {
            }
            if (m_thread != null && m_thread != Thread.CurrentThread)
                m_thread.Join(2000);
            m_thread = null;
        }

        /// <summary>
        /// Discover(true) asks for boards until Discover(false); each answer raises
        /// RaiseDiscoveredEvent.
        /// </summary>
        public void Discover(bool bOn)
        {
            UdpClient udp = m_udpDiscover;
            m_udpDiscover = null;
            if (udp != null)
                udp.Close();
            if (!bOn)
                return;

            udp = new UdpClient(0);
            udp.EnableBroadcast = true;
            m_udpDiscover = udp;
            new Thread(() => RunDiscover(udp)) { IsBackground = true }.Start();
        }

        private void RunDiscover(UdpClient udp)
        {
            byte[] request = System.Text.Encoding.ASCII.GetBytes("DISCOVER");
            try
            {
                DateTime next = DateTime.MinValue;
                while (m_udpDiscover == udp)
                {
                    if (DateTime.Now >= next)
                    {
                        udp.Send(request, request.Length, DiscoverAddress, DiscoverPort);
                        next = DateTime.Now.AddSeconds(1);
                    }
                    if (!udp.Client.Poll(100000, SelectMode.SelectRead))
                        continue;
                    System.Net.IPEndPoint from = null;
                    string[] arFields = System.Text.Encoding.ASCII.GetString(udp.Receive(ref from)).Split(';');
                    if (arFields.Length < 4)
                        continue;
                    DiscoveredEventArgs discovered = new DiscoveredEventArgs();
                    discovered.Type = arFields[0];
                    discovered.MacAddress.Add(arFields[1]);
                    discovered.IPAdddress.Add(arFields[2]);
                    discovered.ControlBoard.Add(arFields[3]);
                    m_modbusEventHandler.OnDiscovered(this, discovered);
                }
            }
            catch (Exception)
            {
                // closed by Discover(false)
            }
        }

        // ---------------------------------------------------------------- master
        private void RunMaster()
        {
            while (true)
            {
                Request request;
                lock (m_lock)
                {
                    while (m_bOpen && m_arRequests.Count == 0)
                        Monitor.Wait(m_lock);
                    if (!m_bOpen)
                        return;
                    request = m_arRequests[0];
                    m_arRequests.RemoveAt(0);
                    m_bBusy = true;
                }

                try
                {
                    Exchange(request);
                }
                catch (Exception e)
                {
                    if (!m_bOpen)
                        return;
                    m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(e is TimeoutException ? -1 : -3, e.Message));
                    DiscardInput();
                }
                finally
                {
                    lock (m_lock)
                        m_bBusy = false;
                }
            }
        }

        private void Exchange(Request request)
        {
            ushort nAddress = (ushort)(request.Address - m_nOffsetAddress);
            byte[] pdu = { request.Function, (byte)(nAddress >> 8), (byte)nAddress, (byte)(request.Quantity >> 8), (byte)request.Quantity };
            SendFrame((byte)request.Slave, pdu);

            byte nSlave;
            byte[] answer = ReceiveFrame(out nSlave, false);
            if ((answer[0] & 0x80) != 0)
            {
                m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(-2,
                    String.Format("Exception {0} on function {1} at {2}", answer[1], request.Function, request.Address)));
                return;
            }
            if (answer[0] != request.Function || nSlave != (byte)request.Slave)
                throw new IOException("Unexpected answer");

            if (request.Function == 3)
            {
                ComDataRxEventArgs rx = new ComDataRxEventArgs();
                lock (m_lock)
                {
                    for (int i = 0; i < answer[1] / 2; i++)
                    {
                        ushort nRegister = (ushort)(request.Address + i);
                        short nValue = (short)((answer[2 + 2 * i] << 8) | answer[3 + 2 * i]);
                        if (m_setWriting.Contains(Key(request.Slave, nRegister)))
                        {
                            // A write is on its way: this value may be the old one.
                            if (!m_mapRequestedBeforeRead.ContainsKey(request.Slave))
                                m_mapRequestedBeforeRead[request.Slave] = new List<ushort>();
                            if (!m_mapRequestedBeforeRead[request.Slave].Contains(nRegister))
                                m_mapRequestedBeforeRead[request.Slave].Add(nRegister);
                            continue;
                        }
                        m_mapReceived[Key(request.Slave, nRegister)] = nValue;
                        rx.mapRegValRec[nRegister] = nValue;
                    }
                }
                m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(3, String.Format("Read {0} x{1}", request.Address, request.Quantity)));
                m_modbusEventHandler.OnDataRx(this, rx);
            }
            else
            {
                lock (m_lock)
                {
                    m_setWriting.Remove(Key(request.Slave, request.Address));
                    m_mapReceived[Key(request.Slave, request.Address)] = request.Quantity;
                }
                m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(6, String.Format("Write {0} = {1}", request.Address, request.Quantity)));
                m_modbusEventHandler.OnWriteDone(this, new ComWriteDoneEventArgs(request.Address));
            }
        }

        // ---------------------------------------------------------------- slave
        private void RunSlave(ushort[] arSlaveAddress)
        {
            while (m_bOpen)
            {
                byte nSlave;
                byte[] pdu;
                try
                {
                    pdu = ReceiveFrame(out nSlave, true, 1000);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception e)
                {
                    if (!m_bOpen)
                        return;
                    // A frame from the master that could not be taken, such as a write with a bad CRC.
                    m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(-4, m_nLastFunction == 16 ? "Master 0x10 error" : e.Message));
                    DiscardInput();
                    continue;
                }
                if (Array.IndexOf(arSlaveAddress, (ushort)nSlave) < 0)
                    continue;

                try
                {
                    SendFrame(nSlave, AnswerMaster(nSlave, pdu));
                }
                catch (Exception e)
                {
                    if (m_bOpen)
                        m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(-3, e.Message));
                }
            }
        }

        private byte[] AnswerMaster(byte nSlave, byte[] pdu)
        {
            byte nFunction = pdu[0];
            ushort nStart = (ushort)(((pdu[1] << 8) | pdu[2]) + m_nOffsetAddress);
            int nQuantity = nFunction == 6 ? 1 : (pdu[3] << 8) | pdu[4];
            if (nFunction != 3 && nFunction != 6 && nFunction != 16)
                return new byte[] { (byte)(nFunction | 0x80), 1 };

            ComWriteMultiFromMasterEventArgs written = new ComWriteMultiFromMasterEventArgs();
            written.SlaveAddress = nSlave;
            lock (m_lock)
            {
                if (nFunction == 3)
                {
                    byte[] answer = new byte[2 + 2 * nQuantity];
                    answer[0] = 3;
                    answer[1] = (byte)(2 * nQuantity);
                    for (int i = 0; i < nQuantity; i++)
                    {
                        short nValue;
                        if (!m_mapSlaveTable.TryGetValue(Key(nSlave, (ushort)(nStart + i)), out nValue))
                            return new byte[] { 0x83, 2 };
                        answer[2 + 2 * i] = (byte)(nValue >> 8);
                        answer[3 + 2 * i] = (byte)nValue;
                    }
                    return answer;
                }
                if (nFunction == 16 && pdu[5] != 2 * nQuantity)
                {
                    m_modbusEventHandler.OnException(this, new ComExceptionEventArgs(-2, "Master 0x10 error"));
                    return new byte[] { 0x90, 3 };
                }
                for (int i = 0; i < nQuantity; i++)
                {
                    int nOffset = nFunction == 6 ? 3 : 6 + 2 * i;
                    short nValue = (short)((pdu[nOffset] << 8) | pdu[nOffset + 1]);
                    m_mapFromMaster[Key(nSlave, (ushort)(nStart + i))] = nValue;
                    written.mapRegValRec[nStart + i] = nValue;
                }
            }
            m_modbusEventHandler.OnWriteMultiFromMaster(this, written);
            // What the master wrote is received data too.
            ComDataRxEventArgs rx = new ComDataRxEventArgs();
            rx.mapRegValRec = written.mapRegValRec;
            m_modbusEventHandler.OnDataRx(this, rx);
            byte[] echo = new byte[5];
            Array.Copy(pdu, echo, 5);
            return echo;
        }

        // ---------------------------------------------------------------- framing
        private void SendFrame(byte nSlave, byte[] pdu)
        {
            byte[] frame;
            if (m_modbusType == ModbusType.TCPIP)
            {
                m_nTransactionId++;
                frame = new byte[7 + pdu.Length];
                frame[0] = (byte)(m_nTransactionId >> 8);
                frame[1] = (byte)m_nTransactionId;
                frame[4] = (byte)((pdu.Length + 1) >> 8);
                frame[5] = (byte)(pdu.Length + 1);
                frame[6] = nSlave;
                Array.Copy(pdu, 0, frame, 7, pdu.Length);
            }
            else
            {
                frame = new byte[pdu.Length + 3];
                frame[0] = nSlave;
                Array.Copy(pdu, 0, frame, 1, pdu.Length);
                ushort nCrc = Crc16(frame, frame.Length - 2);
                frame[frame.Length - 2] = (byte)nCrc;
                frame[frame.Length - 1] = (byte)(nCrc >> 8);
            }
            m_modbusEventHandler.OnLog(this, new ComLogEventArgs("TX " + BitConverter.ToString(frame)));
            m_stream.Write(frame, 0, frame.Length);
            m_stream.Flush();
        }

        /// <summary>
        /// Reads one frame and returns its PDU. bRequest: the frame is a master's request (slave
        /// mode), otherwise a slave's answer; over RTU that decides the frame's length.
        /// </summary>
        private byte[] ReceiveFrame(out byte nSlave, bool bRequest, int nTimeout = -1)
        {
            int nWait = nTimeout < 0 ? ResponseTimeout : nTimeout;
            byte[] pdu;
            if (m_modbusType == ModbusType.TCPIP)
            {
                byte[] header = ReadExactly(7, nWait);
                if (header[0] != (byte)(m_nTransactionId >> 8) || header[1] != (byte)m_nTransactionId)
                    throw new IOException("Wrong transaction id");
                nSlave = header[6];
                pdu = ReadExactly(((header[4] << 8) | header[5]) - 1, nWait);
            }
            else
            {
                byte[] head = ReadExactly(2, nWait);
                nSlave = head[0];
                byte nFunction = head[1];
                m_nLastFunction = nFunction;
                byte[] body;
                if ((nFunction & 0x80) != 0)
                    body = ReadExactly(1, nWait);
                else if (nFunction == 3 && !bRequest)
                {
                    byte[] count = ReadExactly(1, nWait);
                    body = Concat(count, ReadExactly(count[0], nWait));
                }
                else if (nFunction == 16 && bRequest)
                {
                    byte[] fixedPart = ReadExactly(5, nWait);
                    body = Concat(fixedPart, ReadExactly(fixedPart[4], nWait));
                }
                else
                    body = ReadExactly(4, nWait);
                byte[] crc = ReadExactly(2, nWait);
                byte[] frame = Concat(Concat(head, body), crc);
                ushort nCrc = Crc16(frame, frame.Length - 2);
                if (crc[0] != (byte)nCrc || crc[1] != (byte)(nCrc >> 8))
                    throw new IOException("CRC error");
                pdu = Concat(new byte[] { nFunction }, body);
            }
            m_modbusEventHandler.OnLog(this, new ComLogEventArgs("RX " + BitConverter.ToString(pdu)));
            return pdu;
        }

        private byte[] ReadExactly(int nLength, int nTimeout)
        {
            byte[] buffer = new byte[nLength];
            DateTime end = DateTime.Now.AddMilliseconds(nTimeout);
            int nRead = 0;
            while (nRead < nLength)
            {
                int nLeft = (int)(end - DateTime.Now).TotalMilliseconds;
                if (nLeft <= 0)
                    throw new TimeoutException("Timeout");
                m_stream.ReadTimeout = nLeft;
                int n;
                try
                {
                    n = m_stream.Read(buffer, nRead, nLength - nRead);
                }
                catch (IOException e)
                {
                    if (e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.TimedOut)
                        throw new TimeoutException("Timeout");
                    throw;
                }
                if (n <= 0)
                    throw new IOException("Connection closed");
                nRead += n;
            }
            return buffer;
        }

        private void DiscardInput()
        {
            try
            {
                if (m_serialPort != null && m_serialPort.IsOpen)
                    m_serialPort.DiscardInBuffer();
                else if (m_tcpClient != null && m_tcpClient.Connected)
                {
                    byte[] buffer = new byte[256];
                    while (m_tcpClient.Available > 0)
                        m_stream.Read(buffer, 0, buffer.Length);
                }
            }
            catch (Exception)
            {
            }
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] result = new byte[a.Length + b.Length];
            Array.Copy(a, result, a.Length);
            Array.Copy(b, 0, result, a.Length, b.Length);
            return result;
        }

        private static ushort Crc16(byte[] data, int nLength)
        {
            ushort nCrc = 0xFFFF;
            for (int i = 0; i < nLength; i++)
            {
                nCrc ^= data[i];
                for (int j = 0; j < 8; j++)
                    nCrc = (ushort)((nCrc & 1) != 0 ? (nCrc >> 1) ^ 0xA001 : nCrc >> 1);
            }
            return nCrc;
        }
    }
}
