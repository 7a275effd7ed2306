/*
 * Writes one scale's latest value with a timestamp into its own line of a shared text file,
 * leaving the other lines as they were, and reports failure as false instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;

namespace NetWiCoLib
{
    /// <summary>Datový soubor s poslední hodnotou každé váhy, jeden řádek na váhu.</summary>
    public class FileOutput(int valuesInFileCount, int valuesInFileIndex)
    {
        public Boolean FileSend { get; set; }
        public String FileName { get; set; }
        public DateTimeFormatInfo dateFormatInfo;

        public Boolean SetLastValue(int value)
        {
            if (!FileSend)
                return true;
            try
            {
                String[] lines = File.Exists(FileName) ? File.ReadAllLines(FileName) : new String[0];
                // Missing lines are padded with nulls, which are written as empty lines, and lines
                // beyond the count are dropped; an index outside the count throws, so the method
                // returns false.
                Array.Resize(ref lines, valuesInFileCount);
                lines[valuesInFileIndex] = DateTime.Now.ToString("F", dateFormatInfo) + ";" + value;
                File.WriteAllLines(FileName, lines);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
