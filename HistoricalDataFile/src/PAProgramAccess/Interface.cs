/*
 * Declares the callbacks a service makes on a registered client. Most of them hand over a new
 * reading and return a bool, while the simulated power source, schedule event and stopping notices
 * return nothing.
 */
using System;
using System.Collections.Generic;

namespace PAProgramAccess
{
    /// <summary>
    /// Calls the service makes back on a registered client (implemented by Impl in HardwareAccess).
    /// </summary>
    public interface Interface
    {
        bool UpdateAllRadioDevices(List<RadioHardware> radioDeviceList);
        bool UpdateAeroStatus(AeroStatus newStatus);
        bool UpdateBatteryPowerInformation(List<BatteryPowerInformation> batteries);
        bool UpdatePowerSchemeInformation(PowerScheme powerScheme);
        bool UpdateSystemId(string systemId);
        bool UpdatePMCData(PMCData pmcData);
        bool UpdatePMCCapabilities(PMCCapabilities capabilities);
        void UpdateSimulatedPowerSource(SimulatedPowerSource src);
        bool UpdateCaslStatus(bool enabled);
        bool UpdatePMCCalibrationData(PMCCalibrationData calibration);
        /// <summary>
        /// The percent is nullable, so a call can carry no brightness value at all; the ALS state
        /// below works the same way.
        /// </summary>
        bool UpdatePanelBrightness(int? percent);
        bool UpdateALSState(bool? on);
        /// <summary>
        /// The info object is untyped, and what it holds depends on the event.
        /// </summary>
        void OnScheduleEvent(ScheduleEvent id, Object info);
        void OnServiceStopping();
    }
}
