using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace HistoricalDataFile {
    /// <summary>
    ///     One state of the system, from its start date to its last raw data sample
    /// </summary>
    public class StateChange {
        // Rows of this state change in the raw data table and in the device state table
        internal ulong _rawRowId;
        internal ulong _rawRowCount;
        internal ulong _deviceStateRowId;
        internal ulong _deviceStateCount;

        public StateChange(DateTime startDate, List<RawData> rawDataTable, SystemState systemState, MonitoringState monitoringState, DataSource dataSource,
            PowerSource powerSource, BatteryState batteryState, PowerPlan powerPlan, Aero aero, uint panelPower, bool als, List<DeviceState> deviceStatesTable) {
            StartDate = startDate;
            SystemState = systemState;
            MonitoringState = monitoringState;
            DataSource = dataSource;
            PowerSource = powerSource;
            BatteryState = batteryState;
            PowerPlan = powerPlan;
            Aero = aero;
            PanelPower = panelPower;
            ALS = als;
            SetRawDataTable(rawDataTable ?? new List<RawData>());
            SetDeviceStatesTable(deviceStatesTable ?? new List<DeviceState>());
        }

        #region Properties
        public DateTime StartDate { get; private set; }
        public ReadOnlyCollection<RawData> RawDataTable { get; private set; }
        public ReadOnlyCollection<DeviceState> DeviceStatesTable { get; private set; }
        public SystemState SystemState { get; private set; }
        public MonitoringState MonitoringState { get; private set; }
        public DataSource DataSource { get; private set; }
        public PowerSource PowerSource { get; private set; }
        public BatteryState BatteryState { get; private set; }
        public PowerPlan PowerPlan { get; private set; }
        public Aero Aero { get; private set; }
        /// <summary>
        ///     Panel power in milliwatts
        /// </summary>
        public uint PanelPower { get; private set; }
        /// <summary>
        ///     Whether the ambient light sensor is on
        /// </summary>
        public bool ALS { get; private set; }
        #endregion

        internal void SetRawDataTable(List<RawData> rawDataTable) {
            RawDataTable = rawDataTable.AsReadOnly();
        }

        internal void SetDeviceStatesTable(List<DeviceState> deviceStatesTable) {
            DeviceStatesTable = deviceStatesTable.AsReadOnly();
        }

        /// <summary>
        ///     Whether both describe the same state: all the states and the same device states
        /// </summary>
        internal bool SameState(StateChange other) {
            return SystemState == other.SystemState && MonitoringState == other.MonitoringState && DataSource == other.DataSource
                && PowerSource == other.PowerSource && BatteryState == other.BatteryState && PowerPlan == other.PowerPlan
                && Aero == other.Aero && PanelPower == other.PanelPower && ALS == other.ALS
                && DeviceStatesTable.SequenceEqual(other.DeviceStatesTable);
        }

        internal StateChange CopyState(DateTime startDate) {
            return new StateChange(startDate, null, SystemState, MonitoringState, DataSource, PowerSource, BatteryState, PowerPlan, Aero,
                PanelPower, ALS, new List<DeviceState>(DeviceStatesTable));
        }
    }

    /// <summary>
    ///     State of one device of the device table
    /// </summary>
    public struct DeviceState {
        public DeviceState(ulong deviceRowId, bool state) : this() {
            DeviceRowId = deviceRowId;
            State = state;
        }

        /// <summary>
        ///     Row of the device in the device table
        /// </summary>
        public ulong DeviceRowId { get; private set; }

        /// <summary>
        ///     True when the device is on
        /// </summary>
        public bool State { get; private set; }
    }
}
