using GalviTix.Stubs;

namespace GalviTix
{
    /// <summary>
    /// Settings of the service for this machine, loaded once at start.
    /// </summary>
    public class ServiceConfig
    {
        public static ServiceConfig Instance { get; private set; }

        /// <summary>Panel power in mW per percent of brightness.</summary>
        public double PanelEfficiencyFactor { get; private set; }

        public static void Load(MachineSettings settings)
        {
            Instance = new ServiceConfig { PanelEfficiencyFactor = settings.GetDouble("PanelEfficiencyFactor", 0) };
        }
    }
}
