/*
 * Connects a desktop application to a background service over .NET Remoting IPC in both
 * directions, and keeps a copy of the service's hardware state for a WPF Dispatcher UI. Create
 * builds the single Hardware instance: it gets a proxy to the service, opens its own IPC server
 * channel exposing PAProgramAccess.Impl, and registers that channel's URL with the service,
 * retrying once a second. The service then pushes values through Impl into the ServiceProperty
 * fields, whose handlers raise events on the dispatcher thread and set or clear error flags.
 * Outgoing commands go through the proxy; a RemotingException ends the process, and other
 * exceptions are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Pipes;
using System.Windows.Threading;
using System.Security.Principal;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using SyreZa;
using PAProgramAccess;

namespace HardwareAccess
{
    /// <summary>
    /// Thrown by EnableRadioDevice when the id matches no entry in the current radio list.
    /// </summary>
    public class DeviceNotFoundException : ApplicationException
    {
        public DeviceNotFoundException() { }

        public DeviceNotFoundException(string message)
            : base(message)
        {
        }

    }
    /// <summary>
    /// Thrown by setRadioPowerOn when the cached status is already ON; no service call is made.
    /// </summary>
    public class DeviceAlreadyOnException : ApplicationException
    {
        public DeviceAlreadyOnException() { }

        public DeviceAlreadyOnException(string message)
            : base(message)
        {
        }

    }
    /// <summary>
    /// Thrown by setRadioPowerOff when the cached status is already OFF; no service call is made.
    /// </summary>
    public class DeviceAlreadyOffException : ApplicationException
    {
        public DeviceAlreadyOffException() { }

        public DeviceAlreadyOffException(string message)
            : base(message)
        {
        }

    }
    /// <summary>
    /// Thrown when setRadioDeviceStatus reports false for an ON request, which in practice means
    /// the service call failed with a non-remoting exception that was logged.
    /// </summary>
    public class UnableToActivateException : ApplicationException
    {
        public UnableToActivateException() { }

        public UnableToActivateException(string message)
            : base(message)
        {
        }

    }
    /// <summary>
    /// Thrown when setRadioDeviceStatus reports false for an OFF request, after a non-remoting
    /// exception was logged.
    /// </summary>
    public class UnableToDeactivateException : ApplicationException
    {
        public UnableToDeactivateException() { }

        public UnableToDeactivateException(string message)
            : base(message)
        {
        }

    }
    /// <summary>
    /// Thrown by the Hardware constructor when every registration attempt failed with a
    /// RemotingException, or when timeout is zero or less so that no attempt ran.
    /// </summary>
    public class UnableToConnectException : ApplicationException
    {
        public UnableToConnectException() { }

        public UnableToConnectException(string message)
            : base(message)
        {
        }

    }

    /// <summary>
    /// Process-wide singleton reached through Create and Instance; Impl callbacks from the service
    /// write into its ServiceProperty fields, and UI code reads them and subscribes to their
    /// events.
    /// </summary>
    public class Hardware
    {
        /// <summary>
        /// Selects the service name the constructor connects to; PowerAssistantPort and
        /// MeasurementToolPort reach the same service and differ only in the callback port name.
        /// </summary>
        public enum ServicePort { WirelessAssistantPort, PowerAssistantPort, MeasurementToolPort };
        /// <summary>
        /// Holds one value pushed by the service and notifies subscribers on the dispatcher thread;
        /// there is no equality check, so every UpdateValue raises the event even when the value is
        /// unchanged.
        /// </summary>
        public class ServiceProperty<Type>
        {
            private Type _value;
            private Dispatcher _dispatcher;

            public event Action<Type> OnValueUpdated;

            /// <summary>
            /// Starts at default(Type), which is null for the nullable and reference types used in
            /// Hardware.
            /// </summary>
            public ServiceProperty(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
                _value = default(Type);
            }

            public ServiceProperty(Dispatcher dispatcher, Type value)
            {
                _dispatcher = dispatcher;
                _value = value;
            }

            public Type Get()
            {
                return _value;
            }

            /// <summary>
            /// Stores first, then runs handlers synchronously through Dispatcher.Invoke, so
            /// handlers that call Get see the new value and the calling thread waits until all of
            /// them finish. Without a dispatcher the value is stored with no notification.
            /// </summary>
            public void UpdateValue(Type value)
            {
                _value = value;
                if (_dispatcher != null && OnValueUpdated != null)
                {
                    _dispatcher.Invoke(OnValueUpdated, _value);
                }
            }
        }


        /// <summary>
        /// Read by the constructor and by OnPmcData; it must be true before Create for the battery
        /// logging handler to be attached.
        /// </summary>
        public static bool _debug = false;

        /// <summary>
        /// Remoting proxy to the service; every outgoing command goes through it.
        /// </summary>
        private PAServiceAccess.Interface _serviceAccess;
        private Dispatcher _dispatcher = null;
        /// <summary>
        /// Set only by Create; Instance throws while it is still null.
        /// </summary>
        private static Hardware instance_ = null;

        /// <summary>
        /// Replaced as a whole by UpdateAllRadioDevices; findRadio and RadioList always see the
        /// most recently pushed list.
        /// </summary>
        private List<RadioHardware> _radioList = new List<RadioHardware>();

        /// <summary>
        /// Written through Impl callbacks; public so UI code can call Get and subscribe to
        /// OnValueUpdated.
        /// </summary>
        public readonly ServiceProperty<int?> _screenBrightness;
        public readonly ServiceProperty<bool> _caslEnabled;
        public readonly ServiceProperty<bool?> _alsStatus;
        public readonly ServiceProperty<string> _systemID;
        public readonly ServiceProperty<PMCData> _pmcData;
        public readonly ServiceProperty<AeroStatus> _aeroStatus;
        public readonly ServiceProperty<PowerScheme> _powerScheme;
        public readonly ServiceProperty<PMCCapabilities> _pmcCapabilities;
        public readonly ServiceProperty<PMCCalibrationData> _pmcCalibration;
        public readonly ServiceProperty<SimulatedPowerSource> _simulatedPowerSource;
        public readonly ServiceProperty<List<BatteryPowerInformation>> _batteries;

        /// <summary>
        /// Active flags, kept sorted in descending enum order by SetErrorFlag so that the first
        /// matching entry is the highest-valued flag.
        /// </summary>
        private List<ErrorFlag> _errorFlags = new List<ErrorFlag>();

        public event UpdateAllRadioDevicesEvent onAllRadioDevicesUpdated;
        public event UpdateErrorFlagEvent OnErrorFlagUpdated;
        public event Action<ScheduleEvent, Object> OnScheduleEvent;

        private Hardware(Dispatcher dispatcher, ServicePort port, int timeout)
        {
            _dispatcher = dispatcher;

            // Both power-related ports map to the same service name; an unknown enum value throws
            // before anything is registered.
            string suffix;
            switch (port)
            {
                case ServicePort.PowerAssistantPort:
                case ServicePort.MeasurementToolPort: suffix = "GalviTix"; break;
                case ServicePort.WirelessAssistantPort: suffix = "HPWA_Service"; break;
                default: throw new Exception("Unknown service port: " + port);
            }

            // Activator.GetObject only builds a proxy and does not connect, so connection failures
            // first surface in the Register loop below.
            _serviceAccess = (PAServiceAccess.Interface)Activator.GetObject(typeof(PAServiceAccess.Interface), "ipc://" + suffix + "/PAServiceAccess");

            // A new GUID in "N" format (32 hex digits, no hyphens) gives each Hardware instance
            // its own callback port name.
            Guid g = Guid.NewGuid();
            string portSuffix = g.ToString("N");
            // The measurement tool's callback port name gets an extra suffix after the GUID.
            if (port == ServicePort.MeasurementToolPort)
            {
                portSuffix += "XXX";
            }

            IDictionary secSettings = new Hashtable();
            secSettings["name"] = "ipc";
            secSettings["portName"] = portSuffix;
            // The authorized group is the local account name of the well-known World SID,
            // translated at run time so it matches localized Windows; it grants every account
            // access to this channel.
            string AuthorizedGroup = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).ToString();
            secSettings["authorizedGroup"] = AuthorizedGroup;
            secSettings["exclusiveAddressUse"] = false;

            // The channel and the Impl service type are registered before Register is called, so
            // the URL handed to the service already answers when it is used.
            IpcServerChannel ch = new IpcServerChannel(secSettings, null);
            ChannelServices.RegisterChannel(ch, false);

            // Impl is published as a singleton at this object URI; its methods forward incoming
            // service calls to Hardware.Instance().
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(PAProgramAccess.Impl),
                "PAProgramAccess", WellKnownObjectMode.Singleton);

            // timeout counts attempts, and each failed one is followed by a one-second sleep; for
            // example, timeout 5 makes at most 5 Register calls over about 5 seconds. Only
            // RemotingException is retried; other exceptions leave the constructor.
            bool success = false;
            for (int i = 0; i < timeout; ++i)
            {
                try
                {
                    _serviceAccess.Register("ipc://" + portSuffix + "/PAProgramAccess");
                    success = true;
                    break;
                }
                catch (RemotingException)
                {
                    Thread.Sleep(1000);
                }
            }
            // A timeout of zero or less skips the loop and always ends here.
            if (!success)
            {
                throw new UnableToConnectException();
            }

            // Until the constructor returns and Create stores the instance, Instance() throws, so
            // Impl callbacks arriving in this window are logged by Impl rather than applied.
            _alsStatus = new ServiceProperty<bool?>(_dispatcher);
            _pmcData = new ServiceProperty<PMCData>(_dispatcher);
            _systemID = new ServiceProperty<string>(_dispatcher);
            _batteries = new ServiceProperty<List<BatteryPowerInformation>>(_dispatcher);
            // Aero starts as UNKNOWN, so AeroAvailable stays false until the service reports a
            // status; the simulated source starts at None.
            _aeroStatus = new ServiceProperty<AeroStatus>(_dispatcher, AeroStatus.UNKNOWN);
            _caslEnabled = new ServiceProperty<bool>(_dispatcher, false);
            _powerScheme = new ServiceProperty<PowerScheme>(_dispatcher);
            _pmcCalibration = new ServiceProperty<PMCCalibrationData>(_dispatcher);
            _pmcCapabilities = new ServiceProperty<PMCCapabilities>(_dispatcher);
            _screenBrightness = new ServiceProperty<int?>(_dispatcher);
            _simulatedPowerSource = new ServiceProperty<SimulatedPowerSource>(_dispatcher, SimulatedPowerSource.None);

            // Attached only if _debug is already true at construction; changing it later neither
            // adds nor removes this handler.
            if (_debug)
                _batteries.OnValueUpdated += (bpi) =>
                {
                    Logger.WriteInfo("UpdateBatteryPowerInfo " + ToString(bpi));
                };

            // These handlers turn pushed values into error flags and run on the dispatcher thread
            // through ServiceProperty.UpdateValue.
            _pmcData.OnValueUpdated += new Action<PMCData>(OnPmcData);
            _alsStatus.OnValueUpdated += new Action<bool?>(OnAlsChange);
            _powerScheme.OnValueUpdated += new Action<PowerScheme>(OnPowerSchemeInfoUpdated);
        }

        /// <summary>
        /// Works only after a Create call has succeeded; otherwise it throws.
        /// </summary>
        public static Hardware Instance()
        {
            if (instance_ == null)
            {
                throw new Exception("HardwareAccess hasn't been instantiated properly.");
            }
            return (instance_);
        }
        /// <summary>
        /// Each call opens a new connection and replaces the stored instance; if the constructor
        /// throws, instance_ keeps its previous value.
        /// </summary>
        public static Hardware Create(Dispatcher dispatcher, ServicePort port, int timeout)
        {
            instance_ = new Hardware(dispatcher, port, timeout);
            return (instance_);
        }


        /// <summary>
        /// Called from every RemotingException handler; it exits the whole process with code -1, so
        /// no caller ever receives the failure as a return value.
        /// </summary>
        private void OnServiceConnectionLost()
        {
            Logger.WriteError("Lost connection to the service.  Terminating!");
            System.Environment.Exit(-1);
        }

        /// <summary>
        /// Returns no data itself; true only when the request call completed without exception, and
        /// false after any non-remoting exception has been logged.
        /// </summary>
        public bool UpdateData()
        {
            bool ret = false;
            try
            {
                _serviceAccess.RequestDataUpdate();
                ret = true;
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }

            return ret;
        }

        /// <summary>
        /// Follows the pattern used by all the commands below: a remoting failure exits the
        /// process, and any other exception is logged and swallowed.
        /// </summary>
        public void EnableAero(bool enabled)
        {
            try
            {
                _serviceAccess.SetAeroEnabled(enabled);
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }


        /// <summary>
        /// False only while the last reported status is UNKNOWN, which is also the initial value.
        /// </summary>
        public bool AeroAvailable
        {
            get
            {
                return (_aeroStatus.Get() != AeroStatus.UNKNOWN);
            }
        }
        public bool AeroIsOn
        {
            get
            {
                return (_aeroStatus.Get() == AeroStatus.ON);
            }
        }

        /// <summary>
        /// This method does not touch _simulatedPowerSource; that field changes only through
        /// Impl.UpdateSimulatedPowerSource.
        /// </summary>
        public void SetSimulatedPowerSource(SimulatedPowerSource value)
        {
            try
            {
                _serviceAccess.SetPowerSource(value);
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        public List<RadioHardware> RadioList
        {
            get { return (_radioList); }
        }

        /// <summary>
        /// Returns true or throws. Not-found, already-on, already-off and failed service calls each
        /// raise their own exception, and a remoting failure exits the process, so false is never
        /// returned.
        /// </summary>
        public bool EnableRadioDevice(string id, bool enable)
        {
            bool ret = false;
            RadioHardware radio = findRadio(id);
            if (radio == null)
            {
                throw new DeviceNotFoundException("Device " + id + " not found.");
            }

            if (enable)
            {
                ret = setRadioPowerOn(radio);
            }
            else
            {
                ret = setRadioPowerOff(radio);
            }
            return (ret);
        }
        private bool setRadioPowerOn(RadioHardware radio)
        {
            bool ret = false;
            // Checks the status cached in the last pushed radio list; the service is not asked.
            if (radio.RadioStatus == DeviceStatus.ON)
            {
                throw new DeviceAlreadyOnException("Device " + radio.DeviceId + " is already on.");
            }
            ret = setRadioDeviceStatus(radio, DeviceStatus.ON);
            if (ret == false)
            {
                throw new UnableToActivateException("Unable to activate device: " + radio.DeviceId);
            }
            return (ret);
        }

        private bool setRadioPowerOff(RadioHardware radio)
        {
            bool ret = false;
            if (radio.RadioStatus == DeviceStatus.OFF)
            {
                throw new DeviceAlreadyOffException("Device " + radio.DeviceId + " is already OFF.");
            }
            ret = setRadioDeviceStatus(radio, DeviceStatus.OFF);
            if (ret == false)
            {
                throw new UnableToDeactivateException("Unable to deactivate device: " + radio.DeviceId);
            }
            return (ret);
        }


        /// <summary>
        /// Returns the first radio whose DeviceId equals id, or null; it is protected virtual so a
        /// subclass can supply its own lookup.
        /// </summary>
        protected virtual RadioHardware findRadio(string id)
        {
            RadioHardware ret = null;

            ret = _radioList.Find(delegate(RadioHardware toMatch)
            {
                return (toMatch.DeviceId == id);
            }
            );
            return (ret);
        }
        /// <summary>
        /// Returns false without calling the service when radio is null or already has newStatus.
        /// Every status other than ON is sent as false. radio.RadioStatus is not changed here; the
        /// list gets replaced through UpdateAllRadioDevices.
        /// </summary>
        protected bool setRadioDeviceStatus(RadioHardware radio, DeviceStatus newStatus)
        {
            bool ret = false;
            if ((radio != null) &&
                (radio.RadioStatus != newStatus))
            {
                bool txOrSleepMode = newStatus == DeviceStatus.ON;

                try
                {
                    _serviceAccess.EnableRadioDevice(radio.DeviceId, txOrSleepMode);
                    ret = true;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    OnServiceConnectionLost();
                }
                catch (Exception e)
                {
                    Logger.WriteException(e);
                }
            }
            return (ret);
        }

        /// <summary>
        /// Stores the received list itself, not a copy, then passes that same list to subscribers
        /// synchronously on the dispatcher thread. The list is replaced even when there is no
        /// dispatcher or subscriber.
        /// </summary>
        public void UpdateAllRadioDevices(List<RadioHardware> radioDeviceList)
        {
            _radioList = radioDeviceList;
            // To simplify the logic of updating the UI, we call all the subscribers and let
            // them figure out what changed.
            if (_dispatcher != null &&
                onAllRadioDevicesUpdated != null)
            {
                _dispatcher.Invoke(onAllRadioDevicesUpdated, radioDeviceList);
            }

        }

        public void EnableALS(bool enable)
        {
            try
            {
                _serviceAccess.SetALSState(enable);
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        /// <summary>
        /// Runs through _alsStatus.OnValueUpdated; a null status leaves ALS_Is_Enabled as it is.
        /// </summary>
        public void OnAlsChange(bool? ALSStatus)
        {
            if (ALSStatus == null)
                return;
            if (ALSStatus == true)
            {
                SetErrorFlag(ErrorFlag.ALS_Is_Enabled);
            }
            else
            {
                UnsetErrorFlag(ErrorFlag.ALS_Is_Enabled);
            }
        }

        /// <summary>
        /// Missing data counts as mains power: true when the battery list is null or empty or its
        /// first entry is null, and otherwise only the first battery's Online decides. For example,
        /// a list whose first battery has Online false gives false.
        /// </summary>
        public bool OnAC
        {
            get
            {
                return _batteries.Get() == null || _batteries.Get().FirstOrDefault() == null || _batteries.Get().First().Online;
            }
        }

        /// <summary>
        /// Emits one newline-terminated line per battery; an empty list yields an empty string.
        /// </summary>
        public static String ToString(List<BatteryPowerInformation> bpi)
        {
            if (bpi == null)
            {
                return "batteryPowerInformation=null";
            }
            string ret = "";
            bpi.ForEach(b => ret += String.Format("Capacity={0} ConsumptionRate={1} FullCapacity={2} Level={3} Online={4}\n", b.Capacity, b.ConsumptionRate, b.FullCapacity,
                b.Level, b.Online));
            return ret;
        }

        public static String ToString(PMCData pmc)
        {
            if (pmc != null)
            {
                return (String.Format("Calibrated={0} F10Disabled={1}, RawData={2} SampleCount={3} SampleRate={4} TravelAdapterPlugged={5}",
                    pmc.Calibrated, pmc.F10Disabled, pmc.RawData, pmc.SampleCount, pmc.SampleRate, pmc.TravelAdapterPlugged));
            }
            else
            {
                return "pmcData=null";
            }
        }

        /// <summary>
        /// Runs through _pmcData.OnValueUpdated and maps three PMCData booleans onto flags: not
        /// Calibrated sets PMC_Calibrating, F10Disabled sets PMC_F10_Disabled, and
        /// TravelAdapterPlugged sets Travel_Adapter_Plugged. A null value leaves all three
        /// unchanged, and each Set or Unset can raise OnErrorFlagUpdated on its own.
        /// </summary>
        private void OnPmcData(PMCData value)
        {
            if (value == null)
                return;
            if (value.Calibrated)
            {
                UnsetErrorFlag(ErrorFlag.PMC_Calibrating);
            }
            else
            {
                SetErrorFlag(ErrorFlag.PMC_Calibrating);
            }
            if (value.F10Disabled)
            {
                SetErrorFlag(ErrorFlag.PMC_F10_Disabled);
            }
            else
            {
                UnsetErrorFlag(ErrorFlag.PMC_F10_Disabled);
            }
            if (value.TravelAdapterPlugged)
            {
                SetErrorFlag(ErrorFlag.Travel_Adapter_Plugged);
            }
            else
            {
                UnsetErrorFlag(ErrorFlag.Travel_Adapter_Plugged);
            }
            if (_debug)
            {
                SyreZa.Logger.WriteInfo("UpdatePMCData " + ToString(value));
            }
        }

        public void ApplicationIsVisible()
        {
            try
            {
                _serviceAccess.ApplicationIsVisible();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        public PowerScheme PowerScheme
        {
            get
            {
                return _powerScheme.Get();
            }
        }

        /// <summary>
        /// Used only on Windows XP by SetActivePowerScheme; it maps three schemes to fixed indices
        /// for Win32Api, and any other scheme returns false without a call.
        /// </summary>
        private bool localSetActivePowerScheme(PowerScheme newScheme)
        {
            int powerSchemeIndex;
            switch (newScheme)
            {
                case PowerScheme.DC:
                    powerSchemeIndex = 1;
                    break;
                case PowerScheme.AC:
                    powerSchemeIndex = 4;
                    break;
                case PowerScheme.BestPerformance:
                    powerSchemeIndex = 5;
                    break;
                default:
                    return (false);
            }
            HardwareAccess.Win32Api.SetActivePowerScheme(powerSchemeIndex);

            return (true);
        }
        /// <summary>
        /// On XP the scheme is switched in this process; elsewhere the request goes to the service,
        /// and true only means the call completed. Non-remoting exceptions from either path are
        /// logged and give false.
        /// </summary>
        public bool SetActivePowerScheme(PowerScheme newScheme)
        {
            bool ret = false;
            try
            {
                if (Utils.GetWindowsVersion() == Utils.WindowsVersion.WINDOWS_XP)
                {
                    ret = localSetActivePowerScheme(newScheme);
                }
                else
                {
                    _serviceAccess.SetActivePowerPersonality(newScheme);
                    ret = true;
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
            return ret;
        }
        /// <summary>
        /// Runs through _powerScheme.OnValueUpdated; only UNKNOWN sets Unknown_Power_Plan.
        /// </summary>
        private void OnPowerSchemeInfoUpdated(PowerScheme powerScheme)
        {
            if (powerScheme == PowerScheme.UNKNOWN)
            {
                SetErrorFlag(ErrorFlag.Unknown_Power_Plan);
            }
            else
            {
                UnsetErrorFlag(ErrorFlag.Unknown_Power_Plan);
            }
        }

        /// <summary>
        /// Every known flag counts on AC, so this is the first and therefore highest-valued entry
        /// of the sorted list. First throws InvalidOperationException on an empty list, which
        /// becomes null; a flag outside the listed cases throws a plain Exception that is not
        /// caught here.
        /// </summary>
        public ErrorFlag? HighestACErrorFlag
        {
            get
            {
                try
                {
                    return _errorFlags.First(err => 
                    {
                        switch (err)
                        {
                            case ErrorFlag.SystemID_Missing_From_DAT:
                            case ErrorFlag.Device_Missing_From_DAT:
                            case ErrorFlag.Bad_XSD_File:
                            case ErrorFlag.Bad_DAT_File:
                            case ErrorFlag.Unknown_Power_Plan:
                            case ErrorFlag.ALS_Is_Enabled:
                            case ErrorFlag.PMC_Calibrating:
                            case ErrorFlag.Travel_Adapter_Plugged:
                            case ErrorFlag.PMC_Data_Overflow:
                            case ErrorFlag.PMC_F10_Disabled:
                            case ErrorFlag.Prediction_Mode:
                                return (true);
                            default:
                                throw new Exception("Unknown error flag: " + err);
                        }
                    });
                }
                catch (InvalidOperationException)
                {
                    return (null);
                }
            }
        }

        /// <summary>
        /// Like the AC version, but it skips the PMC and travel-adapter flags, so it also gives
        /// null when only those are set. For example, with only PMC_Calibrating active, AC gives
        /// PMC_Calibrating and DC gives null.
        /// </summary>
        public ErrorFlag? HighestDCErrorFlag
        {
            get
            {
                try
                {
                    return _errorFlags.First(err =>
                    {
                        switch (err)
                        {
                            case ErrorFlag.SystemID_Missing_From_DAT:
                            case ErrorFlag.Device_Missing_From_DAT:
                            case ErrorFlag.Bad_XSD_File:
                            case ErrorFlag.Bad_DAT_File:
                            case ErrorFlag.Unknown_Power_Plan:
                            case ErrorFlag.ALS_Is_Enabled:
                            case ErrorFlag.Prediction_Mode:
                                return (true);
                            case ErrorFlag.PMC_Calibrating:
                            case ErrorFlag.Travel_Adapter_Plugged:
                            case ErrorFlag.PMC_Data_Overflow:
                            case ErrorFlag.PMC_F10_Disabled:
                                return (false);
                            default:
                                throw new Exception("Unknown error flag: " + err);
                        }
                    });
                }
                catch (InvalidOperationException)
                {
                    return (null);
                }
            }
        }

        /// <summary>
        /// Captures both highest flags before the change so that the event fires only when one of
        /// them changes; a flag that is already present returns early with no event.
        /// </summary>
        public void SetErrorFlag(ErrorFlag error)
        {
            ErrorFlag? prevACError = HighestACErrorFlag;
            ErrorFlag? prevDCError = HighestDCErrorFlag;

            if (_errorFlags.Contains(error))
            {
                return;
            }

            _errorFlags.Add(error);
            // The descending sort keeps the order both Highest getters rely on. For example,
            // adding a flag valued below the current top leaves both getters unchanged, so no
            // event is raised.
            _errorFlags.Sort((a, b) => -a.CompareTo(b));

            if (prevACError != HighestACErrorFlag ||
                prevDCError != HighestDCErrorFlag)
            {
                if (OnErrorFlagUpdated != null &&
                    _dispatcher != null)
                {
                    // Invoke runs subscribers synchronously on the dispatcher thread before this
                    // method returns.
                    _dispatcher.Invoke(OnErrorFlagUpdated);
                }
            }
        }

        public void UnsetErrorFlag(ErrorFlag error)
        {
            ErrorFlag? prevACError = HighestACErrorFlag;
            ErrorFlag? prevDCError = HighestDCErrorFlag;

            if (!_errorFlags.Contains(error))
            {
                return;
            }
            // Removing an element keeps the remaining order, so no re-sort is needed.
            _errorFlags.Remove(error);

            if (prevACError != HighestACErrorFlag ||
                prevDCError != HighestDCErrorFlag)
            {
                if (OnErrorFlagUpdated != null &&
                    _dispatcher != null)
                {
                    // Unlike SetErrorFlag, this queues the event with BeginInvoke and returns
                    // without waiting for subscribers.
                    _dispatcher.BeginInvoke(OnErrorFlagUpdated);
                }
            }
        }

        public void SuspendSystem(bool hibernate)
        {
            try
            {
                _serviceAccess.SuspendSystem(hibernate);
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        public void ReloadSchedule()
        {
            try
            {
                _serviceAccess.ReloadSchedule();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                OnServiceConnectionLost();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        /// <summary>
        /// Called from Impl.OnScheduleEvent; runs subscribers synchronously on the dispatcher
        /// thread, and drops the event when there is no dispatcher or no subscriber.
        /// </summary>
        public void BroadcastScheduleEvent(ScheduleEvent id, Object info)
        {
            if (_dispatcher != null &&
                OnScheduleEvent != null)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    OnScheduleEvent(id, info);
                }));
            }
        }
    }
}
