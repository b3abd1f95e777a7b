using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace HistoricalDataFile {
    /// <summary>
    /// Writes the state changes of the system to the historical data files and reads them back.
    /// The state change table holds one record per state; its raw data samples, its device states
    /// and the device names are kept in their own tables and found by row.
    /// </summary>
    public class HistoricalDataAccess {
        public static readonly string DefaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HPPA", "Historical Data") + Path.DirectorySeparatorChar;
        private static readonly HistoricalDataAccess instance = new HistoricalDataAccess();

        private DeviceTableFileManager deviceTableFile = new DeviceTableFileManager();
        private StateChangeTableFileManager stateChangeTableFile = new StateChangeTableFileManager();
        private RawDataTableFileManager rawDataTableFile = new RawDataTableFileManager();
        private DeviceStateTableFileManager deviceStateTableFile = new DeviceStateTableFileManager();
        private CalibrationTableFileManager calibrationTableFile = new CalibrationTableFileManager();

        private DeviceTable deviceTable = new DeviceTable(new List<string>());
        // Last state change in the files opened for append, without its raw data, and the time it ends
        private StateChange lastStateChange;
        private DateTime lastEndDate;

        private HistoricalDataAccess() {
        }

        #region Properties
        public static HistoricalDataAccess Instance { get { return instance; } }
        public DeviceTable DeviceTable { get { return deviceTable; } }
        private IEnumerable<HDFileManager> Files {
            get { return new HDFileManager[] { deviceTableFile, stateChangeTableFile, rawDataTableFile, deviceStateTableFile, calibrationTableFile }; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Moves the historical data files to another folder. Call it while the files are closed.
        /// </summary>
        public void ResetPath(string path) {
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith(@"\"))
                path += Path.DirectorySeparatorChar;
            deviceTableFile = new DeviceTableFileManager(path);
            stateChangeTableFile = new StateChangeTableFileManager(path);
            rawDataTableFile = new RawDataTableFileManager(path);
            deviceStateTableFile = new DeviceStateTableFileManager(path);
            calibrationTableFile = new CalibrationTableFileManager(path);
        }

        /// <summary>
        /// Opens all the files for append and adds the devices that the device table lacks.
        /// Records torn by an interrupted write are dropped.
        /// </summary>
        /// <exception cref="HDFileHeaderException">A file is not a historical data file; call RecreateFiles.</exception>
        public void OpenForAppend(List<string> devices) {
            foreach (HDFileManager file in Files)
                file.OpenForAppend();
            deviceTable = new DeviceTable(deviceTableFile.ReadFromFile());
            foreach (string device in devices) {
                if (!deviceTable.Contains(device))
                    AddMissingDevice(device);
            }
            RepairLastStateChange();
        }

        public void CloseForAppend() {
            foreach (HDFileManager file in Files)
                file.CloseForAppend();
            lastStateChange = null;
        }

        /// <summary>
        /// Deletes all the files, so that the next OpenForAppend starts them empty.
        /// </summary>
        public void RecreateFiles() {
            foreach (HDFileManager file in Files)
                file.DeleteFile();
            lastStateChange = null;
        }

        public void AddMissingDevice(string device) {
            deviceTableFile.WriteToFile(device);
            deviceTable.Add(device);
        }

        /// <summary>
        /// Adds a measured state. When it is the same state as the last one, its samples are added
        /// to the last one. Otherwise the samples taken up to its start date still belong to the
        /// last state, and a new state change holds the rest.
        /// </summary>
        public void AddMeasurement(StateChange stateChange) {
            List<RawData> rawData = stateChange.RawDataTable.ToList();
            bool lastIsExtendable = lastStateChange != null && lastStateChange._rawRowId + lastStateChange._rawRowCount == rawDataTableFile.NewIndex;
            if (lastStateChange != null && lastStateChange.SameState(stateChange) && (lastIsExtendable || rawData.Count == 0)) {
                AddToLastStateChange(rawData);
                return;
            }
            int before = 0;
            if (lastIsExtendable) {
                while (before < rawData.Count && rawData[before].SampleTime <= stateChange.StartDate)
                    before++;
            }
            AddToLastStateChange(rawData.GetRange(0, before));
            AddStateChange(stateChange, rawData.GetRange(before, rawData.Count - before));
        }

        /// <summary>
        /// Adds a state that was not measured, or could not be. It is never joined to the last state;
        /// when it starts after the last state ended, the gap is added first as a missing state.
        /// </summary>
        public void AddUnmonitoredOrErrorMeasurement(StateChange stateChange) {
            if (lastStateChange != null && lastEndDate < stateChange.StartDate) {
                AddStateChange(new StateChange(lastEndDate, null, SystemState.Unknown, MonitoringState.Missing, DataSource.Unknown, PowerSource.Unknown,
                    BatteryState.Unknown, PowerPlan.Unknown, Aero.Unknown, 0, false, null), new List<RawData>());
            }
            AddStateChange(stateChange, stateChange.RawDataTable.ToList());
        }

        /// <summary>
        /// Reads the state changes that overlap the range; a null bound does not limit it. A state
        /// change lasts from its start date to its last sample, or is a moment when it has none.
        /// </summary>
        public HistoricalData GetHistoricalData(DateTime? start, DateTime? end) {
            List<StateChange> stateChanges = stateChangeTableFile.ReadAllFromFile();
            if (end != null)
                stateChanges = stateChanges.Where(sc => sc.StartDate <= end).ToList();
            HistoricalData historicalData = new HistoricalData(stateChanges, new DeviceTable(deviceTableFile.ReadFromFile()));
            rawDataTableFile.ReadFromFile(historicalData);
            if (start != null)
                historicalData.StateChangeTable.RemoveAll(sc => GetEndDate(sc) < start);
            deviceStateTableFile.ReadFromFile(historicalData.StateChangeTable);
            return historicalData;
        }

        public DateTime? GetHistoricalDataStartDate() {
            List<StateChange> stateChanges = stateChangeTableFile.ReadAllFromFile();
            return stateChanges.Count == 0 ? (DateTime?)null : stateChanges[0].StartDate;
        }

        public DateTime? GetHistoricalDataEndDate() {
            List<StateChange> stateChanges = stateChangeTableFile.ReadAllFromFile();
            if (stateChanges.Count == 0)
                return null;
            StateChange last = stateChanges[stateChanges.Count - 1];
            rawDataTableFile.ReadFromFile(last);
            return GetEndDate(last);
        }

        /// <summary>
        /// Records the calibration sent to the power meter, unless it is the one recorded last.
        /// </summary>
        public void SetCalibrationData(double gain, double offset) {
            calibrationTableFile.UpdateCalibrationTable(gain, offset);
        }

        /// <summary>
        /// Records that the power meter is no longer calibrated: a gain of 1 and no offset.
        /// </summary>
        public void ClearCalibrationData() {
            calibrationTableFile.UpdateCalibrationTable(1, 0);
        }
        #endregion

        #region Private methods
        private static DateTime GetEndDate(StateChange stateChange) {
            return stateChange.RawDataTable.Count == 0 ? stateChange.StartDate : stateChange.RawDataTable[stateChange.RawDataTable.Count - 1].SampleTime;
        }

        private void AddStateChange(StateChange stateChange, List<RawData> rawData) {
            StateChange stored = stateChange.CopyState(stateChange.StartDate);
            stored._rawRowId = rawDataTableFile.NewIndex;
            stored._rawRowCount = (ulong)rawData.Count;
            rawDataTableFile.WriteToFile(rawData.AsReadOnly());
            stored._deviceStateRowId = deviceStateTableFile.RecordCount;
            stored._deviceStateCount = (ulong)stored.DeviceStatesTable.Count;
            deviceStateTableFile.WriteToFile(stored.DeviceStatesTable);
            stateChangeTableFile.Append(stored);
            lastStateChange = stored;
            lastEndDate = rawData.Count == 0 ? stored.StartDate : rawData[rawData.Count - 1].SampleTime;
        }

        private void AddToLastStateChange(List<RawData> rawData) {
            if (rawData.Count == 0)
                return;
            rawDataTableFile.WriteToFile(rawData.AsReadOnly());
            lastStateChange._rawRowCount += (ulong)rawData.Count;
            stateChangeTableFile.Update(stateChangeTableFile.RecordCount - 1, lastStateChange);
            lastEndDate = rawData[rawData.Count - 1].SampleTime;
        }

        /// <summary>
        /// A write cut short leaves the last state change without all of its rows. Without all of
        /// its device states it is dropped; without all of its samples it keeps those that are
        /// there. Device states that no state change refers to are cut.
        /// </summary>
        private void RepairLastStateChange() {
            lastStateChange = null;
            while (stateChangeTableFile.RecordCount > 0 && lastStateChange == null) {
                ulong index = stateChangeTableFile.RecordCount - 1;
                StateChange last = stateChangeTableFile.Read(index);
                if (last._deviceStateRowId + last._deviceStateCount > deviceStateTableFile.RecordCount) {
                    stateChangeTableFile.Truncate(index);
                    continue;
                }
                if (last._rawRowId + last._rawRowCount > rawDataTableFile.NewIndex) {
                    last._rawRowCount = rawDataTableFile.NewIndex > last._rawRowId ? rawDataTableFile.NewIndex - last._rawRowId : 0;
                    stateChangeTableFile.Update(index, last);
                }
                deviceStateTableFile.ReadFromFile(new[] { last });
                rawDataTableFile.ReadFromFile(last);
                lastEndDate = GetEndDate(last);
                last.SetRawDataTable(new List<RawData>());
                lastStateChange = last;
            }
            deviceStateTableFile.Truncate(lastStateChange == null ? 0 : lastStateChange._deviceStateRowId + lastStateChange._deviceStateCount);
        }
        #endregion
    }

    /// <summary>
    /// The historical data as the application's charts read it.
    /// </summary>
    public static class CachedHistoricalDataAccess {
        public static HistoricalData GetHistoricalData(DateTime? start, DateTime? end) {
            return HistoricalDataAccess.Instance.GetHistoricalData(start, end);
        }
    }
}
