using System;
using System.Collections.Generic;
using System.IO;

namespace HistoricalDataFile {
    internal class StateChangeTableFileManager : HDFileManager {
        #region Constructors
        public StateChangeTableFileManager(string path) {
            folder = path;
        }
        public StateChangeTableFileManager() {
        }
        #endregion

        #region Abstract members implementation
        protected override string FileName { get { return "StateChangeTable.his"; } }
        protected override string Signature { get { return "HPHDSTCH"; } }
        /// <summary>
        /// Start file time (8), the seven states one byte each, panel power (4), ALS (1), then the
        /// first row and row count in the raw data table and in the device state table (8 each).
        /// </summary>
        protected override ulong RecordSize { get { return 8 + 7 + 4 + 1 + 4 * 8; } }
        #endregion

        #region Public methods
        public void Append(StateChange stateChange) {
            AppendFS.Seek(0, SeekOrigin.End);
            WriteToFile(stateChange);
        }

        /// <summary>
        /// Writes a state change over the record at the given index.
        /// </summary>
        public void Update(ulong index, StateChange stateChange) {
            AppendBW.Flush();
            SeekRecord(AppendFS, index);
            WriteToFile(stateChange);
            AppendFS.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Reads one record of the file opened for append, without its raw data and device states.
        /// </summary>
        public StateChange Read(ulong index) {
            AppendBW.Flush();
            SeekRecord(AppendFS, index);
            BinaryReader br = new BinaryReader(AppendFS);
            StateChange stateChange = ReadFromFile(br);
            AppendFS.Seek(0, SeekOrigin.End);
            return stateChange;
        }

        /// <summary>
        /// Reads every record, without raw data and device states; empty when there is no file.
        /// </summary>
        public List<StateChange> ReadAllFromFile() {
            List<StateChange> stateChanges = new List<StateChange>();
            if (!File.Exists(FilePath))
                return stateChanges;
            using (FileStream fs = OpenForRead()) {
                using (BinaryReader br = new BinaryReader(fs)) {
                    ulong recordCount = GetRecordCount(fs, HeaderSize, RecordSize);
                    SeekRecord(fs, 0);
                    for (ulong i = 0; i < recordCount; i++)
                        stateChanges.Add(ReadFromFile(br));
                }
            }
            return stateChanges;
        }
        #endregion

        private void WriteToFile(StateChange stateChange) {
            AppendBW.Write(stateChange.StartDate.ToFileTime());
            AppendBW.Write((byte)stateChange.SystemState);
            AppendBW.Write((byte)stateChange.MonitoringState);
            AppendBW.Write((byte)stateChange.DataSource);
            AppendBW.Write((byte)stateChange.PowerSource);
            AppendBW.Write((byte)stateChange.BatteryState);
            AppendBW.Write((byte)stateChange.PowerPlan);
            AppendBW.Write((byte)stateChange.Aero);
            AppendBW.Write(stateChange.PanelPower);
            AppendBW.Write(stateChange.ALS);
            AppendBW.Write(stateChange._rawRowId);
            AppendBW.Write(stateChange._rawRowCount);
            AppendBW.Write(stateChange._deviceStateRowId);
            AppendBW.Write(stateChange._deviceStateCount);
            AppendBW.Flush();
        }

        private StateChange ReadFromFile(BinaryReader br) {
            StateChange stateChange = new StateChange(
                DateTime.FromFileTime(br.ReadInt64()),
                null,
                (SystemState)br.ReadByte(),
                (MonitoringState)br.ReadByte(),
                (DataSource)br.ReadByte(),
                (PowerSource)br.ReadByte(),
                (BatteryState)br.ReadByte(),
                (PowerPlan)br.ReadByte(),
                (Aero)br.ReadByte(),
                br.ReadUInt32(),
                br.ReadBoolean(),
                null);
            stateChange._rawRowId = br.ReadUInt64();
            stateChange._rawRowCount = br.ReadUInt64();
            stateChange._deviceStateRowId = br.ReadUInt64();
            stateChange._deviceStateCount = br.ReadUInt64();
            return stateChange;
        }
    }
}
