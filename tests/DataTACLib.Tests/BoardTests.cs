using System.Collections.Generic;
using System.IO;
using Xunit;

namespace DataTACLib.Tests
{
    /// <summary>DataTAC and DataQC against the board stand-in over Modbus TCP.</summary>
    public class BoardTests
    {
        /// <summary>
        /// The plain sessions get no extra configuration, so their registers start exactly as
        /// BoardSession presets them.
        /// </summary>
        static BoardSession<FolderDataTAC> TacSession()
        {
            return new BoardSession<FolderDataTAC>(dir => new FolderDataTAC(dir));
        }

        [Fact]
        public void IdentifiesTheBoard()
        {
            using (var session = TacSession())
            {
                session.Connect();
                var dataTAC = session.DataTAC;
                // TAC6 is expected from the CID 26006 preset in 40003, the only identity register
                // here that is not 0 or a version or serial word.
                Assert.Equal(DataTAC.TYPE_CB.TAC6, dataTAC.GetTypeCB());
                Assert.Equal(new short[] { 2, 10, 3, 7 }, new[] { dataTAC.m_versionTAC.VER_MAJ, dataTAC.m_versionTAC.VER_MIN, dataTAC.m_versionTAC.VER_REV, dataTAC.m_versionTAC.VER_BUILD });
                // Boot 1.2.5 is expected as 1*10000 + 2*100 + 5 = 10205.
                Assert.Equal(10205, dataTAC.m_versionTAC.GetNumVerBoot());
                // Each serial word 0x12, 0x3456, 0x789A and 1 is expected as four hex digits, 0012
                // 3456 789A 0001, run together.
                Assert.Equal("00123456789A0001", dataTAC.m_versionTAC.GetSerialNumberFromRegisters());
                Assert.False(dataTAC.IsBoardSNNull());

                // Asked anew while two writes are queued: read again once they are done
                session.WaitIdle();
                dataTAC.Reset(false);
                dataTAC.SetHeatSP(22.5);
                dataTAC.SetCoolSP(23.5);
                // Tick asks reads only when no write is in progress, so the identity reads have to
                // wait behind the two queued writes before this turns true again.
                Assert.False(dataTAC.HasValidGeneralDataFromBoardAsynchronous());
                Assert.True(session.RunUntil(() => dataTAC.HasValidGeneralDataFromBoardAsynchronous()));
                Assert.Equal(DataTAC.TYPE_CB.TAC6, dataTAC.GetTypeCB());
            }
        }

        [Fact]
        public void DiscoverFindsTheBoardAsTheProgramsDiscoveryAsks()
        {
            using (var session = TacSession())
            {
                session.Connect();
                session.Board.AnswerDiscover(30303, "00:00:00:00:00:01", "CB4 TAC6");
                // The discovered event may arrive on another thread, so a BlockingCollection hands
                // it over and TryTake waits up to 5000 ms.
                var found = new System.Collections.Concurrent.BlockingCollection<ModbusLib.DiscoveredEventArgs>();
                var modbus = session.DataTAC.m_modbus;   // as MainWindow.7 hands it to FormDiscover
                modbus.m_modbusEventHandler.RaiseDiscoveredEvent += (s, e) => found.Add(e);
                modbus.Discover(true);
                ModbusLib.DiscoveredEventArgs board;
                Assert.True(found.TryTake(out board, 5000));
                // Discovery is switched off as soon as one board has answered, before the asserts
                // run.
                modbus.Discover(false);
                Assert.Equal("TAC", board.Type);
                Assert.Equal("127.0.0.1", board.IPAdddress[0]);
            }
        }

        [Fact]
        public void PollsTheReadGroupsThroughTheTypedGetters()
        {
            using (var session = TacSession())
            {
                // Temperatures are stored in tenths: 215 is expected back as 21.5 from GetT1, and
                // 99 in 40162 as 9.9 from GetT8.
                session.Set(40155, 215); // T1
                session.Set(40161, 88); session.Set(40162, 99); // T7, T8
                session.Set(40065, 1200); session.Set(40066, 150); session.Set(40067, 55); session.Set(40068, 2300); // supply fan
                session.Set(41410, 1945); // Sunday (day 6), slot 6 (index 5) starts 19:45
                session.Set(41804, 1); session.Set(41805, 10); session.Set(41806, 30); session.Set(41807, 4); // heating season
                // Seconds, minutes, hours, day, month, year and weekday in 40400 to 40406, in the
                // order GetTimeCB hands them back.
                session.Set(40400, 5); session.Set(40401, 45); session.Set(40402, 13); session.Set(40403, 24); session.Set(40404, 12); session.Set(40405, 2026); session.Set(40406, 3);
                session.Connect();
                var dataTAC = session.DataTAC;
                // The IO group is queued and the link drained, and then ReadRegistersAsynchronous
                // is called directly, outside Tick.
                dataTAC.ReadGroupIO(true);
                session.WaitIdle();
                dataTAC.ReadRegistersAsynchronous(); // the ST slots are off: the first IO block is asked at once
                Assert.True(dataTAC.IsPending(40111));
                dataTAC.ReadGroupST(true);
                dataTAC.ReadGroupBS(true);
                dataTAC.ReadGroupTS(true); // the whole week, as the time-slot screen asks
                dataTAC.ReadGroupSM(true);

                short s = 0, m = 0, h = 0, d = 0, mo = 0, y = 0, wd = 0;
                int nFan = 0;
                // The loop ticks until every getter reports a value and T1 is above 0. Here d, mo
                // and h are only scratch values; they are read properly below.
                Assert.True(session.RunUntil(() => dataTAC.GetTimeCB(ref s, ref m, ref h, ref d, ref mo, ref y, ref wd) && dataTAC.GetT1() > 0 && dataTAC.GetRegisterValue(ref nFan, 40068, false)
                    && dataTAC.GetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING, ref d, ref mo, ref d, ref mo) && dataTAC.GetTimeSlotHour(ref h, 5, 6)));

                Assert.Equal(21.5, dataTAC.GetT1());
                Assert.Equal(9.9, dataTAC.GetT8());
                short nFlow = 0, nPa = 0, nPWM = 0, nRPM = 0;
                // Fan 1 is the supply fan: 40065 to 40068 come back as flow, pressure, PWM and
                // RPM.
                dataTAC.GetFanInfo(1, ref nFlow, ref nPa, ref nPWM, ref nRPM);
                Assert.Equal(new short[] { 1200, 150, 55, 2300 }, new[] { nFlow, nPa, nPWM, nRPM });
                // The stored 1945 is expected as hour 19 and minute 45 of slot index 5 on day 6.
                Assert.True(dataTAC.GetTimeSlotHour(ref h, 5, 6) && dataTAC.GetTimeSlotMinute(ref m, 5, 6));
                Assert.Equal(new short[] { 19, 45 }, new[] { h, m });
                short nDayStart = 0, nMonthStart = 0, nDayEnd = 0, nMonthEnd = 0;
                // 41804 to 41807 come back as start day 1, start month 10, end day 30 and end
                // month 4.
                Assert.True(dataTAC.GetSeasonPeriod(DataTAC.SEASON_FEATURE.HEATING, ref nDayStart, ref nMonthStart, ref nDayEnd, ref nMonthEnd));
                Assert.Equal(new short[] { 1, 10, 30, 4 }, new[] { nDayStart, nMonthStart, nDayEnd, nMonthEnd });
                Assert.True(dataTAC.GetTimeCB(ref s, ref m, ref h, ref d, ref mo, ref y, ref wd));
                Assert.Equal(new short[] { 5, 45, 13, 24, 12, 2026, 3 }, new[] { s, m, h, d, mo, y, wd });
            }
        }

        [Fact]
        public void AQueuedWriteIsConfirmedAndSeenOnTheBoard()
        {
            using (var session = TacSession())
            {
                session.Connect();
                var dataTAC = session.DataTAC;
                // The setpoint goes in tenths: 22.5 must reach the board as 225 once 40425 is no
                // longer pending, and GetHeatSP must turn it back into 22.5.
                dataTAC.SetHeatSP(22.5);
                Assert.True(session.RunUntil(() => !dataTAC.IsPending(40425)));
                Assert.Equal(225, session.Get(40425));
                double dSP = 0;
                Assert.True(dataTAC.GetHeatSP(ref dSP));
                Assert.Equal(22.5, dSP);
            }
        }

        /// <summary>
        /// Matches both CheckWriteModbusTimeout and CheckReadModbusTimeout, so RunOutRetries serves
        /// writes and reads alike.
        /// </summary>
        delegate bool CheckTimeout(ref Queue<ushort> arRegisterFailed);

        /// <summary>
        /// Lets what is pending time out through its three retries, each check nSeconds later, and
        /// returns what the fourth check reports as failed.
        /// </summary>
        static ushort[] RunOutRetries(BoardSession<FolderDataTAC> session, int nSeconds, CheckTimeout check)
        {
            var arFailed = new Queue<ushort>();
            for (int nCheck = 0; nCheck < 3; nCheck++)
            {
                // Settle comes before each check, so whatever the previous check sent again has
                // reached the board before the next check.
                session.Settle();
                session.DataTAC.Age(nSeconds);
                Assert.True(check(ref arFailed)); // sent again
            }
            session.Settle();
            session.DataTAC.Age(nSeconds);
            // The fourth check must return false and fill arFailed with what gave up.
            Assert.False(check(ref arFailed));
            return arFailed.ToArray();
        }

        static int RequestsTo(BoardSession<FolderDataTAC> session, int nFunction, ushort nRegister)
        {
            // Board.Requests is read under the Board.Registers lock, the same lock Set and Get
            // take. Function 6 is the Modbus single-register write and 3 the holding-register
            // read.
            lock (session.Board.Registers)
                return session.Board.Requests.FindAll(r => r[0] == nFunction && r[1] == nRegister).Count;
        }

        [Fact]
        public void AWriteTheBoardNeverConfirmsIsDroppedAndNotWrittenAgain()
        {
            using (var session = TacSession())
            {
                // 40425 starts at 200 and is expected to stay 200 at the end, so the unanswered
                // write is never applied on the board.
                session.Set(40425, 200);
                session.Board.Unanswered.Add(40425);
                session.Connect();
                var dataTAC = session.DataTAC;
                dataTAC.SetHeatSP(22.5);

                // Writes are checked 6 s apart: three resends, then 40425 is reported once and
                // dropped from pending.
                Assert.Equal(new ushort[] { 40425 }, RunOutRetries(session, 6, dataTAC.CheckWriteModbusTimeout));
                Assert.False(dataTAC.IsPending(40425));
                session.WaitIdle(); // the last write sent has reached the board

                // A further aged check must find nothing to fail and return true, and the board
                // must see no extra function 6 request for 40425.
                var arFailed = new Queue<ushort>();
                int nWrites = RequestsTo(session, 6, 40425);
                dataTAC.Age(6);
                Assert.True(dataTAC.CheckWriteModbusTimeout(ref arFailed));
                session.Settle();
                Assert.Equal(nWrites, RequestsTo(session, 6, 40425));
                Assert.Equal(200, session.Get(40425));
            }
        }

        [Fact]
        public void InSlaveModeAWriteHandedToTheTableIsNotWrittenAgain()
        {
            using (var session = TacSession())
            {
                session.Connect();
                var dataTAC = session.DataTAC;
                dataTAC.MODBUS_MASTER = false; // the board is the master: writes go into the table it reads
                session.WaitIdle();
                dataTAC.SetCoolSP(23.5);

                // With the board as master, nothing waits for a confirmation: an aged check
                // reports no failure and 40447, the cool setpoint, is no longer pending.
                var arFailed = new Queue<ushort>();
                dataTAC.Age(6);
                Assert.True(dataTAC.CheckWriteModbusTimeout(ref arFailed));
                Assert.False(dataTAC.IsPending(40447));
            }
        }

        [Fact]
        public void AReadTheBoardNeverAnswersIsReportedOnceAndNoLongerRetried()
        {
            using (var session = TacSession())
            {
                // Reads of 41500 go unanswered. The loop waits until the single read is actually
                // pending before timing it out.
                session.Board.Unanswered.Add(41500);
                session.Connect();
                var dataTAC = session.DataTAC;
                dataTAC.ReadGroupSL(true); // read once
                Assert.True(session.RunUntil(() => dataTAC.IsPending(41500)));

                // Reads are checked 7 s apart: after three resends, 41500 is reported once and
                // leaves the pending set.
                Assert.Equal(new ushort[] { 41500 }, RunOutRetries(session, 7, dataTAC.CheckReadModbusTimeout));
                Assert.False(dataTAC.IsPending(41500));

                var arFailed = new Queue<ushort>();
                // Four more aged checks, each followed by Settle, must not send a single further
                // function 3 request to 41500.
                int nReads = RequestsTo(session, 3, 41500);
                for (int nCheck = 0; nCheck < 4; nCheck++)
                {
                    dataTAC.Age(7);
                    Assert.True(dataTAC.CheckReadModbusTimeout(ref arFailed));
                    session.Settle();
                }
                Assert.Equal(nReads, RequestsTo(session, 3, 41500));
            }
        }

        [Fact]
        public void QcRestoresTheParametersAfterTheQc()
        {
            using (var session = new BoardSession<FolderDataQC>(dir => new FolderDataQC(dir)))
            {
                // 350 is the value SetPreheaterSetpoint reads before writing 400, and so the one
                // the restore must put back.
                session.Set(40518, 350);
                session.Connect();
                var dataQC = session.DataTAC;
                dataQC.ForceBypassOpen(); // 40223 = 1, restored to 0
                Assert.True(dataQC.SetPreheaterSetpoint(true)); // 40518 = 400, its value read first
                // Both QC writes must have reached the board before the restore starts.
                Assert.True(session.RunUntil(() => session.Get(40518) == 400 && session.Get(40223) == 1));

                string sStepID = "", sMessage = "";
                Assert.True(dataQC.RestoreParamAfterQC(ref sStepID, ref sMessage));
                int nRegisterFailed = 0, nExpected = 0, nRead = 0;
                // CheckRestoredValues is polled with ticking until it succeeds, and then the board
                // itself must hold the old values again.
                Assert.True(session.RunUntil(() => dataQC.CheckRestoredValues(ref nRegisterFailed, ref nExpected, ref nRead)));
                Assert.Equal(350, session.Get(40518));
                Assert.Equal(0, session.Get(40223));
            }
        }

        [Fact]
        public void QcReadsTheRegistersToSaveThenSavesThem()
        {
            // 40540 is flagged 32-bit, so its value spans 40540 and 40541.
            string sConfig = "<RegistersToSave><R Num=\"40005\" Desc=\"Major\"/></RegistersToSave>"
                + "<WritableRegistersToSaveAfterQC><R Num=\"40500\" Desc=\"Setpoint\"/><R Num=\"40540\" Desc=\"Hours\" Type_32=\"1\"/></WritableRegistersToSaveAfterQC>";
            using (var session = new BoardSession<FolderDataQC>(dir => new FolderDataQC(dir), sConfig))
            {
                // 40540 = 1 and 40541 = 2 are expected to be saved as 2*65536 + 1 = 131073, so
                // 40541 is the high word.
                session.Set(40500, 123); session.Set(40540, 1); session.Set(40541, 2);
                session.Connect();
                var dataQC = session.DataTAC;
                // No ticks here: the condition itself calls ReadRegistersToSaveAsynchronous on
                // every pass until the writable registers are ready to save.
                Assert.True(session.RunUntil(() => { dataQC.ReadRegistersToSaveAsynchronous(); return dataQC.ReadyToSaveWrittableRegisters(); }, false));

                Assert.True(dataQC.SaveRegisters(session.Folder.File("saved.csv")));
                string[] lines = File.ReadAllLines(session.Folder.File("saved.csv"));
                Assert.StartsWith("SN;00123456789A0001;VS;2.10.3.7;", lines[0]);
                Assert.Equal(new[] { "40005;Major;2", "40500;Setpoint;123", "40540;Hours;131073" }, new[] { lines[1], lines[2], lines[3] });
            }
        }

        [Fact]
        public void QcPrintsTheBoardsLabel()
        {
            // A separate folder is needed because the label path goes into the config attributes
            // before the session, and with it the session's own folder, exists.
            using (var folder = new TestFolder())
            using (var session = new BoardSession<FolderDataQC>(dir => new FolderDataQC(dir), "", "FileLabelQC=\"" + folder.File("label.txt") + "\""))
            {
                session.Connect();
                session.DataTAC.PrintLabel();
                // The label is expected to carry the CID padded to six digits, 026006, and the
                // firmware version without its build number.
                Assert.Equal("CB4 TAC6\r\nCID 026006\r\nS:2.10.3 H:", File.ReadAllText(folder.File("label.txt")));
            }
        }
    }
}
