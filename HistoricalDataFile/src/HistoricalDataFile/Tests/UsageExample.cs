/*
 * Appends sample measurements to the historical data and recreates the files when a header error
 * occurs. Run opens for append with the supported devices, adds one unmonitored measurement and
 * ten monitored ones, and then closes. After a header exception it closes, recreates the files and
 * retries from the start. The loop ends only after a pass with no exception.
 */
using System.Collections.Generic;
using HistoricalDataFile;
using System;

namespace HistoricalDataFile.Tests {
    class UsageExample {

        /// <summary>
        /// Builds a new instance on each get: one raw sample and a null device table.
        /// </summary>
        private static StateChange SampleStateChange1 {
            get {
                List<RawData> rawDataTable1 = new List<RawData>();
                rawDataTable1.Add(new RawData(10, 0, new DateTime(2008, 1, 1)));
                StateChange stateChange1 = new StateChange(new DateTime(2008, 1, 1), rawDataTable1, SystemState.S5, MonitoringState.Unmonitored, DataSource.PMC, PowerSource.Unknown,
                    BatteryState.Unknown, PowerPlan.Unknown, Aero.Unknown, 0, false, null);
                return stateChange1;
            }
        }

        /// <summary>
        /// Built fresh on each get, with no raw samples and two device states.
        /// </summary>
        private static StateChange SampleStateChange2 {
            get {
                List<DeviceState> deviceTable2 = new List<DeviceState>();
                deviceTable2.Add(new DeviceState(1, false));
                deviceTable2.Add(new DeviceState(3, true));
                StateChange stateChange2 = new StateChange(new DateTime(2008, 1, 1), null, SystemState.S0, MonitoringState.Monitored, DataSource.PMC, PowerSource.DC,
                    BatteryState.Discharging, PowerPlan.HPOptimized, Aero.Enabled, 0, false, deviceTable2);
                return stateChange2;
            }
        }

        public static void Run() {
            HistoricalDataAccess hda = HistoricalDataAccess.Instance;
            // Keeps retrying until a pass with no exception reaches the break.
            while (true) {
                try {
                    hda.OpenForAppend(FakeApi.GetSupportedDevices());
                    hda.AddUnmonitoredOrErrorMeasurement(SampleStateChange1);
                    for (int i = 0; i < 10; i++)
                        hda.AddMeasurement(SampleStateChange2);
                    hda.CloseForAppend();
                    break;
                } catch (HDFileHeaderException) {
                    // The append is closed before the files are recreated, and then the loop
                    // retries the whole sequence.
                    hda.CloseForAppend();
                    hda.RecreateFiles();
                }
            }
        }
    }
}
