namespace HistoricalDataFile
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// File manager for Calibration Table file
    /// File stores time and calibration data that was sent to the M9826A SU
    /// </summary>
    class CalibrationTableFileManager : HDFileManager
    {
        protected override string FileName { get { return "CalibrationDataTable.his"; } }
        protected override string Signature { get { return "HPHDCALI"; } }
        /// <summary>
        /// Each record is two doubles plus a file-time long, so 8 + 8 + 8 = 24 bytes; readers and
        /// the append writer must keep this order.
        /// </summary>
        protected override ulong RecordSize { get { return sizeof(double) + sizeof(double) + sizeof(long); } }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CalibrationTableFileManager()
        {
        }

        /// <summary>
        /// Path Constructor
        /// </summary>
        /// <param name="path">Path where system files are stored</param>
        public CalibrationTableFileManager(string path)
        {
            folder = path;
        }

        /// <summary>
        /// Returns a CalibrationDataTable as the data from the File.
        /// </summary> 
        /// <returns>CalibrationDataTable value from File</returns>
        public CalibrationDataTable GetCalibrationTableFromFile()
        {
            CalibrationDataTable calTable = new CalibrationDataTable();

            // open another stream so that data can be appended while calTable is in use
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // Integer division drops a trailing partial record, e.g. 100 bytes after the
                    // header gives 4 records and ignores the last 4 bytes.
                    ulong recordCount = (ulong)(fs.Length - HeaderSize) / RecordSize;
                    // Records start right after the header, so the read position must skip it
                    // before the first ReadDouble.
                    fs.Seek(HeaderSize, SeekOrigin.Begin);

                    for (ulong i = 0; i < recordCount; i++)
                    {
                        double gain = br.ReadDouble();
                        double offset = br.ReadDouble();
                        // Timestamps are stored as Windows file times and converted back to local
                        // time here.
                        DateTime timeStamp = DateTime.FromFileTime(br.ReadInt64());

                        calTable.Entries.Add(new CalibrationDataTable.Entry(gain, offset, timeStamp));
                    }
                }
            }

            return calTable;
        }

        /// <summary>
        /// Append a new Gain and Offset to the end of the Calibration Table if not already present
        /// </summary>
        /// <param name="gain">New gain value.</param>
        /// <param name="offset">new offset value.</param>
        public void UpdateCalibrationTable(double gain, double offset)
        {
            CalibrationDataTable currentTable = GetCalibrationTableFromFile();

            // Only the newest entry is compared, so a pair that appeared earlier but differs from
            // the last one is appended again.
            CalibrationDataTable.Entry lastEntry = currentTable.Entries.LastOrDefault();

            // Gain and Offset are already stored in the Cal Table, exit function
            if (lastEntry != null && lastEntry.Gain == gain && lastEntry.Offset == offset) return;

            AppendBW.Write(gain);
            AppendBW.Write(offset);
            // Written last to match the read order of gain, offset, timestamp.
            AppendBW.Write(DateTime.Now.ToFileTime());
            // Flushing makes the record visible to readers opening the file with shared access.
            AppendBW.Flush();
        }
    }
}
