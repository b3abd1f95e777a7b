/*
 * Declares the requests a client makes on the service. A client registers the URL the service
 * calls back on, asks for fresh data, and changes the Aero, power source, radio, light sensor,
 * power scheme, suspend and schedule settings.
 */
using PAProgramAccess;

namespace PAServiceAccess
{
    /// <summary>
    /// What a client (HardwareAccess) calls on the service at ipc://GalviTix/PAServiceAccess.
    /// </summary>
    public interface Interface
    {
        void Register(string clientUrl);
        void RequestDataUpdate();
        void SetAeroEnabled(bool enabled);
        void SetPowerSource(SimulatedPowerSource value);
        void EnableRadioDevice(string deviceId, bool enable);
        void SetALSState(bool enable);
        void ApplicationIsVisible();
        void SetActivePowerPersonality(PowerScheme newScheme);
        void SuspendSystem(bool hibernate);
        void ReloadSchedule();
    }
}
