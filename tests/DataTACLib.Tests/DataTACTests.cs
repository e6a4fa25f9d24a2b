/*
 * Tests DataTAC with no board: config loading, the SIM mode that keeps registers in par.bin, the
 * expression evaluator, unit conversion and saving registers to CSV. Most tests go through
 * LoadSim, which writes the register image and the SIM config into a TestFolder before LoadDoc.
 * SimConfig lists 40010 and 40011 as 16-bit and 40020 as 32-bit, and the save tests rely on those
 * types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace DataTACLib.Tests
{
    public class DataTACTests
    {
        const string SimConfig = "<Root><Config ComType=\"SIM\" Address=\"1\"/>"
            + "<RegistersToSave><R Num=\"40010\" Desc=\"Ten\"/><R Num=\"40011\" Desc=\"Eleven\"/><R Num=\"40020\" Desc=\"Type\" Type_32=\"1\"/></RegistersToSave></Root>";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test runs with the invariant
        /// culture, and "21.5" is formatted and parsed with a dot.
        /// </summary>
        public DataTACTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// par.bin must be written before the instance is built and loaded, since the SIM register
        /// values are read from it.
        /// </summary>
        static FolderDataTAC LoadSim(TestFolder folder, Dictionary<ushort, ushort> par)
        {
            folder.WritePar("par.bin", par);
            var dataTAC = new FolderDataTAC(folder.Path);
            Assert.True(dataTAC.LoadDoc(folder.Write("Config.xml", SimConfig)));
            return dataTAC;
        }

        [Fact]
        public void TheApplicationFolderIsTheAssemblysFolder()
        {
            var dataTAC = new DataTAC();
            // m_sDirApp is private, so reflection reads it.
            var dir = (string)typeof(DataTAC).GetField("m_sDirApp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dataTAC);
            Assert.Equal(Path.GetDirectoryName(typeof(DataTAC).Assembly.Location), dir);
        }

        [Fact]
        public void LoadDocReadsConnectionSettingsAndRegistersToSave()
        {
            using (var folder = new TestFolder())
            {
                var dataTAC = new FolderDataTAC(folder.Path);
                // A missing file makes LoadDoc return false.
                Assert.False(dataTAC.LoadDoc(folder.File("none.xml")));

                // Every connection attribute is kept as its string. ComType TCP/IP turns SIM mode
                // off and picks the TCPIP Modbus type, and the XML comment inside RegistersToSave
                // adds no register.
                string sFile = folder.Write("Config.xml", "<Root><Config ComType=\"TCP/IP\" Port=\"COM4\" Baudrate=\"19200\" Parity=\"E\" HostAddress=\"127.0.0.1\" HostPort=\"1502\" Address=\"7\"/>"
                    + "<RegistersToSave><R Num=\"40005\" Desc=\"Major\"/><!-- the appliance type --><R Num=\"40020\" Type_32=\"1\" Desc=\"Type\"/></RegistersToSave></Root>");
                Assert.True(dataTAC.LoadDoc(sFile));
                Assert.Equal("COM4", dataTAC.m_sPortRTU);
                Assert.Equal("19200", dataTAC.m_sSpeedRTU);
                Assert.Equal("E", dataTAC.m_sParityRTU);
                Assert.Equal("127.0.0.1", dataTAC.m_sHost);
                Assert.Equal("1502", dataTAC.m_sHostPort);
                Assert.Equal("7", dataTAC.m_sModbusAddress);
                Assert.False(dataTAC.SIM_MODE);
                Assert.Equal(ModbusLib.Modbus.ModbusType.TCPIP, dataTAC.m_modbus.m_modbusType);
                Assert.Equal(new List<ushort> { 40005, 40020 }, dataTAC.RegistersToSave);
            }
        }

        [Fact]
        public void SimulationLoadsWritesAndSavesParBin()
        {
            using (var folder = new TestFolder())
            {
                var dataTAC = LoadSim(folder, new Dictionary<ushort, ushort> { { 40003, 26006 }, { 40010, 215 } });
                Assert.True(dataTAC.SIM_MODE);
                Assert.True(dataTAC.StartComCB());
                int nValue = 0;
                Assert.True(dataTAC.GetRegisterValue(ref nValue, 40010, false));
                Assert.Equal(215, nValue);

                // -5 written to a 16-bit register comes back as -5, so it is read as signed;
                // 0x12345 needs the 32-bit flag and spans 40020 and 40021.
                dataTAC.WriteValueToCB(-5, 40011, false);
                Assert.True(dataTAC.GetRegisterValue(ref nValue, 40011, false));
                Assert.Equal(-5, nValue);
                dataTAC.WriteValueToCB(0x12345, 40020, true);
                Assert.True(dataTAC.GetRegisterValue(ref nValue, 40020, true));
                Assert.Equal(0x12345, nValue);

                // A fresh instance on the same folder must read back both written values, so
                // EndCom is expected to have saved par.bin.
                dataTAC.EndCom();
                var reloaded = new FolderDataTAC(folder.Path);
                reloaded.LoadDoc(folder.File("Config.xml"));
                Assert.True(reloaded.GetRegisterValue(ref nValue, 40011, false));
                Assert.Equal(-5, nValue);
                Assert.True(reloaded.GetRegisterValue(ref nValue, 40020, true));
                Assert.Equal(0x12345, nValue);
            }
        }

        [Fact]
        public void ComputeExpressionTakesRegistersInternalValuesAndBooleans()
        {
            using (var folder = new TestFolder())
            {
                var dataTAC = LoadSim(folder, new Dictionary<ushort, ushort> { { 40010, 4 }, { 40011, 10 } });
                dataTAC.SetInternalValue("ID_X", "3");

                // Blank input gives 0.
                Assert.Equal(0, dataTAC.ComputeExpression(" "));
                // Multiplication binds before addition: 4+2*3 = 10, and (4+2)*4 = 24.
                Assert.Equal(10, dataTAC.ComputeExpression("#40010+2*3"));
                Assert.Equal(-6, dataTAC.ComputeExpression("#40010-#40011"));
                Assert.Equal(24, dataTAC.ComputeExpression("(#40010+2)*4"));
                // #ID_X is the internal value set above, 3, so 3+4 = 7.
                Assert.Equal(7, dataTAC.ComputeExpression("#ID_X+#40010"));
                // In boolean mode * acts as AND and + as OR: 10>=10 AND 3=3 gives 1, 4=5 OR 10>9
                // gives 1, and 4!=4 gives 0.
                Assert.Equal(1, dataTAC.ComputeExpression("#40011>=10*#ID_X=3", true));
                Assert.Equal(0, dataTAC.ComputeExpression("#40010!=4", true));
                Assert.Equal(1, dataTAC.ComputeExpression("#40010=5+#40011>9", true));

                double dError = UInt32.MaxValue; // the error code, converted as the code converts it
                int nError = (int)dError;
                // Division by zero must yield that error code.
                Assert.Equal(nError, dataTAC.ComputeExpression("#40010/0"));
                Assert.Equal(nError, dataTAC.ComputeExpression("1+(#40010/0)")); // a failing group fails the whole
                Assert.Equal(9, dataTAC.ComputeExpression("(#40010*2)+1"));      // a group left of the operator
                Assert.Equal(13, dataTAC.ComputeExpression("1+#40010*(2+1)"));   // the terms before a group stay
            }
        }

        [Fact]
        public void UnitConversionGoesBothWays()
        {
            using (var folder = new TestFolder())
            {
                var dataTAC = LoadSim(folder, new Dictionary<ushort, ushort>());
                // Temperatures go by tenths: 215 reads "21.5", and "21.49" becomes 214, so the
                // rest below a tenth is dropped, not rounded up.
                Assert.Equal("21.5", dataTAC.ConvertDataValueToExpression(DataTAC.VALUE_TYPE.TEMPERATURE, 215));
                Assert.Equal(214, dataTAC.ConvertExpressionToDataValue("21.49", DataTAC.VALUE_TYPE.TEMPERATURE));
                // 48 hours read as 2 days and 60 hours as 3, while a percent passes through
                // unchanged.
                Assert.Equal("2", dataTAC.ConvertDataValueToExpression(DataTAC.VALUE_TYPE.DAY_FROM_HOURS, 48));
                Assert.Equal("3", dataTAC.ConvertDataValueToExpression(DataTAC.VALUE_TYPE.DAY_FROM_HOURS, 60));
                Assert.Equal("37", dataTAC.ConvertDataValueToExpression(DataTAC.VALUE_TYPE.PERCENT, 37));
            }
        }

        [Fact]
        public void SaveRegistersWritesAHeaderAndOneLinePerRegister()
        {
            using (var folder = new TestFolder())
            {
                // 0xFFFF in 40011 is expected to be saved as -1, and 40020 = 1 with 40021 = 2 as
                // the 32-bit 131073. The serial words are set directly, since no board is read.
                var dataTAC = LoadSim(folder, new Dictionary<ushort, ushort> { { 40010, 7 }, { 40011, 0xFFFF }, { 40020, 1 }, { 40021, 2 } });
                dataTAC.m_versionTAC.SN1 = 0x12;
                dataTAC.m_versionTAC.SN2 = 0x3456;
                dataTAC.m_versionTAC.SN3 = 0x789A;
                dataTAC.m_versionTAC.SN4 = 1;
                Assert.True(dataTAC.SaveRegisters(folder.File("regs.csv")));

                string[] lines = File.ReadAllLines(folder.File("regs.csv"));
                Assert.StartsWith("SN;00123456789A0001;VS;", lines[0]);
                Assert.Equal(new[] { "40010;Ten;7", "40011;Eleven;-1", "40020;Type;131073" }, new[] { lines[1], lines[2], lines[3] });
                // Four lines: the header, then one per listed register, with the 32-bit one
                // written once.
                Assert.Equal(4, lines.Length);
            }
        }

        [Fact]
        public void ARunOfMoreThan120RegistersSavesEachRegisterOnce()
        {
            using (var folder = new TestFolder())
            {
                folder.WritePar("par.bin", new Dictionary<ushort, ushort>());
                var registers = new System.Text.StringBuilder();
                // 138 consecutive registers, 41000 to 41137, form one run longer than 120.
                for (int n = 41000; n < 41138; n++)
                    registers.AppendFormat("<R Num=\"{0}\" Desc=\"R\"/>", n);
                var dataTAC = new FolderDataTAC(folder.Path);
                Assert.True(dataTAC.LoadDoc(folder.Write("Config.xml", "<Root><Config ComType=\"SIM\"/><RegistersToSave>" + registers + "</RegistersToSave></Root>")));

                Assert.True(dataTAC.SaveRegisters(folder.File("regs.csv")));
                // The header plus 138 lines: each register is saved exactly once and none is lost.
                Assert.Equal(1 + 138, File.ReadAllLines(folder.File("regs.csv")).Length);
            }
        }
    }
}
