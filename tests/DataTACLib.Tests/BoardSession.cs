using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using BoardStandIn;
using ModbusLib;
using Xunit;

namespace DataTACLib.Tests
{
    /// <summary>
    /// A DataTAC (or DataQC) talking to the board stand-in over TCP, driven as the program drives
    /// it (MainWindow.2 LoadConfig, MainWindow.3 timerTickStartCom_Tick and timerTickCom_Tick).
    /// </summary>
    public sealed class BoardSession<T> : IDisposable where T : DataTAC
    {
        public readonly TestFolder Folder = new TestFolder();
        public readonly Board Board = new Board();
        public readonly T DataTAC;
        private readonly List<Dictionary<int, int>> m_arEventReadDone = new List<Dictionary<int, int>>();
        private readonly List<EventArgs> m_arEventWriteDone = new List<EventArgs>();

        /// <summary>A board that holds every register the jobs read, all 0 but its identity.</summary>
        public BoardSession(Func<string, T> create, string sExtraConfig = "", string sConfigAttributes = "")
        {
            foreach (var range in new[] { new[] { 40000, 42000 }, new[] { 43000, 43010 }, new[] { 48000, 48010 }, new[] { 49150, 49160 } })
                for (int n = range[0]; n < range[1]; n++)
                    Board.Registers[(ushort)n] = 0;
            Set(40003, 26006); // CID
            Set(40005, 2); Set(40006, 10); Set(40007, 3); Set(40009, 7); // firmware 2.10.3 build 7
            Set(48004, 1); Set(48005, 2); Set(48006, 5); // boot 1.2.5
            Set(49154, 0x12); Set(49155, 0x3456); Set(49156, 0x789A); Set(49157, 1); // serial

            DataTAC = create(Folder.Path);
            Folder.WritePar("par.bin", new Dictionary<ushort, ushort>());
            int nPort = Board.Start();
            Assert.True(DataTAC.LoadDoc(Folder.Write("Config.xml", String.Format(
                "<Root><Config ComType=\"TCP/IP\" HostAddress=\"127.0.0.1\" HostPort=\"{0}\" Address=\"1\" {1}/>{2}</Root>", nPort, sConfigAttributes, sExtraConfig))));
        }

        public void Set(int nRegister, int nValue)
        {
            lock (Board.Registers)
                Board.Registers[(ushort)nRegister] = (ushort)nValue;
        }

        public int Get(int nRegister)
        {
            lock (Board.Registers)
                return Board.Registers[(ushort)nRegister];
        }

        /// <summary>StartComCB, then the start timer until the board's identity is known.</summary>
        public void Connect()
        {
            Assert.True(DataTAC.StartComCB());
            DataTAC.m_modbus.ResponseTimeout = 300;
            DataTAC.m_modbus.m_modbusEventHandler.RaiseComWriteDoneEvent += (s, e) => { lock (m_arEventWriteDone) m_arEventWriteDone.Add(e); };
            DataTAC.m_modbus.m_modbusEventHandler.RaiseComDataRxEvent += (s, e) => { lock (m_arEventReadDone) m_arEventReadDone.Add(e.mapRegValRec); };
            Assert.True(RunUntil(() => DataTAC.HasValidGeneralDataFromBoardAsynchronous(), false));
            DataTAC.FactoryResetDone = DataTACLib.DataTAC.FACTORY_RESET.DONE;
        }

        /// <summary>One tick of the communication timer.</summary>
        public void Tick()
        {
            List<Dictionary<int, int>> arReadDone;
            lock (m_arEventReadDone)
            {
                arReadDone = new List<Dictionary<int, int>>(m_arEventReadDone);
                m_arEventReadDone.Clear();
            }
            foreach (var mapRegValRec in arReadDone)
                DataTAC.ReadDoneEvent(mapRegValRec);

            List<EventArgs> arWriteDone;
            lock (m_arEventWriteDone)
            {
                arWriteDone = new List<EventArgs>(m_arEventWriteDone);
                m_arEventWriteDone.Clear();
            }
            foreach (var writeDone in arWriteDone)
                DataTAC.WriteDoneEvent(writeDone);

            if (!DataTAC.WritingRegister())
                DataTAC.ReadRegistersAsynchronous(0, 0);
            DataTAC.WriteRegistersAsynchronous();
        }

        /// <summary>Ticks (or only waits) until the condition holds, for at most 10 s.</summary>
        public bool RunUntil(Func<bool> condition, bool bTick = true)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 10)
            {
                if (condition())
                    return true;
                if (bTick)
                    Tick();
                Thread.Sleep(10);
            }
            return condition();
        }

        /// <summary>Lets the communication settle: ticks until the link is idle and the write queue empty.</summary>
        public void Settle()
        {
            RunUntil(() => DataTAC.m_modbus.CanSend() == 1 && !DataTAC.WritingRegister());
            Tick();
            WaitIdle();
            Tick();
        }

        /// <summary>Waits, without ticking, until the link has sent and finished all it was given.</summary>
        public void WaitIdle()
        {
            RunUntil(() => DataTAC.m_modbus.CanSend() == 1, false);
        }

        public void Dispose()
        {
            DataTAC.EndCom();
            Board.Stop();
            Folder.Dispose();
        }
    }
}
