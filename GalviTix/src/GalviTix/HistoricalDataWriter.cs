/*
 * Records a power-monitoring history in the HistoricalDataAccess store. The constructor opens the
 * store for the configured radio devices, back-fills estimated entries for the time when nothing
 * was monitored, and then writes an initial state built from battery WMI data, panel brightness,
 * the ambient light sensor, the active power scheme and Aero. After that, raw power and charging
 * samples are buffered and written as one averaged measurement, at most about once per timer
 * period. Each change method first forces out any pending samples, then appends a new StateChange
 * that copies the current one with one field changed. All writes share a single static lock, and
 * every change replaces currentState rather than editing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyreZa;
using HistoricalDataFile;
using PAProgramAccess;
using System.Timers;

namespace GalviTix
{
    /// <summary>
    /// Holds the latest written state, and every change is expressed as a new full StateChange
    /// appended to the store.
    /// </summary>
    class HistoricalDataWriter
    {
        /// <summary>
        /// The most recent StateChange handed to hda.AddMeasurement; each change method builds its
        /// successor from this one.
        /// </summary>
        private StateChange currentState;
        /// <summary>
        /// Shared store instance taken from HistoricalDataAccess.Instance in the constructor; every
        /// write in this class goes through it.
        /// </summary>
        private HistoricalDataAccess hda;

        /// <summary>
        /// Power readings received since the last flush; FlushBufferedSamples averages them into a
        /// single RawData and then clears the list.
        /// </summary>
        private List<uint> _bufferedRawPowerSamples = new List<uint>();
        private List<uint> _bufferedRawChargingSamples = new List<uint>();
        /// <summary>
        /// A 60 000 ms timer, created stopped, so the very first sample flushes at once. While it
        /// is enabled, non-forced flushes are skipped. No Elapsed handler is attached here: the
        /// timer only acts as a one-shot "recently flushed" flag.
        /// </summary>
        Timer _rawBufferingTimer = new Timer(1000.0 * 60);  // buffer 1 minute
        RawData _lastNormalSample = new RawData(0, 0, DateTime.Now);


        /// <summary>
        /// Order matters: the path is reset before opening, devices are registered before their
        /// DeviceTable rows are looked up, and the back-filled entries, which are dated in the
        /// past, are written before the initial "now" state.
        /// </summary>
        public HistoricalDataWriter(string hdaPath, CurrentConfiguration currentConfig, uint? oldS0Average, int s0SampleCount, uint? oldSxAverage, int sxSampleCount, long sampleRate)
        {

            // initialize historical data
            hda = HistoricalDataAccess.Instance;
            // Points the singleton at hdaPath before anything is opened or written.
            hda.ResetPath(hdaPath);
            List<DeviceState> devicesMonitored = new List<DeviceState>();

            List<RadioHardware> radios = currentConfig.RadioList;
            List<string> devices = new List<string>();
            foreach (RadioHardware radio in radios)
            {
                devices.Add(radio.DeviceId);
            }
            // Registers every radio's DeviceId so that the hda.DeviceTable lookups in the next
            // loop can resolve a row id for each one.
            hda.OpenForAppend(devices);

            // current device state
            foreach (RadioHardware radio in radios)
            {
                // Pairs each radio's row id with an on/off flag, where only DeviceStatus.DeviceOn
                // counts as on.
                devicesMonitored.Add(
                    new DeviceState(hda.DeviceTable[radio.DeviceId], (radio.RadioStatus == DeviceStatus.DeviceOn)));
            }

            // Entries for the period before this start-up must go in before the initial
            // measurement below.
            AddTheUnmonitoredConsumption(oldS0Average, s0SampleCount, oldSxAverage, sxSampleCount, sampleRate);

            // add initial value
            DataSource dataSource;
            PowerSource powerSource;
            BatteryState batteryState;

            // When we turn off a laptop without an ac adapter(the laptop most likely remembers that is unplugged)
            //   and it is actually plugged in, GetPowerInfo says that the system is unplugged. 
            //   However, WMI knows that the battery is online, so we use that to get the correct data source
            List<BatteryPowerInformation> batInfo = currentConfig.getBatteryInfoWMI();
            if (batInfo != null)
            {
                // The machine counts as on AC if any one battery reports Online, even if the
                // others do not.
                dataSource = batInfo.Any(b => b.Online) ? DataSource.Ac : DataSource.Battery;
                powerSource = batInfo.Any(b => b.Online) ? PowerSource.Ac : PowerSource.Battery;

                // The state follows the sign of the summed ConsumptionRate. For example, rates of
                // -5000 and 0 sum to -5000, giving Discharging. Rates of 3000 and -1000 sum to
                // 2000, giving Charging. A sum of exactly 0 gives Static.
                if (batInfo.Sum(b => b.ConsumptionRate) < 0)
                {
                    batteryState = BatteryState.Discharging;
                }
                else if (batInfo.Sum(b => b.ConsumptionRate) > 0)        
                {
                    batteryState = BatteryState.Charging;
                }
                else
                {
                    batteryState = BatteryState.Static;                    
                }
            }
            else
            {
                // With no WMI battery list the battery state is Unknown and the source is assumed
                // to be AC.
                batteryState = BatteryState.Unknown;
                powerSource = PowerSource.Ac;
                dataSource = DataSource.Ac;
            }

            int? panelBrightnessPercentage = currentConfig.GetPanelBrightnessPercentage();
            // A missing brightness percentage, or a conversion that returns null, both give 0 mW.
            int panelPowerMw = panelBrightnessPercentage.HasValue ? (PanelBrightnessHelper.ConvertPercentToMW(panelBrightnessPercentage.Value, (int)ServiceConfig.Instance.PanelEfficiencyFactor) ?? 0) : 0;
            bool? ALSState = currentConfig.GetALSState();

            // The initial state carries no raw measurements (null list); samples attach to later
            // states through FlushBufferedSamples.
            currentState = new StateChange(
                DateTime.Now,
                null,
                SystemState.Running,
                MonitoringState.On,
                dataSource,
                powerSource,
                batteryState,
                ToPowerPlan(GalviTix.Power.PowerSchemeManager.Instance().GetActivePersonality()),
                ToAero(currentConfig.GetAeroStatus()),
                (uint)panelPowerMw,
                ALSState ?? false,
                devicesMonitored);
            hda.AddMeasurement(currentState);
        }

        /// <summary>
        /// Rebuilds three back-to-back periods that end at now: a sleep period of length sx, then
        /// an unmonitored running gap, then the last running period of length s0. Each length is
        /// sample count × sampleRate ms. Example: sampleRate 1000, s0SampleCount 600 and
        /// sxSampleCount 1800 give s0 = 10 min and sx = 30 min. If history ended 60 min ago, sleep
        /// runs from -60 to -30, the gap from -30 to -10 and estimated running from -10 to now.
        /// With no history end date the start is now-40, so the gap is zero and is skipped.
        /// </summary>
        private void AddTheUnmonitoredConsumption(uint? oldS0Average, int s0SampleCount, uint? oldSxAverage, int sxSampleCount, long sampleRate)
        {
            // determine if there is any unmonitored time between the last historic data saved and now.
            //      the goal of this function is to determine the time & miliwatts during that unmonitored time
            //      since we can't determine the historical data for the unmonitored time, we assume the last known miliwatts
            //      and we will mark it as unmonitored.

            DateTime? lastValidDateTime = hda.GetHistoricalDataEndDate();

            // If either old average is missing, no estimate is possible. A single error entry is
            // written at the end of history (or now) and nothing else.
            if (oldS0Average == null || oldSxAverage == null)
            {
                StateChange missingInfo = new StateChange(
                    lastValidDateTime ?? DateTime.Now,
                    null,
                    SystemState.Unknown,
                    MonitoringState.Error,
                    DataSource.Unknown,
                    PowerSource.Unknown,
                    BatteryState.NotApplicable,
                    PowerPlan.Unknown,
                    Aero.NotApplicable,
                    0,
                    false,
                    null);

                hda.AddUnmonitoredOrErrorMeasurement(missingInfo);

                return;
            }

            // Captured once so that all three periods are measured from the same instant.
            DateTime now = DateTime.Now;

            // duration of the last known running period
            TimeSpan s0Time = new TimeSpan(s0SampleCount * sampleRate * TimeSpan.TicksPerMillisecond);

            // start of the last known running period
            DateTime s0LoggedTime = now - s0Time;

            // duration of the last known sleeping period
            TimeSpan sxTime = new TimeSpan(sxSampleCount * sampleRate * TimeSpan.TicksPerMillisecond);

            // With no stored end date, the start is placed so that sleep and running fill exactly
            // s0 + sx before now.
            DateTime unmonitoredStartTime = lastValidDateTime ?? (now - s0Time - sxTime);

            // end of the sleeping period
            DateTime s0AfterLoggedTime = unmonitoredStartTime + sxTime;

            // gap between the end of the sleeping period and the last known running period
            TimeSpan s0AfterTime = s0LoggedTime - s0AfterLoggedTime;

            // mark the unmonitored sleeping state
            if (sxTime > TimeSpan.Zero)
            {
                List<RawData> measurements = new List<RawData>();
                // Each RawData is stamped with its period's end time. It uses the old sleep
                // average as power and 0 for charging.
                measurements.Add(new RawData((uint)oldSxAverage, 0, (unmonitoredStartTime + sxTime)));
                StateChange missingInfo = new StateChange(
                    unmonitoredStartTime,
                    measurements,
                    SystemState.Sleep,
                    MonitoringState.Off,
                    DataSource.Ac,
                    PowerSource.Ac,
                    BatteryState.NotApplicable,
                    PowerPlan.Unknown,
                    Aero.NotApplicable,
                    0,
                    false,
                    null);
                hda.AddUnmonitoredOrErrorMeasurement(missingInfo);
            }
            // mark unmonitored running state
            if (s0AfterTime > TimeSpan.Zero)
            {
                List<RawData> measurements = new List<RawData>();
                // Power during the gap is unknown, so it is recorded as 0 mW.
                measurements.Add(new RawData(0, 0, (s0AfterLoggedTime + s0AfterTime)));
                StateChange missingInfo = new StateChange(
                    s0AfterLoggedTime,
                    measurements,
                    SystemState.Running,
                    MonitoringState.Off,
                    DataSource.Unknown,
                    PowerSource.Battery,
                    BatteryState.NotApplicable,
                    PowerPlan.Unknown,
                    Aero.NotApplicable,
                    0,
                    false,
                    null);
                hda.AddUnmonitoredOrErrorMeasurement(missingInfo);
            }

            // mark the last known running state
            if (s0Time > TimeSpan.Zero)
            {
                List<RawData> measurements = new List<RawData>();
                // The last running period uses the old running average and is marked
                // InEstimatedMinutes rather than Off.
                measurements.Add(new RawData((uint)oldS0Average, 0, (s0LoggedTime + s0Time)));
                StateChange missingInfo = new StateChange(
                    s0LoggedTime,
                    measurements,
                    SystemState.Running,
                    MonitoringState.InEstimatedMinutes,
                    DataSource.Ac,
                    PowerSource.Ac,
                    BatteryState.NotApplicable,
                    PowerPlan.Unknown,
                    Aero.NotApplicable,
                    0,
                    false,
                    null);
                hda.AddUnmonitoredOrErrorMeasurement(missingInfo);
            }
        }

        /// <summary>
        /// Any scheme outside the four mapped values throws. That affects both the constructor and
        /// WritePowerSchemeChange, where the exception is raised before anything is written.
        /// </summary>
        private PowerPlan ToPowerPlan(PAProgramAccess.PowerScheme powerScheme)
        {
            switch (powerScheme)
            {
                case PowerScheme.IdealProductivity: return PowerPlan.IdealProductivity;
                case PowerScheme.BestPower: return PowerPlan.BestPower;
                case PowerScheme.BestPerformance: return PowerPlan.BestPerformance;
                case PowerScheme.Custom: return PowerPlan.Custom;
                default: throw new Exception("No PowerScheme -> PowerPlan mapping.");
            }
        }

        /// <summary>
        /// Unlike ToPowerPlan, unmapped values do not throw; they fall back to Aero.Unknown.
        /// </summary>
        private Aero ToAero(PAProgramAccess.AeroStatus aeroStatus)
        {
            switch (aeroStatus)
            {
                case AeroStatus.Enabled:
                    return Aero.On;
                case AeroStatus.Disabled:
                    return Aero.Off;
                default:
                    return Aero.Unknown;
            }
        }

        //must be called in a lock
        public StateChange GetCurrentState()
        {
            return currentState;
        }

        /// <summary>
        /// A non-forced call writes only when the timer is not running. Example: sample 1 flushes
        /// at once and starts the one-minute one-shot; samples arriving within that minute are
        /// buffered; the first sample after it lapses writes their average. Nothing is written at
        /// expiry itself, only on the next sample.
        /// </summary>
        private void FlushBufferedSamples(bool forceFlush)
        {
            if (forceFlush || !_rawBufferingTimer.Enabled)
            {
                // building and adding samples
                List<RawData> sampleList = new List<RawData>();

                // Enumerable.Average throws on an empty list, hence the 0 fallback when one kind
                // of sample never arrived. The double average is truncated by the cast: samples 3
                // and 4 average 3.5, which is stored as 3.
                sampleList.Add(new RawData(
                    (uint)(_bufferedRawPowerSamples.Count == 0 ? 0 : _bufferedRawPowerSamples.Average(i => i)),
                    (uint)(_bufferedRawChargingSamples.Count == 0 ? 0 : _bufferedRawChargingSamples.Average(i => i)),
                    DateTime.Now));
                // The new state is timestamped at the sample time and copies every field. The
                // device list is copied so that the two states do not share one list.
                currentState = new StateChange(
                    sampleList[0].SampleTime,
                    sampleList,
                    currentState.SystemState,
                    currentState.MonitoringState,
                    currentState.DataSource,
                    currentState.PowerSource,
                    currentState.BatteryState,
                    currentState.PowerPlan,
                    currentState.Aero,
                    currentState.PanelPower,
                    currentState.ALS,
                    new List<DeviceState>(currentState.DeviceStatesTable));
                hda.AddMeasurement(currentState);

                _bufferedRawPowerSamples.Clear();
                _bufferedRawChargingSamples.Clear();
                // With AutoReset false the timer runs once and then disables itself, which reopens
                // the non-forced path about a minute after this flush.
                _rawBufferingTimer.Enabled = true;
                _rawBufferingTimer.AutoReset = false;
            }
        }

        public void WritePowerSample(uint averagePower)
        {
            // writeLock is static, so this serializes against every instance, the buffer and the
            // timer checks.
            lock (writeLock)
            {
                _bufferedRawPowerSamples.Add(averagePower);
                // Non-forced: the sample may only be buffered until the timer lapses.
                FlushBufferedSamples(false);
            }
        }

        public void WriteChargingSample(uint chargeRate)
        {
            lock (writeLock)
            {
                _bufferedRawChargingSamples.Add(chargeRate);
                FlushBufferedSamples(false);
            }
        }

        public void WriteDataPowerSourceChange(DataSource newDataSource, PowerSource newPowerSource)
        {
            lock (writeLock)
            {
                // An unchanged value returns early, so no duplicate state entry and no forced
                // flush happen.
                if (currentState.DataSource == newDataSource && currentState.PowerSource == newPowerSource)
                {
                    return;
                }

                // Forced, so samples gathered under the old state are written under it before the
                // new state starts.
                FlushBufferedSamples(true);

                // The new state starts with an empty measurement list; later flushes fill in its
                // successors.
                currentState = new StateChange(
                    DateTime.Now,
                    new List<RawData>(),
                    currentState.SystemState,
                    currentState.MonitoringState,
                    newDataSource,
                    newPowerSource,
                    currentState.BatteryState,
                    currentState.PowerPlan,
                    currentState.Aero,
                    currentState.PanelPower,
                    currentState.ALS,
                    new List<DeviceState>(currentState.DeviceStatesTable));
                hda.AddMeasurement(currentState);
            }
        }

        public void WriteBatteryStateChange(BatteryState newBatteryState)
        {
            lock (writeLock)
            {
                // Same pattern as the data/power-source change: skip if unchanged, flush, then
                // append a copy with one field replaced.
                if (currentState.BatteryState == newBatteryState)
                {
                    return;
                }

                FlushBufferedSamples(true);

                currentState = new StateChange(
                    DateTime.Now,
                    new List<RawData>(),
                    currentState.SystemState,
                    currentState.MonitoringState,
                    currentState.DataSource,
                    currentState.PowerSource,
                    newBatteryState,
                    currentState.PowerPlan,
                    currentState.Aero,
                    currentState.PanelPower,
                    currentState.ALS,
                    new List<DeviceState>(currentState.DeviceStatesTable));
                hda.AddMeasurement(currentState);
            }
        }

        public void WritePowerSchemeChange(PowerScheme newPowerScheme)
        {
            lock (writeLock)
            {
                // ToPowerPlan runs before any write, so an unmapped scheme throws with the buffer
                // and history untouched.
                if (currentState.PowerPlan == ToPowerPlan(newPowerScheme))
                {
                    return;
                }

                FlushBufferedSamples(true);

                currentState = new StateChange(
                    DateTime.Now,
                    new List<RawData>(),
                    currentState.SystemState,
                    currentState.MonitoringState,
                    currentState.DataSource,
                    currentState.PowerSource,
                    currentState.BatteryState,
                    ToPowerPlan(newPowerScheme),
                    currentState.Aero,
                    currentState.PanelPower,
                    currentState.ALS,
                    new List<DeviceState>(currentState.DeviceStatesTable));
                hda.AddMeasurement(currentState);
            }
        }

        public void WriteAeroChange(AeroStatus newAeroStatus)
        {
            lock (writeLock)
            {
                // Compares after mapping, so two different unmapped statuses both become Unknown
                // and count as no change.
                if (currentState.Aero == ToAero(newAeroStatus))
                {
                    return;
                }

                FlushBufferedSamples(true);

                currentState = new StateChange(
                    DateTime.Now,
                    new List<RawData>(),
                    currentState.SystemState,
                    currentState.MonitoringState,
                    currentState.DataSource,
                    currentState.PowerSource,
                    currentState.BatteryState,
                    currentState.PowerPlan,
                    ToAero(newAeroStatus),
                    currentState.PanelPower,
                    currentState.ALS,
                    new List<DeviceState>(currentState.DeviceStatesTable));
                hda.AddMeasurement(currentState);
            }
        }

        public void WritePanelPowerChange(uint milliwatts)
        {
            lock (writeLock)
            {
                // Compared as exact milliwatts, so any difference, however small, creates a new
                // entry.
                if (currentState.PanelPower == milliwatts)
                {
                    return;
                }

                FlushBufferedSamples(true);

                currentState = new StateChange(
                    DateTime.Now,
                    new List<RawData>(),
                    currentState.SystemState,
                    currentState.MonitoringState,
                    currentState.DataSource,
                    currentState.PowerSource,
                    currentState.BatteryState,
                    currentState.PowerPlan,
                    currentState.Aero,
                    milliwatts,
                    currentState.ALS,
                    new List<DeviceState>(currentState.DeviceStatesTable));
                hda.AddMeasurement(currentState);
            }
        }

        public void WriteALSChange(bool ALS)
        {
            lock (writeLock)
            {
                if (currentState.ALS == ALS)
                {
                    return;
                }

                FlushBufferedSamples(true);

                currentState = new StateChange(
                    DateTime.Now,
                    new List<RawData>(),
                    currentState.SystemState,
                    currentState.MonitoringState,
                    currentState.DataSource,
                    currentState.PowerSource,
                    currentState.BatteryState,
                    currentState.PowerPlan,
                    currentState.Aero,
                    currentState.PanelPower,
                    ALS,
                    new List<DeviceState>(currentState.DeviceStatesTable));
                hda.AddMeasurement(currentState);
            }
        }
        
        /// <summary>
        /// Devices not yet known to the store are registered first. Any exception is logged and
        /// swallowed, leaving currentState unchanged if it occurred before the reassignment.
        /// </summary>
        public void WriteDeviceStateChange(string devicePath, bool state)
        {
            lock (writeLock)
            {
                try
                {
                    // Edits a copy, so currentState's table stays as written until the new state
                    // replaces it.
                    List<DeviceState> newDeviceStates = new List<DeviceState>(currentState.DeviceStatesTable);

                    if (!hda.DeviceTable.Contains(devicePath))
                        hda.AddMissingDevice(devicePath);

                    ulong devRowId = hda.DeviceTable[devicePath];

                    bool found = false;
                    for (int i = 0; i < newDeviceStates.Count; i++)
                    {
                        if (newDeviceStates[i].DeviceRowId == devRowId)
                        {
                            // An early return, before the flush, when the device already has this
                            // state: nothing is written.
                            if (newDeviceStates[i].State == state) return;
                            found = true;
                            // Every entry with this row id is replaced, in case the list holds
                            // more than one.
                            newDeviceStates[i] = new DeviceState(devRowId, state);
                        }
                    }

                    // A device that is known to the store but absent from the state list is
                    // appended.
                    if (!found)
                    {
                        newDeviceStates.Add(new DeviceState(devRowId, state));
                    }

                    // The flush comes after the list is built, so a lookup failure above leaves
                    // the buffered samples in place.
                    FlushBufferedSamples(true);

                    currentState = new StateChange(
                        DateTime.Now,
                        new List<RawData>(),
                        currentState.SystemState,
                        currentState.MonitoringState,
                        currentState.DataSource,
                        currentState.PowerSource,
                        currentState.BatteryState,
                        currentState.PowerPlan,
                        currentState.Aero,
                        currentState.PanelPower,
                        currentState.ALS,
                        newDeviceStates);
                    hda.AddMeasurement(currentState);
                }
                catch (Exception e)
                {
                    Logger.WriteException(e);
                }
            }
        }

        public void WriteCalibrationData(double gain, double offset)
        {
            lock (writeLock)
            {
                // Takes the shared lock only to serialize with the other writes; neither the
                // buffer nor currentState is touched.
                hda.SetCalibrationData(gain, offset);
            }
        }

        public void ClearCalibrationData()
        {
            lock (writeLock)
            {
                hda.ClearCalibrationData();
            }
        }


        /// <summary>
        /// Static, so every HistoricalDataWriter instance contends on the same lock.
        /// </summary>
        private static object writeLock = new Object();
    }
}
