using System;
using System.Collections.Generic;
using System.IO;

namespace VersionTAC
{
    /// <summary>
    /// Identity of a control board: firmware and boot versions, the serial number held in
    /// registers 49154 to 49157, the hardware version and the firmware files to load.
    /// </summary>
    public class VersionTAC
    {
        public short VER_MAJ = -1;
        public short VER_MIN = -1;
        public short VER_REV = -1;
        public short VER_BUILD = -1;
        public short BOOT_MAJ = -1;
        public short BOOT_MIN = -1;
        public short BOOT_REV = -1;
        public short SN1 = -1;
        public short SN2 = -1;
        public short SN3 = -1;
        public short SN4 = -1;

        public string VH = "";
        public string VH_MIN = "";
        public string LAST_VERSION = "";
        public string FILE_APP = "";
        public string FILE_EEPROM = "";
        public string FILE_APP_NAME = "";
        public string FILE_EEPROM_NAME = "";

        /// <summary>
        /// Finds the row of the board serial number in the shipped-serial-numbers CSV (';' or ','
        /// separated, serial number in the first column) and returns its column nColumn, the
        /// hardware version. Returns "" when the file, the row or the column is missing.
        /// </summary>
        public string LookForVH(string sCsvFile, string sBoardSN, int nColumn)
        {
            if (!File.Exists(sCsvFile))
                return "";

            foreach (string sLine in File.ReadAllLines(sCsvFile))
            {
                string[] arFields = sLine.Split(';', ',');
                if (arFields.Length > nColumn && arFields[0].Trim() == sBoardSN.Trim())
                    return arFields[nColumn].Trim();
            }

            return "";
        }

        /// <summary>
        /// The serial number as the board stores it: the four registers SN1 to SN4 as four hex
        /// words. Example: 0x0012, 0x3456, 0x789A, 0x0001 give "00123456789A0001".
        /// </summary>
        public string GetSerialNumberFromRegisters()
        {
            return String.Format("{0:X4}{1:X4}{2:X4}{3:X4}", (ushort)SN1, (ushort)SN2, (ushort)SN3, (ushort)SN4);
        }

        /// <summary>
        /// Firmware version without its build number, as one number: 2.10.3 gives 21003.
        /// </summary>
        public int GetCurrentNumVSNoBuild()
        {
            return VER_MAJ * 10000 + VER_MIN * 100 + VER_REV;
        }

        /// <summary>
        /// Boot version as one number: 1.2.5 gives 10205.
        /// </summary>
        public int GetNumVerBoot()
        {
            return BOOT_MAJ * 10000 + BOOT_MIN * 100 + BOOT_REV;
        }

        /// <summary>
        /// Turns "a.b.c.d.e" into a number that orders versions; each weight is the range of its
        /// field, so "2.10.0.1.8" with weights 1000, 100, 100, 100, 100 gives
        /// (((2 * 100 + 10) * 100 + 0) * 100 + 1) * 100 + 8. A missing or non-numeric field
        /// counts as 0.
        /// </summary>
        public static int GetNumVS(string sVersion, List<short> arWeights)
        {
            string[] arFields = sVersion.Split('.');
            int nNum = 0;
            for (int i = 0; i < arWeights.Count; i++)
            {
                int nField = 0;
                if (i < arFields.Length)
                    Int32.TryParse(arFields[i].Trim(), out nField);
                nNum = nNum * arWeights[i] + nField;
            }

            return nNum;
        }
    }
}
