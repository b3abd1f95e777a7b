/*
 * Typed preference items that keep each value as a string in the owner's per-user registry
 * preferences key and turn it back into a typed value. Each subclass converts the raw object into
 * its type in Parse, writes its type back as text in Save, and offers an implicit conversion to
 * its type through Value. The shared lookup and caching logic lives in the PreferenceItem base
 * class.
 */
namespace SyreZa
{
    using System;
    using System.Globalization;
    using Microsoft.Win32;

    public class BoolPreferenceItem : PreferenceItem<bool>
    {
        public BoolPreferenceItem(string name, bool defaultValue, bool userPref, Preferences owner)
            : base(name, defaultValue, userPref, owner)
        {

        }

        protected override bool Parse(object obj)
        {
            // The cast throws if the stored object is not a string. Boolean.Parse ignores case, so
            // "true" and "TRUE" both work.
            return Boolean.Parse((string)obj);
        }

        protected override void Save(bool val)
        {
            // Passing a bool with RegistryValueKind.String stores its ToString text, "True" or
            // "False", which Parse reads back.
            _owner.HKCUPreferencesKey.SetValue(Name, val, RegistryValueKind.String);
        }

        /// <summary>
        /// Accessing Value on a null item throws, so the item must exist before it is converted.
        /// </summary>
        public static implicit operator bool(BoolPreferenceItem pi)
        {
            return pi.Value;
        }
    }

    public class DoublePreferenceItem : PreferenceItem<double>
    {
        public DoublePreferenceItem(string name, double defaultValue, bool userPref, Preferences owner)
            : base(name, defaultValue, userPref, owner)
        {

        }

        /// <summary>
        /// A null bound means no limit on that side. Only the six-argument constructor sets these
        /// bounds.
        /// </summary>
        double? _min, _max;
        public DoublePreferenceItem(string name, double defaultValue, double? min, double? max, bool userPref, Preferences owner)
            : base(name, defaultValue, userPref, owner)
        {
            _min = min;
            _max = max;
        }

        protected override double Parse(object obj)
        {
            // The invariant culture makes "1.5" parse the same on every user locale. Save uses the
            // same culture, so values round-trip.
            double output = double.Parse((string)obj, CultureInfo.InvariantCulture.NumberFormat);
            // An out-of-range value is replaced by the default, not clamped to the bound. For
            // example, with min 0, max 10 and a stored "12.5", Parse returns _default.
            if (_min != null && output < _min) output = _default;
            if (_max != null && output > _max) output = _default;
            return output;
        }

        protected override void Save(double val)
        {
            _owner.HKCUPreferencesKey.SetValue(Name, val.ToString(CultureInfo.InvariantCulture.NumberFormat), RegistryValueKind.String);
        }

        public static implicit operator double(DoublePreferenceItem pi)
        {
            return pi.Value;
        }
    }

    public class StringPreferenceItem : PreferenceItem<string>
    {
        public StringPreferenceItem(string name, string defaultValue, bool userPref, Preferences owner)
            : base(name, defaultValue, userPref, owner)
        {

        }

        protected override string Parse(object obj)
        {
            return (string)obj;
        }

        protected override void Save(string val)
        {
            _owner.HKCUPreferencesKey.SetValue(Name, val, RegistryValueKind.String);
        }

        public static implicit operator string(StringPreferenceItem pi)
        {
            return pi.Value;
        }
    }
    public class IntPreferenceItem : PreferenceItem<int>
    {
        public IntPreferenceItem(string name, int defaultValue, bool userPref, Preferences owner)
            : base(name, defaultValue, userPref, owner)
        {

        }

        protected override int Parse(object obj)
        {
            return int.Parse((string)obj, CultureInfo.InvariantCulture.NumberFormat);
        }

        protected override void Save(int val)
        {
            _owner.HKCUPreferencesKey.SetValue(Name, val.ToString(CultureInfo.InvariantCulture.NumberFormat), RegistryValueKind.String);
        }

        public static implicit operator int(IntPreferenceItem pi)
        {
            return pi.Value;
        }
    }

    public class CarbonUnitPreferenceItem : PreferenceItem<CarbonUnitPreferenceItem.CarbonUnit>
    {
        public enum CarbonUnit
        {
            lb,
            kg
        }

        public CarbonUnitPreferenceItem(string name, CarbonUnit defaultValue, bool userPref, Preferences owner)
            : base(name, defaultValue, userPref, owner)
        {

        }

        protected override CarbonUnit Parse(object obj)
        {
            // The third argument turns on case-insensitive matching, so "KG" parses as kg. Save
            // writes the lower-case enum name.
            return (CarbonUnit)Enum.Parse(typeof(CarbonUnit), (string)obj, true);
        }

        protected override void Save(CarbonUnit val)
        {
            _owner.HKCUPreferencesKey.SetValue(Name, val.ToString(), RegistryValueKind.String);
        }

        public static implicit operator CarbonUnit(CarbonUnitPreferenceItem pi)
        {
            return pi.Value;
        }
    }
}
