// A plain stand-in for the unit's control board, which these machines lack: a Modbus TCP slave on
// 127.0.0.1 that answers function 3 from a register map loaded from a file in par.bin's format
// (4-byte big-endian register/value records), keeps what function 6 writes, and answers a
// request that touches a register outside its map with exception 2 (illegal data address). It also
// answers Discover on a UDP port of any address of this machine (so ModbusLib's broadcast reaches it),
// giving 127.0.0.1 as the board's address. Nothing of the board's behaviour beyond that.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BoardStandIn
{
    public class Board
    {
        // Register number (4xxxx) -> value.
        public readonly Dictionary<ushort, ushort> Registers = new Dictionary<ushort, ushort>();
        // Requests touching these registers get no answer and change nothing (a board that does not answer).
        public readonly HashSet<ushort> Unanswered = new HashSet<ushort>();
        // Every request received: function, first register, quantity or value written.
        public readonly List<int[]> Requests = new List<int[]>();

        private TcpListener m_listener;

        public static Board Load(string sParFile)
        {
            Board board = new Board();
            byte[] data = File.ReadAllBytes(sParFile);
            for (int i = 0; i + 4 <= data.Length; i += 4)
                board.Registers[(ushort)((data[i] << 8) | data[i + 1])] = (ushort)((data[i + 2] << 8) | data[i + 3]);
            return board;
        }

        /// <summary>Listens on 127.0.0.1:nPort (0: a free port) and returns the port.</summary>
        public int Start(int nPort = 0)
        {
            m_listener = new TcpListener(IPAddress.Any, nPort);
            m_listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            if (m_listener != null)
                m_listener.Stop();
            if (m_udp != null)
                m_udp.Close();
        }

        private UdpClient m_udp;

        /// <summary>
        /// Answers "DISCOVER" datagrams on nPort of any address with "TAC;MAC address;127.0.0.1;board".
        /// </summary>
        public void AnswerDiscover(int nPort, string sMacAddress, string sBoard)
        {
            m_udp = new UdpClient(new IPEndPoint(IPAddress.Any, nPort));
            UdpClient udp = m_udp;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        if (System.Text.Encoding.ASCII.GetString(udp.Receive(ref from)) != "DISCOVER")
                            continue;
                        byte[] answer = System.Text.Encoding.ASCII.GetBytes(String.Format("TAC;{0};127.0.0.1;{1}", sMacAddress, sBoard));
                        udp.Send(answer, answer.Length, from);
                    }
                }
                catch (Exception)
                {
                    // closed
                }
            }) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] header = Read(stream, 7);
                        byte[] pdu = Read(stream, ((header[4] << 8) | header[5]) - 1);
                        byte[] answer = Answer(pdu);
                        if (answer == null)
                            continue;
                        byte[] frame = new byte[7 + answer.Length];
                        Array.Copy(header, frame, 7);
                        frame[4] = (byte)((answer.Length + 1) >> 8);
                        frame[5] = (byte)(answer.Length + 1);
                        Array.Copy(answer, 0, frame, 7, answer.Length);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception)
                {
                    // client gone
                }
            }
        }

        private static byte[] Read(Stream stream, int nLength)
        {
            byte[] buffer = new byte[nLength];
            for (int nRead = 0; nRead < nLength; )
            {
                int n = stream.Read(buffer, nRead, nLength - nRead);
                if (n <= 0)
                    throw new IOException("closed");
                nRead += n;
            }
            return buffer;
        }

        /// <summary>The answer to a request's PDU, or null for no answer.</summary>
        private byte[] Answer(byte[] pdu)
        {
            byte nFunction = pdu[0];
            ushort nStart = (ushort)(((pdu[1] << 8) | pdu[2]) + 40001);
            int nQuantity = nFunction == 6 ? 1 : (pdu[3] << 8) | pdu[4];
            lock (Registers)
            {
                Requests.Add(new[] { nFunction, nStart, nFunction == 6 ? (pdu[3] << 8) | pdu[4] : nQuantity });
                for (int i = 0; i < nQuantity; i++)
                {
                    if (Unanswered.Contains((ushort)(nStart + i)))
                        return null;
                }
                if (nFunction != 3 && nFunction != 6)
                    return new byte[] { (byte)(nFunction | 0x80), 1 };
                for (int i = 0; i < nQuantity; i++)
                {
                    if (!Registers.ContainsKey((ushort)(nStart + i)))
                        return new byte[] { (byte)(nFunction | 0x80), 2 };
                }

                if (nFunction == 3)
                {
                    byte[] answer = new byte[2 + 2 * nQuantity];
                    answer[0] = 3;
                    answer[1] = (byte)(2 * nQuantity);
                    for (int i = 0; i < nQuantity; i++)
                    {
                        ushort nValue = Registers[(ushort)(nStart + i)];
                        answer[2 + 2 * i] = (byte)(nValue >> 8);
                        answer[3 + 2 * i] = (byte)nValue;
                    }
                    return answer;
                }
                Registers[nStart] = (ushort)((pdu[3] << 8) | pdu[4]);
                byte[] echo = new byte[5];
                Array.Copy(pdu, echo, 5);
                return echo;
            }
        }

        /// <summary>
        /// BoardStandIn board.bin [port]: serves the map on 127.0.0.1 (port 502 by default) and
        /// answers Discover on UDP port 30303, ModbusLib's Discover port, until Enter.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("BoardStandIn board.bin [port]");
                return;
            }
            Board board = Load(args[0]);
            int nPort = board.Start(args.Length > 1 ? Convert.ToInt32(args[1]) : 502);
            board.AnswerDiscover(30303, "00:00:00:00:00:01", "CB4 TAC6");
            Console.WriteLine("Board stand-in: Modbus TCP on 127.0.0.1:{0}, {1} registers; Discover on UDP port 30303. Enter stops it.", nPort, board.Registers.Count);
            Console.ReadLine();
            board.Stop();
        }
    }
}
