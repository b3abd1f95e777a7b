/*
 * Stores power samples as fixed-size binary records after a header in a file, and reads them back
 * by row index. OpenForAppend takes the next row index from the stream length, and each record
 * written then advances it. A state change names a first row and a row count, and the read methods
 * seek to that row and fill the state change with that many samples. Readers open their own
 * stream, so they need only the file path, not the append stream.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.IO;

namespace HistoricalDataFile {
    internal class RawDataTableFileManager : HDFileManager {
        // New row index, because outside can not know about
        private ulong newIndex;

        #region Constructors
        public RawDataTableFileManager(string path) {
            folder = path;
        }
        public RawDataTableFileManager() {

        }
        #endregion

        #region Properties
        public ulong NewIndex { get { return newIndex; } }
        #endregion

        #region Abstract members implementation
        /// <summary>
        /// File name, signature and record size used by the base class members.
        /// </summary>
        protected override string FileName { get { return "RawDataTable.his"; } }
        protected override string Signature { get { return "HPHDRAWS"; } }
        /// <summary>
        /// A record is read as two 32-bit values plus a 64-bit file time, which is 4 + 4 + 8 = 16
        /// bytes.
        /// </summary>
        protected override ulong RecordSize { get { return 16; } }
        #endregion

        #region Public methods
        /// <summary>
        /// Counts the whole records already on disk without an open append stream, so it gives the
        /// same value OpenForAppend would give.
        /// </summary>
        public ulong GetNewIndex() {
            FileInfo fi = new FileInfo(FilePath);
            return ((ulong)fi.Length - HeaderSize) / RecordSize;
        }
        public override void OpenForAppend() {
            base.OpenForAppend();
            // Bytes past the header divided by 16; for example, HeaderSize + 48 bytes gives 3, so
            // the next record is row 3.
            newIndex = ((ulong)AppendFS.Length - HeaderSize) / RecordSize;
        }
        private void WriteToFile(RawData rawData) {
            AppendBW.Write(rawData.AveragePower);
            AppendBW.Write(rawData.ChargeRate);
            AppendBW.Write(rawData.SampleTime.ToFileTime());
            // Keeps NewIndex equal to the row number of the next record.
            newIndex++;
        }
        public void WriteToFile(ReadOnlyCollection<RawData> rawDataTable) {
            foreach (RawData rawData in rawDataTable) {
                WriteToFile(rawData);
            }
            // Flushes once per batch, after all of its records are written.
            AppendBW.Flush();
        }
        private RawData ReadFromFile(BinaryReader br) {
            uint averagePower = br.ReadUInt32();
            uint chargeRate = br.ReadUInt32();
            DateTime sampleTime = DateTime.FromFileTime(br.ReadInt64());
            return new RawData(averagePower, chargeRate, sampleTime);
        }
        public RawData? ReadLastFromFile() {
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                using (BinaryReader br = new BinaryReader(fs)) {
                    // With no whole records this is 0 and null is returned; otherwise the last
                    // record begins at HeaderSize + (count − 1) × 16.
                    ulong recordCount = ((ulong)fs.Length - HeaderSize) / RecordSize;
                    if (recordCount == 0)
                        return null;
                    fs.Seek((long)(HeaderSize + (recordCount - 1) * RecordSize), SeekOrigin.Begin);
                    return ReadFromFile(br);
                }
            }
        }
        /// <summary>
        /// Seeks to row _rawRowId, at HeaderSize + id × 16, so row 5 starts 80 bytes past the
        /// header, then reads _rawRowCount records in order.
        /// </summary>
        public void ReadFromFile(StateChange stateChange) {
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                using (BinaryReader br = new BinaryReader(fs)) {
                    fs.Seek((long)(HeaderSize + stateChange._rawRowId * RecordSize), SeekOrigin.Begin);
                    var rawDataTable = new List<RawData>((int)stateChange._rawRowCount);
                    for (ulong j = 0; j < stateChange._rawRowCount; j++) {
                        rawDataTable.Add(ReadFromFile(br));
                    }
                    stateChange.SetRawDataTable(rawDataTable);
                }
            }
        }
        public void ReadFromFile(HistoricalData historicalData) {
            // Returns before opening the file when there are no state changes.
            if (historicalData.StateChangeTable.Count == 0)
                return;
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                using (BinaryReader br = new BinaryReader(fs)) {
                    // One stream serves every state change, and each one seeks to its own first
                    // row.
                    foreach (StateChange stateChange in historicalData.StateChangeTable) {
                        fs.Seek((long)(HeaderSize + stateChange._rawRowId * RecordSize), SeekOrigin.Begin);
                        var rawDataTable = new List<RawData>((int)stateChange._rawRowCount);
                        for (ulong j = 0; j < stateChange._rawRowCount; j++) {
                            rawDataTable.Add(ReadFromFile(br));
                        }
                        stateChange.SetRawDataTable(rawDataTable);
                    }
                }
            }
        }
        #endregion
    }
}
