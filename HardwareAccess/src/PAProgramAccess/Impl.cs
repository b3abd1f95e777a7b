/*
 * Receives calls from the service over IPC; the Hardware constructor publishes it as a singleton
 * remoting object. Each Update method passes the pushed value into the matching ServiceProperty of
 * Hardware.Instance(), or into UpdateAllRadioDevices, so the change handlers and UI events run
 * from here. Exceptions, including the one Instance throws before Create has finished, are logged
 * and turned into a false return, or swallowed in the void methods, so none propagate back to the
 * service. OnServiceStopping ends the application process.
 */
using System;
using System.Collections.Generic;
using System.Security;
using SyreZa;
using HardwareAccess;

namespace PAProgramAccess
{
    /// <summary>
    /// MarshalByRefObject lets the service hold a remote reference; each call runs in this process
    /// on a remoting thread, which blocks in Dispatcher.Invoke until UI handlers finish.
    /// </summary>
    public class Impl : MarshalByRefObject, Interface
    {
        /// <summary>
        /// true means the list was stored and subscribers ran without exception; it does not mean
        /// any radio changed.
        /// </summary>
        public bool UpdateAllRadioDevices(List<RadioHardware> radioDeviceList)
        {
            Logger.WriteInfo("UpdateAllRadioDevices() - Entering.");
            bool ret = true;
            try
            {
                Hardware.Instance().UpdateAllRadioDevices(radioDeviceList);
            }
            catch (Exception e)
            {
                ret = false;
                Logger.WriteException(e);
            }
            return (ret);
        }

        public bool UpdateAeroStatus(AeroStatus newStatus)
        {
            Logger.WriteInfo("UpdateAeroStatus() - Entering");
            bool ret = true;
            try
            {
                Hardware.Instance()._aeroStatus.UpdateValue(newStatus);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The list reaches _batteries as received, null included, and Hardware.OnAC treats null as
        /// mains power.
        /// </summary>
        public bool UpdateBatteryPowerInformation(List<BatteryPowerInformation> batteries)
        {
            bool ret = true;
            try
            {
                Hardware.Instance()._batteries.UpdateValue(batteries);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        public bool UpdatePowerSchemeInformation(PowerScheme powerScheme)
        {
            Logger.WriteInfo("UpdatePowerSchemeInformation - Entering");
            bool ret = true;
            try
            {
                Hardware.Instance()._powerScheme.UpdateValue(powerScheme);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        public bool UpdateSystemId(string systemId)
        {
            bool ret = true;
            try
            {
                Hardware.Instance()._systemID.UpdateValue(systemId);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Storing PMC data also sets or clears the PMC error flags through Hardware.OnPmcData.
        /// </summary>
        public bool UpdatePMCData(PMCData pmcData)
        {
            bool ret = true;
            try
            {
                Hardware.Instance()._pmcData.UpdateValue(pmcData);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        public bool UpdatePMCCapabilities(PMCCapabilities capabilities)
        {
            bool ret = true;
            try
            {
                Hardware.Instance()._pmcCapabilities.UpdateValue(capabilities);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns nothing, so the service gets no signal of failure; errors are only logged.
        /// </summary>
        public void UpdateSimulatedPowerSource(SimulatedPowerSource src)
        {
            try
            {
                Hardware.Instance()._simulatedPowerSource.UpdateValue(src);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        public bool UpdateCaslStatus(bool enabled)
        {
            bool ret = true;
            try
            {
                Hardware.Instance()._caslEnabled.UpdateValue(enabled);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        public bool UpdatePMCCalibrationData(PMCCalibrationData calibration)
        {
            bool ret = true;
            try
            {
                Hardware.Instance()._pmcCalibration.UpdateValue(calibration);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// null is passed through unchanged; Hardware attaches no handler to _screenBrightness, so
        /// only outside subscribers react.
        /// </summary>
        public bool UpdatePanelBrightness(int? percent)
        {
            bool ret = true;
            try
            {
                Logger.WriteWarning("UpdatePanelBrightness : " + percent);
                Hardware.Instance()._screenBrightness.UpdateValue(percent);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// A null state is stored, but OnAlsChange ignores it and leaves ALS_Is_Enabled unchanged.
        /// </summary>
        public bool UpdateALSState(bool? on)
        {
            bool ret = true;
            try
            {
                Logger.WriteWarning("UpdateALSState : " + on);
                Hardware.Instance()._alsStatus.UpdateValue(on);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
                ret = false;
            }
            return ret;
        }

        public void OnScheduleEvent(ScheduleEvent id, Object info)
        {
            try
            {
                Hardware.Instance().BroadcastScheduleEvent(id, info);
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        /// <summary>
        /// Exits at once with code 0, unlike the -1 exit Hardware uses when a call to the service
        /// fails.
        /// </summary>
        public void OnServiceStopping()
        {
            Logger.WriteWarning("Service is stopping, application is terminating!");
            System.Environment.Exit(0);
        }
    }
}
