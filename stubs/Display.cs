// Stands in for the display: panel brightness (percent), the ambient light sensor and Aero
// (desktop composition). Start values from stubs/machine.ini; changes are kept in memory.
using PAProgramAccess;

namespace GalviTix.Stubs
{
    public class Display
    {
        public Display(MachineSettings settings)
        {
            string b = settings.Get("PanelBrightness", null);
            PanelBrightness = b == null ? (int?)null : int.Parse(b);
            string als = settings.Get("ALS", null);
            ALS = als == null ? (bool?)null : settings.GetBool("ALS", false);
            string aero = settings.Get("Aero", "unknown");
            Aero = aero == "unknown" ? AeroStatus.UNKNOWN : (settings.GetBool("Aero", false) ? AeroStatus.Enabled : AeroStatus.Disabled);
        }

        public int? PanelBrightness { get; set; }
        public bool? ALS { get; set; }
        public AeroStatus Aero { get; set; }
    }
}
