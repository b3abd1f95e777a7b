using System.Collections.Generic;

namespace HistoricalDataFile {
    /// <summary>
    ///     State changes read from the historical data files, with the device table they refer to
    /// </summary>
    public class HistoricalData {
        internal HistoricalData(List<StateChange> stateChangeTable, DeviceTable deviceTable) {
            StateChangeTable = stateChangeTable;
            DeviceTable = deviceTable;
        }

        public List<StateChange> StateChangeTable { get; private set; }
        public DeviceTable DeviceTable { get; private set; }
    }

    /// <summary>
    ///     The device names; a device's row id is its index
    /// </summary>
    public class DeviceTable {
        private readonly List<string> devices;

        internal DeviceTable(List<string> devices) {
            this.devices = devices;
        }

        public int Count { get { return devices.Count; } }

        public string this[ulong deviceRowId] { get { return devices[(int)deviceRowId]; } }

        public ulong this[string device] {
            get {
                int index = devices.IndexOf(device);
                if (index < 0)
                    throw new KeyNotFoundException(device);
                return (ulong)index;
            }
        }

        public bool Contains(string device) {
            return devices.Contains(device);
        }

        internal void Add(string device) {
            devices.Add(device);
        }
    }
}
