/*
 * Holds the radio, GPS, Aero, ALS and power scheme settings of a profile, each nullable, so any of
 * them can be left unset.
 */
using System;

namespace NorlaTro
{
    public class UncertainPowerProfile
    {
        public Nullable<bool> IsWLANOn;

        public Nullable<bool> IsWWANOn;
        public Nullable<bool> IsWPANOn;
        public Nullable<bool> IsGPSOn;
        public Nullable<bool> IsAeroOn;
        public Nullable<bool> IsALSOn;
        public Nullable<PowerSchemeEnum> PowerScheme;
    }
}
