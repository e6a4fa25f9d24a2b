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
                    + "<WritableRegistersToSaveAfterQC><R Num=\"40500\" Desc=\"Setpoint\"/><R Num=\"40540\" Desc=\"Hours\" Type_32=\"1\"/></WritableRegistersToSaveAfterQC></Root>");
                Assert.True(dataQC.LoadDoc(sFile));
                Assert.Equal("P", dataQC.ParamDir);
                Assert.Equal("Param.xls", dataQC.ParamName);
                Assert.Equal(folder.File("label.txt"), dataQC.GetFileLabelQC());
                Assert.Equal(new List<ushort> { 40005, 40500, 40540 }, dataQC.RegistersToSave);
            }
        }
    }
}
