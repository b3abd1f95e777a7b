// Stands in for the batteries and the AC adapter (WMI battery status): readings from
// stubs/machine.ini (Battery<n>=...). A simulated power source overrides the adapter state.
using System.Collections.Generic;
using PAProgramAccess;

namespace GalviTix.Stubs
{
    public class Battery
    {
        private readonly List<string[]> _batteries;

        public Battery(MachineSettings settings)
        {
            _batteries = settings.GetNumbered("Battery");
        }

        public SimulatedPowerSource Simulated { get; set; }

        public List<BatteryPowerInformation> Read()
        {
            List<BatteryPowerInformation> ret = new List<BatteryPowerInformation>();
            foreach (string[] b in _batteries)
            {
                bool online = b[4].Trim() == "true";
                if (Simulated != SimulatedPowerSource.None)
                    online = Simulated == SimulatedPowerSource.Ac;
                ret.Add(new BatteryPowerInformation(uint.Parse(b[0]), uint.Parse(b[1]), int.Parse(b[2]), int.Parse(b[3]), online));
            }
            return ret;
        }
    }
}
