/*
 * Builds one picture of the machine from MachineSettings at construction: the system id and Casl
 * flag are read once, and Radios, Battery, Display and PowerMeter objects are created from the
 * same settings. The getter methods and RadioList pass straight through to those objects on every
 * call. Impl reads from them for each client update and history record.
 */
using System.Collections.Generic;
using PAProgramAccess;
using GalviTix.Stubs;

namespace GalviTix
{
    /// <summary>
    /// The machine as the service sees it now: its id, radios, batteries, power meter and display,
    /// read from the devices (here the stand-ins in stubs/).
    /// </summary>
    public class CurrentConfiguration
    {
        public CurrentConfiguration(MachineSettings settings)
        {
            SystemId = settings.Get("SystemId", null);
            CaslEnabled = settings.GetBool("Casl", false);
            Radios = new Radios(settings);
            Battery = new Battery(settings);
            Display = new Display(settings);
            PowerMeter = new PowerMeter(settings);
        }

        public string SystemId { get; private set; }
        public bool CaslEnabled { get; private set; }
        public Radios Radios { get; private set; }
        public Battery Battery { get; private set; }
        public Display Display { get; private set; }
        public PowerMeter PowerMeter { get; private set; }

        public List<RadioHardware> RadioList
        {
            get { return Radios.List; }
        }

        /// <summary>
        /// Calls Battery.Read again on every call. Impl keeps the returned list and passes that one
        /// list to both the history writer and the clients, so both see the same reading.
        /// </summary>
        public List<BatteryPowerInformation> getBatteryInfoWMI()
        {
            return Battery.Read();
        }

        public int? GetPanelBrightnessPercentage()
        {
            return Display.PanelBrightness;
        }

        public bool? GetALSState()
        {
            return Display.ALS;
        }

        public AeroStatus GetAeroStatus()
        {
            return Display.Aero;
        }
    }
}
