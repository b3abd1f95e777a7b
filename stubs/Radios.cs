// Stands in for the radio devices (WLAN, Bluetooth, WWAN) and their on/off switch: the radios and
// their start status come from stubs/machine.ini (Radio<n>=...); switching changes them in memory.
using System;
using System.Collections.Generic;
using PAProgramAccess;

namespace GalviTix.Stubs
{
    public class Radios
    {
        private readonly List<RadioHardware> _radios = new List<RadioHardware>();

        public Radios(MachineSettings settings)
        {
            foreach (string[] r in settings.GetNumbered("Radio"))
            {
                bool on = r[2].Trim().Equals("on", StringComparison.OrdinalIgnoreCase);
                _radios.Add(new RadioHardware(true, on ? DeviceStatus.ON : DeviceStatus.OFF,
                    (RadioType)Enum.Parse(typeof(RadioType), r[1].Trim(), true), r[0].Trim(), byte.Parse(r[3].Trim()), false, r[4].Trim()));
            }
        }

        public List<RadioHardware> List
        {
            get { return _radios.ConvertAll(r => new RadioHardware(r)); }
        }

        /// <summary>Returns false when there is no radio with this id.</summary>
        public bool Switch(string deviceId, bool on)
        {
            RadioHardware radio = _radios.Find(r => r.DeviceId == deviceId);
            if (radio == null)
                return false;
            radio.RadioStatus = on ? DeviceStatus.ON : DeviceStatus.OFF;
            return true;
        }
    }
}
