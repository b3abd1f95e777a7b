/*
 * Defines the byte codes stored in the historical data files. Members without an explicit value
 * count up from 0 in declaration order, so inserting or moving one changes the stored byte of
 * every member after it. Aliases share their target's byte.
 */
namespace HistoricalDataFile {
    // Each enum is stored as one byte. The service and the application use different names for
    // some of the same values; those names are aliases.

    public enum SystemState : byte {
        Unknown,
        S0,
        SX,
        S5,
        Running = S0,
        Sleep = SX
    }

    public enum MonitoringState : byte {
        Monitored,
        Unmonitored,
        Missing,
        POFF,
        InEstimatedMinutes,
        On = Monitored,
        Off = POFF,
        Error = Missing
    }

    public enum DataSource : byte {
        Unknown,
        PMC,
        BAT,
        /// <summary>
        /// This Ac is a value of its own (3), unlike PowerSource.Ac, which aliases AC (1).
        /// </summary>
        Ac,
        Battery = BAT
    }

    public enum PowerSource : byte {
        Unknown,
        AC,
        DC,
        Ac = AC,
        Battery = DC
    }

    public enum BatteryState : byte {
        Unknown,
        NotApplicable,
        Static,
        Charging,
        Discharging
    }

    public enum PowerPlan : byte {
        Unknown,
        HPOptimized,
        Balanced,
        HighPerformance,
        PowerSaver,
        Custom,
        NONE = Unknown,
        UNKNOWN = Unknown,
        IdealProductivity = Balanced,
        BestPerformance = HighPerformance,
        BestPower = PowerSaver
    }

    public enum Aero : byte {
        Unknown,
        NotApplicable,
        Enabled,
        Disabled,
        On = Enabled,
        Off = Disabled
    }
}
