/*
 * Stores device states as fixed 9-byte records in DeviceStateTable.his, with file access handled
 * by HDFileManager. WriteToFile appends records and flushes them. ReadFromFile gives each
 * StateChange the run of records that starts at its _deviceStateRowId and is _deviceStateCount
 * long.
 */
using System.Collections.Generic;
using System.IO;

namespace HistoricalDataFile {
    internal class DeviceStateTableFileManager : HDFileManager {
        #region Constructors
        public DeviceStateTableFileManager(string path) {
            folder = path;
        }
        public DeviceStateTableFileManager() {
        }
        #endregion

        #region Abstract members implementation
        protected override string FileName { get { return "DeviceStateTable.his"; } }
        protected override string Signature { get { return "HPHDDSTA"; } }
        /// <summary>
        /// The device's row in the device table (8) and its state (1).
        /// </summary>
        protected override ulong RecordSize { get { return 9; } }
        #endregion

        #region Public methods
        public void WriteToFile(IEnumerable<DeviceState> deviceStates) {
            foreach (DeviceState deviceState in deviceStates) {
                // The reader expects 8 bytes of row id followed by 1 byte of state, which is the 9
                // of RecordSize.
                AppendBW.Write(deviceState.DeviceRowId);
                AppendBW.Write(deviceState.State);
            }
            AppendBW.Flush();
        }

        /// <summary>
        /// Reads the device states of each state change, from its own seek position.
        /// </summary>
        public void ReadFromFile(IEnumerable<StateChange> stateChanges) {
            // A missing file leaves every state change untouched instead of giving each one an
            // empty table.
            if (!File.Exists(FilePath))
                return;
            using (FileStream fs = OpenForRead()) {
                using (BinaryReader br = new BinaryReader(fs)) {
                    ulong recordCount = GetRecordCount(fs, HeaderSize, RecordSize);
                    foreach (StateChange stateChange in stateChanges) {
                        // Each change seeks to its own row, so stateChanges need not be in file
                        // order.
                        SeekRecord(fs, stateChange._deviceStateRowId);
                        List<DeviceState> deviceStates = new List<DeviceState>();
                        // Stops at the last record in the file, so a run that passes the end comes
                        // back short. For example, row 10 with count 5 in a 12-record file yields
                        // 2 states.
                        for (ulong i = stateChange._deviceStateRowId; i < stateChange._deviceStateRowId + stateChange._deviceStateCount && i < recordCount; i++)
                            deviceStates.Add(new DeviceState(br.ReadUInt64(), br.ReadBoolean()));
                        stateChange.SetDeviceStatesTable(deviceStates);
                    }
                }
            }
        }
        #endregion
    }
}
