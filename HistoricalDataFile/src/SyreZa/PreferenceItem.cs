namespace SyreZa
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// Base of the preferences: the registry key under HKCU\Software\company\product that holds
    /// their values.
    /// </summary>
    public abstract class Preferences
    {
        public const string RegistryCompany = "SyreZa";
        public const string RegistryProduct = "NorlaTro";

        protected Preferences()
        {
            string company, product;
            GetRegistryAttributes(out company, out product);
            HKCUPreferencesKey = Registry.CurrentUser.CreateSubKey(string.Format(@"Software\{0}\{1}", company, product));
        }

        public RegistryKey HKCUPreferencesKey { get; private set; }

        /// <summary>
        /// Raised after a preference value is saved.
        /// </summary>
        public event Action RegistryPropertyChanged;

        public static void GetRegistryAttributes(out string company, out string product)
        {
            company = RegistryCompany;
            product = RegistryProduct;
        }

        internal void OnRegistryPropertyChanged()
        {
            Action handler = RegistryPropertyChanged;
            if (handler != null)
                handler();
        }
    }

    /// <summary>
    /// A preference stored as a named value of its owner's key. A missing value, or one that can
    /// not be parsed, reads as the default.
    /// </summary>
    public abstract class PreferenceItem<T>
    {
        protected readonly T _default;
        protected readonly Preferences _owner;

        protected PreferenceItem(string name, T defaultValue, bool userPref, Preferences owner)
        {
            Name = name;
            _default = defaultValue;
            IsUserControlled = userPref;
            _owner = owner;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Whether the user may change the value.
        /// </summary>
        public bool IsUserControlled { get; private set; }

        public T Value
        {
            get
            {
                object stored = _owner.HKCUPreferencesKey.GetValue(Name);
                if (stored == null)
                    return _default;
                try
                {
                    return Parse(stored);
                }
                catch (Exception e)
                {
                    Logger.WriteWarning("Preference " + Name + " can not be read, the default is used: " + e.Message);
                    return _default;
                }
            }
            set
            {
                Save(value);
                _owner.OnRegistryPropertyChanged();
            }
        }

        protected abstract T Parse(object obj);

        protected abstract void Save(T val);

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
