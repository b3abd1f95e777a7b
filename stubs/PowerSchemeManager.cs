// Stands in for the Windows power plans (PowerGetActiveScheme/PowerSetActiveScheme): the active
// plan comes from stubs/machine.ini (PowerScheme=...) and changes are kept in memory.
using System;
using PAProgramAccess;

namespace GalviTix.Power
{
    public class PowerSchemeManager
    {
        private static PowerSchemeManager _instance;
        private PowerScheme _active;

        public event MessageHandlers.PowerSchemeEvent PowerSchemeChanged;

        public static PowerSchemeManager Instance()
        {
            if (_instance == null)
                _instance = new PowerSchemeManager();
            return _instance;
        }

        public void Load(GalviTix.Stubs.MachineSettings settings)
        {
            _active = (PowerScheme)Enum.Parse(typeof(PowerScheme), settings.Get("PowerScheme", "UNKNOWN"), true);
        }

        public PowerScheme GetActivePersonality()
        {
            return _active;
        }

        public void SetActivePersonality(PowerScheme scheme)
        {
            _active = scheme;
            if (PowerSchemeChanged != null)
                PowerSchemeChanged(scheme);
        }
    }
}
