/*
 * Test scaffolding that isolates each test on disk. TestFolder makes a uniquely named temporary
 * directory when it is constructed, writes text or par.bin-style binary files into it, and deletes
 * it recursively on Dispose. FolderDataTAC and FolderDataQC subclass the library classes and point
 * their application folder at such a directory. They also expose protected state, so tests can
 * inspect it, shift its timestamps or swap its alarm sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataQCLib;
using DataTACLib;

namespace DataTACLib.Tests
{
    /// <summary>A folder of its own for each test, removed afterwards.</summary>
    public sealed class TestFolder : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so tests that run at the same time
        /// get distinct folders.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tac-" + Guid.NewGuid().ToString("N"));

        public TestFolder() { Directory.CreateDirectory(Path); }

        /// <summary>
        /// This only builds the path. It neither creates nor checks the file.
        /// </summary>
        public string File(string sName) { return System.IO.Path.Combine(Path, sName); }

        public string Write(string sName, string sText)
        {
            System.IO.File.WriteAllText(File(sName), sText);
            return File(sName);
        }

        /// <summary>par.bin's format: 4-byte big-endian (register, value) records.</summary>
        public string WritePar(string sName, IDictionary<ushort, ushort> mapValues)
        {
            var data = new List<byte>();
            foreach (var kv in mapValues)
                data.AddRange(new[] { (byte)(kv.Key >> 8), (byte)kv.Key, (byte)(kv.Value >> 8), (byte)kv.Value });
            System.IO.File.WriteAllBytes(File(sName), data.ToArray());
            return File(sName);
        }

        public void Dispose()
        {
            // An IOException, such as a file still held open, is swallowed so cleanup cannot fail
            // a test; any other exception still propagates.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    /// <summary>DataTAC with its application folder set to a test's folder.</summary>
    public class FolderDataTAC : DataTAC
    {
        public FolderDataTAC(string sDir) { m_sDirApp = sDir; }
        public string DirApp { get { return m_sDirApp; } }
        public List<ushort> RegistersToSave { get { return m_arRegToSave; } }

        /// <summary>Moves every pending read and write this many seconds into the past.</summary>
        public void Age(int nSeconds)
        {
            // Both the read and write timestamp maps are shifted. The keys are copied to a list
            // first, so assigning through the indexer never happens inside an enumeration of the
            // same map.
            foreach (var map in new[] { m_mapRegisterToTimeRead, m_mapRegisterToTimeWrite })
                foreach (var nRegister in new List<ushort>(map.Keys))
                    map[nRegister] = map[nRegister].AddSeconds(-nSeconds);
        }

        public bool IsPending(ushort nRegister)
        {
            // A register counts as pending if it has a read time, a write time, or is still queued
            // to be written.
            return m_mapRegisterToTimeRead.ContainsKey(nRegister) || m_mapRegisterToTimeWrite.ContainsKey(nRegister) || m_arRegistersToWrite.Contains(nRegister);
        }
    }

    public class FolderDataQC : DataQC
    {
        public FolderDataQC(string sDir) { m_sDirApp = sDir; }
        public List<ushort> RegistersToSave { get { return m_arRegToSave; } }
        public string ParamDir { get { return m_sFileParamDir; } }
        public string ParamName { get { return m_sFileParamName; } }
        /// <summary>
        /// This is write-only, so a test can inject its own sheet before calling LoadData.
        /// </summary>
        public System.Data.DataTable Alarms { set { m_dataAlarms = value; } } // the Alarms sheet that LoadData reads
    }
}
