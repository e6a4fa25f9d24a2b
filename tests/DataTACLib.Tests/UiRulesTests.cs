/*
 * Exercises the UI assembly's rules that need no WPF, against a simulated board. xUnit builds a
 * new instance per test, so the constructor gives each test a fresh folder with a par.bin, a
 * FolderDataTAC loaded from a SIM config, and cleared static state in ShowDataTAC, MenuSettings
 * and MenuInfo. That state is static and would otherwise leak between tests. Rows built by Row are
 * checked for visibility conditions, unit printing, clamping, write-back, internal values and menu
 * listings, against English texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using TAC_PC_UI;
using Xunit;

namespace DataTACLib.Tests
{
    /// <summary>
    /// The program's rules that need no WPF, through its own assembly, on a simulated board.
    /// </summary>
    public sealed class UiRulesTests : IDisposable
    {
        readonly TestFolder m_folder = new TestFolder();
        readonly FolderDataTAC m_dataTAC;

        public UiRulesTests()
        {
            // With invariant culture, "21.5" is parsed and printed with a dot whatever the
            // machine's settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            // These register values drive the assertions below. 40155 holds 215, which prints as
            // 21.5 °C in tenths, and 40011 holds 250, which later serves as a maximum.
            m_folder.WritePar("par.bin", new Dictionary<ushort, ushort> { { 40010, 4 }, { 40011, 250 }, { 40155, 215 }, { 40300, 6 } });
            m_dataTAC = new FolderDataTAC(m_folder.Path);
            m_dataTAC.LoadDoc(m_folder.Write("Config.xml", "<Root><Config ComType=\"SIM\"/></Root>"));
            // The data object is set before the caches are cleared, so no row reads values left
            // over from another test.
            ShowDataTAC.SetDataTAC(m_dataTAC);
            ShowDataTAC.ClearInternalValues();
            MenuSettings.Clear();
            MenuInfo.Clear();
        }

        public void Dispose() { m_folder.Dispose(); }

        static ShowDataTAC Row(ushort nRegister, string sName, ShowDataTAC.PARAMETER_TYPE type, DataTAC.VALUE_TYPE valueType = DataTAC.VALUE_TYPE.NONE, string sCondition = "")
        {
            var row = new ShowDataTAC { REGISTER = nRegister, NAME_TEXT = sName, ValueType = valueType, CONDITION_TO_SHOW = sCondition };
            row.TYPE = type;
            return row;
        }

        [Fact]
        public void TheShippedSimulationPassesTheStartUpCheckAfterCommissioning()
        {
            // This relies on par.bin, the 26006 folder and Config.xml being deployed next to the
            // UI assembly.
            string sDir = Path.GetDirectoryName(typeof(ShowDataTAC).Assembly.Location);
            using (var folder = new TestFolder())
            {
                File.Copy(Path.Combine(sDir, "par.bin"), folder.File("par.bin"));
                Directory.CreateDirectory(folder.File("26006"));
                foreach (string sFile in Directory.GetFiles(Path.Combine(sDir, "26006")))
                    File.Copy(sFile, Path.Combine(folder.File("26006"), Path.GetFileName(sFile)));
                var dataTAC = new FolderDataTAC(folder.Path);
                Assert.True(dataTAC.LoadDoc(Path.Combine(sDir, "Config.xml")));
                Assert.True(dataTAC.HasValidGeneralDataFromBoardAsynchronous());
                dataTAC.FactoryResetDone = DataTAC.FACTORY_RESET.DONE;

                // Commissioning (MainWindow.5): the unit's type, then no kit CA; then a tick.
                dataTAC.SetRecTypeCB(dataTAC.FindRecTypeFromSimPar("PX", "GLOBAL", "05", "ALU"));
                dataTAC.SetKitCA(false);
                dataTAC.ReadRegistersAsynchronous();
                // Only after a read tick are the feedback and both fan setpoints expected to be
                // valid.
                Assert.True(dataTAC.GetInfoFeedback());
                Assert.True(dataTAC.GetSetpointFan(DataTAC.AIR_HANDLING_UNIT.SUPPLY) >= 0);
                Assert.True(dataTAC.GetSetpointFan(DataTAC.AIR_HANDLING_UNIT.EXHAUST) >= 0);
            }
        }

        [Fact]
        public void ARowIsShownWhenItsConditionHolds()
        {
            Assert.True(Row(40010, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE).IsParameterVisible());
            // Here "*" joins terms as AND: 4>3 and 250=250 gives true. The next line's 250!=250 is
            // false, so that row is hidden.
            Assert.True(Row(40010, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "#40010>3 * #40011=250").IsParameterVisible());
            Assert.False(Row(40010, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "#40010>3 * #40011!=250").IsParameterVisible());
            // Here "+" acts as OR: 4=1 is false, but the group (4>2 AND 6=6) is true, so the row
            // is visible.
            Assert.True(Row(40010, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "#40010=1 + (#40010>2 * #40300=6)").IsParameterVisible());
            Assert.False(Row(40010, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "(#40010=1").IsParameterVisible()); // an error hides it
            Assert.True(Row(40010, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "(#40010>2 * #40300=6) + #40010=1").IsParameterVisible()); // a group left of the operator
            m_dataTAC.SetSimValue(40550, 3, false);
            // 40550=3 already satisfies the second term, so the row is visible whatever the group
            // involving the unset 40003 yields.
            Assert.True(Row(40010, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "#40550=1 + #40550=3 + #40550=8 + ((#40550=4 + #40550=9)*#40003!=26006)").IsParameterVisible()); // the shipped condition: terms before a group stay
            // The expected value goes through the same double-to-int cast as the code, so the
            // comparison holds whatever that cast produces.
            double dError = UInt32.MaxValue; // the error code, converted as the code converts it
            Assert.Equal((int)dError, ShowDataTAC.ComputeExpression("1+(1/0)")); // a failing group fails the whole
        }

        [Fact]
        public void ValuesArePrintedInTheirUnitAndEditedValuesAreClampedAndWrittenBack()
        {
            var temperature = Row(40155, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE, DataTAC.VALUE_TYPE.TEMPERATURE);
            // The stored 215 is in tenths. Passing true appends the unit, and passing false gives
            // the bare number.
            Assert.Equal("21.5 °C", temperature.GetPrintedValue(true));
            Assert.Equal("21.5", temperature.GetPrintedValue(false));
            // PrintValue formats the given value instead of reading the register.
            Assert.Equal("37 %", Row(40010, "X", ShowDataTAC.PARAMETER_TYPE.VALUE, DataTAC.VALUE_TYPE.PERCENT).PrintValue(true, 37));
            Assert.Equal("4 Day", Row(40010, "X", ShowDataTAC.PARAMETER_TYPE.VALUE, DataTAC.VALUE_TYPE.DAY).GetPrintedValue(true));
            var discrete = Row(40010, "X", ShowDataTAC.PARAMETER_TYPE.DISCRETE);
            // "broken" has no '=' and is dropped, leaving 2 entries. Register 40010 holds 4, which
            // maps to ID_ON and prints "On".
            discrete.DISCRETE_VALUES = "ID_OFF=0;ID_ON=4;broken";
            Assert.Equal("On", discrete.GetPrintedValue(true));
            Assert.Equal(2, discrete.GetDiscreteValues().Count);

            Assert.Equal("1500", Row(40010, "X", ShowDataTAC.PARAMETER_TYPE.VALUE, DataTAC.VALUE_TYPE.AIRFLOW).CorrectEditingValue("1500")); // m³/h
            // The typed "2500" is corrected to "250" for this pressure type, while the airflow
            // text above is kept as typed.
            Assert.Equal("250", Row(40010, "X", ShowDataTAC.PARAMETER_TYPE.VALUE, DataTAC.VALUE_TYPE.PRESSURE_CP).CorrectEditingValue("2500"));

            temperature.MIN_VALUE = "15";
            // The minimum is given in displayed units and the maximum names register 40011, but
            // both come back in raw tenths: 15 becomes 150, and #40011 becomes 250.
            temperature.MAX_VALUE = "#40011";
            int nLimit = 0;
            Assert.True(temperature.GetLimitValue(ref nLimit, false));
            Assert.Equal(150, nLimit);
            Assert.True(temperature.GetLimitValue(ref nLimit, true));
            Assert.Equal(250, nLimit);
            // "30.5" becomes 305, which is clamped to 250. "12" becomes 120, which is raised to
            // 150. "21." is accepted and becomes 210.
            temperature.UpdateEditedValue("30.5");
            Assert.Equal(250, temperature.EDITING_VALUE);
            temperature.UpdateEditedValue("12");
            Assert.Equal(150, temperature.EDITING_VALUE);
            temperature.UpdateEditedValue("21.");
            Assert.Equal(210, temperature.EDITING_VALUE);
            // This writes the edited 210 to register 40155 on the simulated board. The row then
            // prints it with one decimal as "21.0 °C".
            temperature.UpdateValueFromEditing();
            Assert.Equal("21.0 °C", temperature.GetPrintedValue(true));
            Assert.Equal(210, m_dataTAC.GetSimValue(40155, false));

            var ip = Row(40700, "X", ShowDataTAC.PARAMETER_TYPE.IP);
            // The value 70000 exceeds 65535, so the whole address is rejected and register 40700
            // stays 0.
            ip.UpdateEditedValue("192.168.1.70000"); // a part past a ushort: nothing is written
            ip.UpdateValueFromEditing();
            Assert.Equal(0, m_dataTAC.GetSimValue(40700, false));
        }

        [Fact]
        public void RowsWithoutARegisterAreInternalValues()
        {
            var language = Row(0, "ID_LAST_LANGUAGE", ShowDataTAC.PARAMETER_TYPE.VALUE);
            var host = Row(0, "APP_S_COM_HOST_ADDRESS", ShowDataTAC.PARAMETER_TYPE.TEXT);
            var maintenance = Row(0, "ID_MAINTENANCE_3", ShowDataTAC.PARAMETER_TYPE.VALUE);
            var moved = Row(0, "ID_MOVED", ShowDataTAC.PARAMETER_TYPE.VALUE);
            // Because this row now has a register, UpdateInternalValues skips "ID_MOVED", just as
            // it ignores the unknown "ID_UNKNOWN". Only three keys are stored.
            moved.REGISTER = 40010; // a row given a register is no longer internal
            ShowDataTAC.UpdateInternalValues(new Dictionary<string, string> {
                { "ID_LAST_LANGUAGE", "1" }, { "APP_S_COM_HOST_ADDRESS", "127.0.0.1" }, { "ID_MAINTENANCE_3", "COMPUTE" }, { "ID_MOVED", "9" }, { "ID_UNKNOWN", "5" } });

            Assert.Equal(new[] { "APP_S_COM_HOST_ADDRESS", "ID_LAST_LANGUAGE", "ID_MAINTENANCE_3" }, new SortedSet<string>(ShowDataTAC.GetInternalValues().Keys));
            Assert.Equal("1", language.GetPrintedValue(false));
            Assert.Equal("127.0.0.1", host.GetPrintedValue(true));
            // This prints register 40010's value 4, not the internal "9".
            Assert.Equal("4", moved.GetPrintedValue(false));
            // The period is 2160 hours with none run yet, so 2160 / 24 gives the 90 days remaining
            // expected below.
            m_dataTAC.SetSimValue(40457, 2160, false); // 3-month period set: 2160 hours, none run yet
            int nValue = 0;
            Assert.True(maintenance.GetValue(ref nValue)); // COMPUTE: the remaining days
            Assert.Equal(90, nValue);

            language.EDITING_VALUE = 3;
            language.UpdateValueFromEditing();
            Assert.Equal("3", ShowDataTAC.GetInternalValue("ID_LAST_LANGUAGE"));
            // An internal row's edit changes only the internal table and writes nothing to the
            // board.
            Assert.Equal(0, m_dataTAC.GetSimValue(0, false)); // nothing written to the board
            // A "+" inside a text ID joins the translated parts with a space.
            Assert.Equal("Control On", ShowDataTAC.GetTextTranslated("TIT_S_CONTROL + ID_ON"));
            // An unknown ID is returned unchanged.
            Assert.Equal("NO_SUCH_TEXT", ShowDataTAC.GetTextTranslated("NO_SUCH_TEXT"));
        }

        [Fact]
        public void ASettingsPageShowsItsVisibleRowsOnlyWhileItsConditionHolds()
        {
            // The page's condition "#40010=4" holds, because register 40010 holds 4.
            var page = MenuSettings.CreateSetting("ST_S_SETTINGS_BASE", "", "#40010=4", "ST_L_SETTINGS_BASE", 0);
            page.AddMenu(Row(40010, "A", ShowDataTAC.PARAMETER_TYPE.VALUE));
            page.AddMenu(Row(40011, "B", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "#40010=5"));
            page.AddMenu(Row(40155, "C", ShowDataTAC.PARAMETER_TYPE.VALUE));
            var hidden = MenuSettings.CreateSetting("ST_S_SETTINGS_APP", "", "#40010=5", "", 0);

            Assert.Same(page, MenuSettings.GetSetting("ST_S_SETTINGS_BASE", ""));
            // Pages are looked up by name and sub-name together, so a different sub-name finds
            // nothing.
            Assert.Null(MenuSettings.GetSetting("ST_S_SETTINGS_BASE", "SUB"));
            Assert.True(page.IsSettingVisible());
            Assert.False(hidden.IsSettingVisible());
            // Row B is left out because its condition needs 40010 to be 5. Rows A and C keep their
            // order.
            Assert.Equal(new[] { "A", "C" }, page.GetParameterToShow().ConvertAll(r => r.GetNameTextID()));
            Assert.Equal("Basic setup", page.NAME_TEXT);
            // Creating a second page with the same name and sub-name throws.
            Assert.Throws<ArgumentException>(() => MenuSettings.CreateSetting("ST_S_SETTINGS_BASE", "", "", "", 0));
        }

        [Fact]
        public void TheInfoMenuListsPagesWithAVisibleRow()
        {
            MenuInfo.CreateInfo("IN_S_TEMPERATURES", "").AddMenu(Row(40155, "IN_S_T1", ShowDataTAC.PARAMETER_TYPE.VALUE));
            // The unit page's condition fails, the communication page has only a hidden row, and
            // the empty page has no rows. That leaves one visible page.
            MenuInfo.CreateInfo("IN_S_UNIT", "#40010=9").AddMenu(Row(40010, "IN_S_VERSION", ShowDataTAC.PARAMETER_TYPE.VALUE));
            MenuInfo.CreateInfo("IN_S_COMMUNICATION", "").AddMenu(Row(40010, "X", ShowDataTAC.PARAMETER_TYPE.VALUE, sCondition: "#40010=9"));
            MenuInfo.CreateInfo("IN_S_EMPTY", "");

            MenuInfo.UpdateMenuVisible();
            Assert.Equal(1, MenuInfo.GetQInfoVisible());
            Assert.Equal("Temperatures", MenuInfo.GetInfoTitle(0));
            Assert.Equal("IN_S_T1", MenuInfo.GetInfo(0).GetParameterToShow()[0].GetNameTextID());
            // An index past the visible count gives null and an empty title.
            Assert.Null(MenuInfo.GetInfo(1));
            Assert.Equal("", MenuInfo.GetInfoTitle(1));
        }
    }
}
