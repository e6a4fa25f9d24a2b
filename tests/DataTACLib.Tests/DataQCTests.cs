/*
 * Checks two DataQC features that need no board: LoadDoc reading the QC settings, and the alarm
 * lookup that finds a cause and a diagnostic for an alarm's text.
 */
using System.Collections.Generic;
using Xunit;

namespace DataTACLib.Tests
{
    public class DataQCTests
    {
        [Fact]
        public void LoadDocReadsQcSettingsAndWritableRegisters()
        {
            using (var folder = new TestFolder())
            {
                folder.WritePar("par.bin", new Dictionary<ushort, ushort>());
                var dataQC = new FolderDataQC(folder.Path);
                string sFile = folder.Write("Config.xml", "<Root><Config ComType=\"SIM\" DirParam=\"P\" NameParam=\"Param.xls\" FileLabelQC=\"" + folder.File("label.txt") + "\" RedoStep=\"1\" PrintLabel=\"1\"/>"
                    + "<RegistersToSave><R Num=\"40005\" Desc=\"Major\"/></RegistersToSave>"
                    + "<WritableRegistersToSaveAfterQC><R Num=\"40500\" Desc=\"Setpoint\"/><!-- 32 bits --><R Num=\"40540\" Desc=\"Hours\" Type_32=\"1\"/></WritableRegistersToSaveAfterQC></Root>");
                Assert.True(dataQC.LoadDoc(sFile));
                Assert.Equal("P", dataQC.ParamDir);
                Assert.Equal("Param.xls", dataQC.ParamName);
                Assert.Equal(folder.File("label.txt"), dataQC.GetFileLabelQC());
                // RegistersToSave is expected to hold the plain and the writable registers in file
                // order, with the XML comment skipped and the 32-bit 40540 listed once, without
                // 40541.
                Assert.Equal(new List<ushort> { 40005, 40500, 40540 }, dataQC.RegistersToSave);
            }
        }

        [Fact]
        public void AnAlarmsCauseAndDiagnosticAreFoundForItsText()
        {
            using (var folder = new TestFolder())
            {
                // The lookup is expected to match the text in the Alarms column and return the
                // Cause and Diagnostic of that same row.
                var alarms = new System.Data.DataTable("Alarms");
                alarms.Columns.Add("Alarms"); alarms.Columns.Add("Cause"); alarms.Columns.Add("Diagnostic");
                alarms.Rows.Add("Défaut d'air", "Filtre encrassé", "Changer le filtre");
                var dataQC = new FolderDataQC(folder.Path) { Alarms = alarms };
                string sCause = "", sDiagnostic = "";
                dataQC.GetCauseAndDiagnosticError("STEP_ALARMS", "Défaut d'air", ref sCause, ref sDiagnostic);
                Assert.Equal("Filtre encrassé", sCause);
                Assert.Equal("Changer le filtre", sDiagnostic);
            }
        }
    }
}
