namespace SyreZa
{
    /// <summary>
    /// The application's preferences.
    /// </summary>
    public class PreferencesData : Preferences
    {
        public enum UsageUnit
        {
            Cost,
            Power,
            Carbon
        }

        private static PreferencesData _instance;

        protected PreferencesData()
        {
            UsageUnits = new IntPreferenceItem("UsageUnits", (int)UsageUnit.Cost, true, this);
            CostPerkWh = new DoublePreferenceItem("CostPerkWh", 0.12, 0, null, true, this);
            CarbonPerkWh = new DoublePreferenceItem("CarbonPerkWh", 1.34, 0, null, true, this);
            CarbonUnit = new CarbonUnitPreferenceItem("CarbonUnit", CarbonUnitPreferenceItem.CarbonUnit.lb, true, this);
            HoursPerDay = new IntPreferenceItem("HoursPerDay", 8, true, this);
            DaysPerWeek = new IntPreferenceItem("DaysPerWeek", 5, true, this);
            WeeksPerYear = new IntPreferenceItem("WeeksPerYear", 50, true, this);
            AllowCustomProfiles = new BoolPreferenceItem("AllowCustomProfiles", true, true, this);
        }

        public static PreferencesData instance()
        {
            if (_instance == null)
                _instance = new PreferencesData();
            return _instance;
        }

        public IntPreferenceItem UsageUnits { get; private set; }
        public DoublePreferenceItem CostPerkWh { get; private set; }
        /// <summary>
        /// Pounds of carbon dioxide per kWh
        /// </summary>
        public DoublePreferenceItem CarbonPerkWh { get; private set; }
        public CarbonUnitPreferenceItem CarbonUnit { get; private set; }
        public IntPreferenceItem HoursPerDay { get; private set; }
        public IntPreferenceItem DaysPerWeek { get; private set; }
        public IntPreferenceItem WeeksPerYear { get; private set; }
        public BoolPreferenceItem AllowCustomProfiles { get; private set; }

        public double KilogramsPerPound { get { return 0.45359237; } }

        /// <summary>
        /// The format of a power usage in the chosen units, and how many of those units a kWh is.
        /// </summary>
        public void GetPowerUsageFormat(out string format, out double unitsPerKWh)
        {
            switch ((UsageUnit)UsageUnits.Value)
            {
                case UsageUnit.Power:
                    format = "{0:N2} kWh";
                    unitsPerKWh = 1;
                    break;
                case UsageUnit.Carbon:
                    bool kg = CarbonUnit.Value == CarbonUnitPreferenceItem.CarbonUnit.kg;
                    format = kg ? "{0:N2} kg" : "{0:N2} lb";
                    unitsPerKWh = kg ? CarbonPerkWh * KilogramsPerPound : CarbonPerkWh;
                    break;
                default:
                    format = "{0:C}";
                    unitsPerKWh = CostPerkWh;
                    break;
            }
        }
    }
}
