/*
 * Handles remote requests from client programs. Each setter changes the CurrentConfiguration,
 * records the change through HistoricalDataWriter and queues an update for every registered
 * client. A timer repeats the meter and battery reading every SampleRate milliseconds and handles
 * it the same way. Every client update goes through Broadcast, which chains calls onto one Task so
 * they run in the order queued. The _clients list is guarded by locking the list itself. Register
 * waits for a new client to accept calls and then sends it the full state. Stop halts sampling,
 * queues the stopping notice and waits for the chain to empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyreZa;
using GalviTix;
using GalviTix.Power;
using GalviTix.Stubs;
using HistoricalDataFile;
using PAProgramAccess;

namespace PAServiceAccess
{
    /// <summary>
    /// The service object at ipc://GalviTix/PAServiceAccess: keeps the registered clients, pushes
    /// the machine's state to them and records each change through the HistoricalDataWriter.
    /// </summary>
    public class Impl : MarshalByRefObject, Interface
    {
        private readonly CurrentConfiguration _config;
        private readonly HistoricalDataWriter _writer;
        private readonly List<PAProgramAccess.Interface> _clients = new List<PAProgramAccess.Interface>();
        private readonly System.Timers.Timer _sampleTimer;
        // Client calls run here one after another, after the request that caused them has returned.
        private Task _callbacks = Task.FromResult(0);

        public Impl(CurrentConfiguration config, string historicalDataFolder)
        {
            _config = config;
            try
            {
                // If the header check throws, the files are recreated and construction is tried
                // once more. A second failure is not caught and escapes the constructor.
                _writer = new HistoricalDataWriter(historicalDataFolder, config, null, 0, null, 0, config.PowerMeter.SampleRate);
            }
            catch (HDFileHeaderException e)
            {
                Logger.WriteWarning("Historical data files recreated: " + e.Message);
                HistoricalDataAccess.Instance.CloseForAppend();
                HistoricalDataAccess.Instance.RecreateFiles();
                _writer = new HistoricalDataWriter(historicalDataFolder, config, null, 0, null, 0, config.PowerMeter.SampleRate);
            }
            PMCCalibrationData calibration = config.PowerMeter.Calibration;
            if (calibration.IsCalibrated)
                _writer.WriteCalibrationData(calibration.Gain, calibration.Offset);
            else
                _writer.ClearCalibrationData();
            PowerSchemeManager.Instance().PowerSchemeChanged += OnPowerSchemeChanged;
            // System.Timers.Timer raises Elapsed on thread-pool threads. Because of that, Sample
            // can run at the same time as request methods.
            _sampleTimer = new System.Timers.Timer(config.PowerMeter.SampleRate);
            _sampleTimer.Elapsed += (s, e) => Sample();
            _sampleTimer.Start();
        }

        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting lease never expires, so the published object stays
            // reachable for the life of the process.
            return null;
        }

        public void Register(string clientUrl)
        {
            // The proxy is added before the client has answered anything. A client that never
            // answers stays in _clients until a broadcast call to it throws.
            PAProgramAccess.Interface client = (PAProgramAccess.Interface)Activator.GetObject(typeof(PAProgramAccess.Interface), clientUrl);
            lock (_clients)
            {
                _clients.Add(client);
            }
            Logger.WriteInfo("Client registered: " + clientUrl);
            // The client takes calls only once Register has returned to it, so the state is sent
            // from another thread as soon as the client accepts it.
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Polls up to 100 times, 100 ms apart, so the client has about 10 seconds to start
                // returning true. After that the full state is never pushed to it.
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        if (client.UpdateSystemId(_config.SystemId))
                        {
                            // Runs here on the pool thread rather than through the _callbacks
                            // chain, so these calls can interleave with broadcasts to the same
                            // client.
                            PushState(client);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException(e);
                        return;
                    }
                    Thread.Sleep(100);
                }
            });
        }

        public void RequestDataUpdate()
        {
            Broadcast(PushState);
        }

        public void ApplicationIsVisible()
        {
            Broadcast(PushState);
        }

        public void SetAeroEnabled(bool enabled)
        {
            AeroStatus aero = _config.Display.Aero = enabled ? AeroStatus.Enabled : AeroStatus.Disabled;
            _writer.WriteAeroChange(aero);
            Broadcast(c => c.UpdateAeroStatus(aero));
        }

        public void SetPowerSource(SimulatedPowerSource value)
        {
            _config.Battery.Simulated = value;
            // Read once, so the recorded battery state and the list sent to clients come from the
            // same reading.
            List<BatteryPowerInformation> batteries = _config.getBatteryInfoWMI();
            RecordBatteries(batteries);
            Broadcast(c =>
            {
                c.UpdateSimulatedPowerSource(value);
                c.UpdateBatteryPowerInformation(batteries);
            });
        }

        public void EnableRadioDevice(string deviceId, bool enable)
        {
            // When no radio matches deviceId, nothing is recorded and no client is told.
            if (!_config.Radios.Switch(deviceId, enable))
            {
                Logger.WriteWarning("EnableRadioDevice: no radio " + deviceId);
                return;
            }
            _writer.WriteDeviceStateChange(deviceId, enable);
            List<RadioHardware> radios = _config.RadioList;
            Broadcast(c => c.UpdateAllRadioDevices(radios));
        }

        public void SetALSState(bool enable)
        {
            _config.Display.ALS = enable;
            _writer.WriteALSChange(enable);
            Broadcast(c => c.UpdateALSState(enable));
        }

        public void SetActivePowerPersonality(PowerScheme newScheme)
        {
            PowerSchemeManager.Instance().SetActivePersonality(newScheme);
        }

        public void SuspendSystem(bool hibernate)
        {
            SystemPower.Suspend(hibernate);
        }

        public void ReloadSchedule()
        {
            Broadcast(c => c.OnScheduleEvent(ScheduleEvent.UPDATE, null));
        }

        /// <summary>Tells every client that the service ends and stops sampling.</summary>
        public void Stop()
        {
            // Stopped before the final broadcast so that sampling does not keep queuing new client
            // updates. The Wait then blocks until OnServiceStopping and every earlier queued call
            // have run.
            _sampleTimer.Stop();
            Broadcast(c => c.OnServiceStopping());
            _callbacks.Wait();
        }

        private void OnPowerSchemeChanged(PowerScheme newScheme)
        {
            _writer.WritePowerSchemeChange(newScheme);
            Broadcast(c => c.UpdatePowerSchemeInformation(newScheme));
        }

        private void Sample()
        {
            PMCData pmc = _config.PowerMeter.Read();
            // A negative reading is clamped to 0 before the uint cast, because a negative value
            // would otherwise wrap to a huge number; for example, -5 is stored as 0.
            _writer.WritePowerSample((uint)Math.Max(0, pmc.GetMilliWatts(_config.PowerMeter.Calibration)));
            List<BatteryPowerInformation> batteries = _config.getBatteryInfoWMI();
            RecordBatteries(batteries);
            Broadcast(c =>
            {
                c.UpdatePMCData(pmc);
                c.UpdateBatteryPowerInformation(batteries);
            });
        }

        private void RecordBatteries(List<BatteryPowerInformation> batteries)
        {
            if (batteries == null)
                return;
            // One battery on line is enough to record AC as both the data and the power source. An
            // empty list records Battery, and its rate sum of 0 records Static.
            bool online = batteries.Any(b => b.Online);
            _writer.WriteDataPowerSourceChange(online ? DataSource.Ac : DataSource.Battery, online ? PowerSource.Ac : PowerSource.Battery);
            // Rates are summed over all batteries. For example, -1200 and +300 sum to -900, which
            // records Discharging and writes no charging sample.
            int rate = batteries.Sum(b => b.ConsumptionRate);
            _writer.WriteBatteryStateChange(rate < 0 ? BatteryState.Discharging : rate > 0 ? BatteryState.Charging : BatteryState.Static);
            if (rate > 0)
                _writer.WriteChargingSample((uint)rate);
        }

        private void PushState(PAProgramAccess.Interface client)
        {
            client.UpdateSystemId(_config.SystemId);
            client.UpdateAllRadioDevices(_config.RadioList);
            client.UpdateBatteryPowerInformation(_config.getBatteryInfoWMI());
            client.UpdateSimulatedPowerSource(_config.Battery.Simulated);
            client.UpdatePowerSchemeInformation(PowerSchemeManager.Instance().GetActivePersonality());
            client.UpdateAeroStatus(_config.GetAeroStatus());
            client.UpdatePMCCapabilities(_config.PowerMeter.Capabilities);
            client.UpdatePMCCalibrationData(_config.PowerMeter.Calibration);
            client.UpdatePMCData(_config.PowerMeter.Read());
            client.UpdateCaslStatus(_config.CaslEnabled);
            client.UpdatePanelBrightness(_config.GetPanelBrightnessPercentage());
            client.UpdateALSState(_config.GetALSState());
        }

        /// <summary>Queues a call of every client; one that cannot be reached any more is dropped.</summary>
        private void Broadcast(Action<PAProgramAccess.Interface> call)
        {
            lock (_clients)
            {
                // The continuation is appended under the lock, so calls queue in the order
                // Broadcast was entered. ContinueWith runs it even if the previous task faulted.
                _callbacks = _callbacks.ContinueWith(t => Call(call));
            }
        }

        private void Call(Action<PAProgramAccess.Interface> call)
        {
            List<PAProgramAccess.Interface> clients;
            lock (_clients)
            {
                // Takes a copy under the lock so the remote calls run without holding it, and so
                // removals during the loop do not disturb the enumeration.
                clients = new List<PAProgramAccess.Interface>(_clients);
            }
            foreach (PAProgramAccess.Interface client in clients)
            {
                try
                {
                    call(client);
                }
                catch (Exception e)
                {
                    Logger.WriteException(e);
                    lock (_clients)
                    {
                        // Removes by reference, dropping every entry that is this same proxy. A
                        // failing client's later queued calls then skip it.
                        _clients.RemoveAll(c => ReferenceEquals(c, client));
                    }
                }
            }
        }
    }
}
