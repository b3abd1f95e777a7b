/*
 * Keeps the application's list of power profiles in memory and stores them under the current
 * user's registry, one subkey per profile holding its radio, GPS, Aero, ALS, default and custom
 * flags, consumption and power scheme. A single shared instance is created on first use and loads
 * at once: from the registry if the Profiles key exists, otherwise from five built-in profiles
 * that are then written back. Callers edit the list through the add, remove, rename and default
 * methods, then call saveChanges, which rewrites the whole key and raises a ProfilesChanged
 * notification. HKCUProfilesKey is the shared open key, and it is null whenever it could not be
 * opened.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.ComponentModel;
using System.Linq;

namespace NorlaTro
{
    public class PowerProfileManager : INotifyPropertyChanged
    {

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Backing delegate for the explicit PropertyChanged accessors; RaisePropertyChangeEvent
        /// and OnPropertyChanged both invoke it directly.
        /// </summary>
        private PropertyChangedEventHandler _propertyChangedHandler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChangedHandler += value;
            }
            remove
            {
                _propertyChangedHandler -= value;
            }
        }

        /// <summary>
        /// The null check skips the call when nobody has subscribed, or when every subscriber has
        /// removed itself.
        /// </summary>
        private void RaisePropertyChangeEvent(string propertyName)
        {
            if (_propertyChangedHandler != null)
            {
                _propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Created lazily, under the lock in instance().
        /// </summary>
        private static PowerProfileManager instance_ = null;
        //initialize profiles
        protected List<PowerProfile> _powerProfiles = new List<PowerProfile>();

        /// <summary>
        /// These are value names inside each profile's subkey; every value except PowerScheme is
        /// stored as a string.
        /// </summary>
        protected static readonly string WLANOnKeyName = "WLANOn";

        protected static readonly string WWANOnKeyName = "WWANOn";
        protected static readonly string WPANOnKeyName = "WPANOn";
        protected static readonly string GPSOnKeyName = "GPSOn";
        protected static readonly string PowerSchemeKeyName = "PowerScheme";
        protected static readonly string AeroOnKeyName = "AeroOn";
        protected static readonly string IsDefaultKeyName = "IsDefault";
        protected static readonly string CustomProfileKeyName = "CustomProfile";
        protected static readonly string ALSOnKeyName = "ALSOn";
        protected static readonly string ConsumptionKeyName = "Consumption";
        /// <summary>
        /// Stays null until InitializeBaseRegistryKey opens it, and becomes null again when the key
        /// is missing on open or access is denied.
        /// </summary>
        protected RegistryKey HKCUProfilesKey;

        /// <summary>
        /// This path is relative to HKEY_CURRENT_USER; with company A and product B it becomes
        /// Software\A\B\Profiles.
        /// </summary>
        public static readonly string RegistryKeyTemplate = @"Software\{0}\{1}\Profiles";

        #region Constructors
        /// <summary>
        /// The constructor is private so that only instance() creates the manager; loading here
        /// fills the list before any caller can see it.
        /// </summary>
        private PowerProfileManager()
        {
            LoadProfiles();
        }

        /// <summary>
        /// Releases the registry handle still held when the manager is finalized.
        /// </summary>
        ~PowerProfileManager()
        {
            if (HKCUProfilesKey != null)
            {
                HKCUProfilesKey.Close();
                HKCUProfilesKey = null;
            }
        }
        #endregion

        #region Singleton Methods
        public static PowerProfileManager instance()
        {
            // The lock makes the null check and the creation one step, so concurrent first calls
            // still build one manager and read the registry once.
            lock (typeof(PowerProfileManager))
            {
                if (instance_ == null)
                {
                    instance_ = new PowerProfileManager();
                }
                return instance_;
            }
        }
        #endregion

        /// <summary>
        /// Points HKCUProfilesKey at the Profiles key for the company and product names kept in the
        /// preferences. If either name is empty, nothing happens and the previous key stays. With
        /// createIfNotExists the key is created as needed; otherwise OpenSubKey returns null for a
        /// missing key, and callers read that as no saved profiles.
        /// </summary>
        protected void InitializeBaseRegistryKey(bool createIfNotExists)
        {
            string registryCompany, registryProduct;

            SyreZa.Preferences.GetRegistryAttributes(out registryCompany, out registryProduct);

            if ((registryCompany.Length > 0) && (registryProduct.Length > 0))
            {
                string strKey = string.Format(RegistryKeyTemplate, registryCompany, registryProduct);

                // The old handle is closed before the field is replaced, so repeated calls do not
                // leave keys open.
                if (HKCUProfilesKey != null)
                    HKCUProfilesKey.Close();
                RegistryKey baseKey = Registry.CurrentUser;

                try
                {
                    if (createIfNotExists == true)
                    {
                        baseKey = baseKey.CreateSubKey(strKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }
                    else
                    {
                        baseKey = baseKey.OpenSubKey(strKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    HKCUProfilesKey = baseKey;
                }
                catch (System.Security.SecurityException e1)
                {
                    // When access is denied the field becomes null, so loading falls back to the
                    // defaults and saving returns false.
                    System.Diagnostics.Debug.Write(e1.Message);

                    baseKey = null;
                    HKCUProfilesKey = null;
                }
            }
        }

        /// <summary>
        /// Reads the profiles from the registry when the key exists. Otherwise it installs the
        /// built-in set and writes it without raising ProfilesChanged, so a first run creates the
        /// key quietly. It returns true on both paths.
        /// </summary>
        public bool LoadProfiles()
        {
            InitializeBaseRegistryKey(false);

            if (HKCUProfilesKey == null)
            {
                LoadDefaultPowerProfiles();
                saveChanges(false);
            }
            else
            {
                LoadPowerProfilesFromRegistry();
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the list from scratch, and needs HKCUProfilesKey to be open. Each subkey name
        /// becomes a profile name; a value that is missing or fails to parse leaves that field at
        /// the PowerProfile's initial setting.
        /// </summary>
        protected bool LoadPowerProfilesFromRegistry()
        {
            RegistryKey regKey = HKCUProfilesKey;
            _powerProfiles.Clear();

            string[] subKeyNames = regKey.GetSubKeyNames();

            foreach (string keystring in subKeyNames)
            {
                // OpenSubKey returns null if a subkey has gone since the names were listed; such
                // entries are skipped.
                RegistryKey currentProfileKey = regKey.OpenSubKey(keystring);
                if (currentProfileKey != null)
                {
                    PowerProfile p = new PowerProfile();
                    p.Name = keystring;
                    ReadBool(currentProfileKey, WLANOnKeyName, ref p.IsWLANOn);
                    ReadBool(currentProfileKey, WWANOnKeyName, ref p.IsWWANOn);
                    ReadBool(currentProfileKey, WPANOnKeyName, ref p.IsWPANOn);
                    ReadBool(currentProfileKey, GPSOnKeyName, ref p.IsGPSOn);
                    ReadBool(currentProfileKey, AeroOnKeyName, ref p.IsAeroOn);
                    ReadBool(currentProfileKey, IsDefaultKeyName, ref p.IsDefault); 
                    ReadBool(currentProfileKey, CustomProfileKeyName, ref p.CustomProfile);
                    ReadBool(currentProfileKey, ALSOnKeyName, ref p.IsALSOn);
                    ReadDouble(currentProfileKey, ConsumptionKeyName, ref p.consumption);
                    try
                    {
                        // PowerScheme is stored as a DWord, so it is cast rather than parsed. If
                        // the value is absent or the cast fails, the exception is logged and the
                        // profile keeps its initial scheme.
                        p.PowerScheme = (PowerSchemeEnum) currentProfileKey.GetValue(PowerSchemeKeyName);
                    }
                    catch (Exception ec)
                    {
                        System.Diagnostics.Debug.Write(ec.Message);
                    }
                    _powerProfiles.Add(p);
                    currentProfileKey.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Parses strings such as "True" or "false"; Boolean.Parse ignores case, which matches the
        /// bool ToString text that saveChanges writes. A missing value or a FormatException leaves
        /// value unchanged.
        /// </summary>
        private void ReadBool(RegistryKey regKey, string valueName, ref bool? value)
        {
            object o = regKey.GetValue(valueName);
            if (o != null)
            {
                try
                {
                    value = Boolean.Parse((string)o);
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Debug.Write(e.Message);
                }
            }
        }

        /// <summary>
        /// Double.Parse and the ToString in saveChanges both use the current culture, so under a
        /// comma-decimal culture "12,5" round-trips to 12.5.
        /// </summary>
        private void ReadDouble(RegistryKey regKey, string valueName, ref double value)
        {
            object o = regKey.GetValue(valueName);
            if (o != null)
            {
                try
                {
                    value = Double.Parse((string)o);
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Debug.Write(e.Message);
                }
            }
        }

        /// <summary>
        /// Adapter for non-nullable fields: the current value goes through the nullable overload,
        /// so it survives when the registry value is missing.
        /// </summary>
        private void ReadBool(RegistryKey regKey, string valueName, ref bool value)
        {
            bool? b = value;
            ReadBool(regKey, valueName, ref b);
            value = (Boolean)b;
        }

        //save profiles
        public bool saveChanges()
        {
            // Writes the profiles, then always notifies listeners.
            return saveChanges(true);
        }

        /// <summary>
        /// Replaces the saved state wholesale: it deletes the existing key tree, recreates the key
        /// and writes every in-memory profile as a fresh subkey, so removed or renamed profiles
        /// leave no old subkeys behind. It returns false only when the key cannot be created.
        /// </summary>
        public bool saveChanges(bool raiseChangedEvent)
        {
            if (HKCUProfilesKey != null)
            {
                // RegistryKey.Name is the full path, for example
                // HKEY_CURRENT_USER\Software\A\B\Profiles. Dropping everything up to the first
                // backslash gives Software\A\B\Profiles, the path relative to Registry.CurrentUser
                // that DeleteSubKeyTree expects.
                string keyString = HKCUProfilesKey.Name;
                Registry.CurrentUser.DeleteSubKeyTree(keyString.Substring(keyString.IndexOf('\\') + 1));
            }

            InitializeBaseRegistryKey(true);
            // A SecurityException left the key null: nothing can be saved.
            if (HKCUProfilesKey == null)
                return false;

            foreach (PowerProfile p in _powerProfiles)
            {
                // CreateSubKey also opens an existing subkey, so two profiles with the same name
                // share one subkey, and the later one's values overwrite the earlier.
                RegistryKey regKey = HKCUProfilesKey.CreateSubKey(p.Name);
                regKey.SetValue(WLANOnKeyName, p.IsWLANOn.ToString(), RegistryValueKind.String);
                regKey.SetValue(WWANOnKeyName, p.IsWWANOn.ToString(), RegistryValueKind.String);
                regKey.SetValue(WPANOnKeyName, p.IsWPANOn.ToString(), RegistryValueKind.String);
                regKey.SetValue(GPSOnKeyName, p.IsGPSOn.ToString(), RegistryValueKind.String);
                regKey.SetValue(AeroOnKeyName, p.IsAeroOn.ToString(), RegistryValueKind.String);
                regKey.SetValue(ALSOnKeyName, p.IsALSOn.ToString(), RegistryValueKind.String);
                regKey.SetValue(IsDefaultKeyName, p.IsDefault.ToString(), RegistryValueKind.String);
                regKey.SetValue(CustomProfileKeyName, p.CustomProfile.ToString(), RegistryValueKind.String); 
                // This value alone is a DWord, which is why loading casts it instead of parsing
                // it.
                regKey.SetValue(PowerSchemeKeyName, (Int32)p.PowerScheme, RegistryValueKind.DWord);
                regKey.SetValue(ConsumptionKeyName, p.consumption.ToString(), RegistryValueKind.String);
                regKey.Close();
            }
            if (raiseChangedEvent)
            {
                RaisePropertyChangeEvent("ProfilesChanged");
            }
            return true;
        }

        /// <summary>
        /// Raises the same notification as RaisePropertyChangeEvent, and subclasses can call it.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (_propertyChangedHandler != null)
            {
                _propertyChangedHandler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Replaces the list with five built-in profiles whose names come from localized resources;
        /// the first two get the offline suffix. None is marked default here.
        /// </summary>
        protected void LoadDefaultPowerProfiles()
        {
            _powerProfiles.Clear();

            PowerProfile presentation = new PowerProfile();

            presentation.IsWLANOn = false;
            presentation.IsWWANOn = false;
            presentation.IsWPANOn = true;
            presentation.IsGPSOn = false;
            presentation.IsAeroOn = false;
            presentation.IsALSOn = false;
            presentation.Name = Properties.Resources.PROFILE_PREDEFINED_PRESENTATION + " " +  Properties.Resources.PROFILE_OFFLINE;
            presentation.CustomProfile = false; 
            presentation.PowerScheme = PowerSchemeEnum.HPOptimized;
            _powerProfiles.Add(presentation);

            PowerProfile powerSaver = new PowerProfile();
            powerSaver.IsWLANOn = false;
            powerSaver.IsWWANOn = false;
            powerSaver.IsWPANOn = false;
            powerSaver.IsGPSOn = false;
            powerSaver.IsAeroOn = false;
            powerSaver.IsALSOn = true;
            powerSaver.Name = Properties.Resources.PROFILE_PREDEFINED_POWERSAVER + " " + Properties.Resources.PROFILE_OFFLINE;
            powerSaver.CustomProfile = false;
            powerSaver.PowerScheme = PowerSchemeEnum.MaxBattery;
            _powerProfiles.Add(powerSaver);

            PowerProfile office = new PowerProfile();
            office.IsWLANOn = true;
            office.IsWWANOn = true;
            office.IsWPANOn = true;
            office.IsGPSOn = true;
            office.IsAeroOn = true;
            office.IsALSOn = false;
            office.Name = Properties.Resources.PROFILE_PREDEFINED_OFFICE;
            office.CustomProfile = false;
            office.PowerScheme = PowerSchemeEnum.HPOptimized;
            _powerProfiles.Add(office);

            PowerProfile highPerformance = new PowerProfile();
            highPerformance.IsWLANOn = true;
            highPerformance.IsWWANOn = true;
            highPerformance.IsWPANOn = true;
            highPerformance.IsGPSOn = true;
            highPerformance.IsAeroOn = true;
            highPerformance.IsALSOn = false;
            highPerformance.CustomProfile = false;
            highPerformance.Name = Properties.Resources.PROFILE_PREDEFINED_HIGHPERFORMANCE;
            highPerformance.PowerScheme = PowerSchemeEnum.MaxPerformance;
            _powerProfiles.Add(highPerformance);

            PowerProfile mobile = new PowerProfile();
            mobile.IsWLANOn = true;
            mobile.IsWWANOn = true;
            mobile.IsWPANOn = false;
            mobile.IsGPSOn = true;
            mobile.IsAeroOn = false;
            mobile.IsALSOn = true;
            mobile.CustomProfile = false;
            mobile.Name = Properties.Resources.PROFILE_PREDEFINED_MOBILE;
            mobile.PowerScheme = PowerSchemeEnum.MaxBattery;
            _powerProfiles.Add(mobile);
        }

        /// <summary>
        /// The profile is added in memory only, with no duplicate-name check; it reaches the
        /// registry on the next saveChanges.
        /// </summary>
        public void AddProfile(PowerProfile p)
        {
            _powerProfiles.Add(p);
        }

        public void RemoveProfile(string Name)
        {
            // Removes only the first profile with that name, and an unknown name is ignored. The
            // break ends the loop right after Remove, because further enumeration of a modified
            // List would throw InvalidOperationException.
            foreach (PowerProfile p in _powerProfiles)
            {
                if (p.Name == Name)
                {
                    _powerProfiles.Remove(p);
                    break;
                }
            }
        }

        /// <summary>
        /// Renames only the first match and does not check whether NewName is already taken; the
        /// registry follows on the next saveChanges, which rewrites every subkey.
        /// </summary>
        public void RenameProfile(string OldName, string NewName)
        {
            foreach (PowerProfile p in _powerProfiles)
            {
                if (p.Name == OldName)
                {
                    p.Name = NewName;
                    break;
                }
            }
        }

        /// <summary>
        /// A linear search by exact, case-sensitive name; it returns null when no profile matches.
        /// </summary>
        public PowerProfile GetProfileByName(string profileName)
        {
            foreach (PowerProfile p in _powerProfiles)
            {
                if (p.Name == profileName)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// The flag is assigned on every profile, so the others are cleared; an unknown name leaves
        /// no default at all.
        /// </summary>
        public void MakeDefault(string profileName)
        {
            foreach (PowerProfile p in _powerProfiles)
            {
                p.IsDefault = (p.Name == profileName);
            }
        }

        /// <summary>
        /// Returns the first profile flagged default. If that profile is custom and the preferences
        /// disallow custom profiles, the result is null rather than the next profile. It also
        /// returns null when no profile is flagged.
        /// </summary>
        public PowerProfile GetDefault()
        {
            foreach (PowerProfile p in _powerProfiles)
            {
                if (p.IsDefault)
                {
                    if (p.CustomProfile == true && PreferencesData.instance().AllowCustomProfiles == false)
                        return null;
                    else
                        return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the live list itself, so changes made through it affect the manager and are
        /// written by the next saveChanges.
        /// </summary>
        public List<PowerProfile> Profiles
        {
            get
            {
                return _powerProfiles;
            }
        }

        /// <summary>
        /// If the power profile list was updated by third-party software, re-load the registry
        /// data to properly reflect the state of the power profiles. 
        /// </summary>
        /// <returns>True if reload was nessessary, false if there were no changes to find</returns>
        public bool ReloadDefault()
        {
            // A reload happens when memory holds no default, or when the registry no longer marks
            // that profile as default, for example after another program moved the flag or deleted
            // the subkey.
            var defaultProfile = _powerProfiles.FirstOrDefault(p => p.IsDefault);

            if (defaultProfile != null && IsDefaultInRegistry(defaultProfile.Name))
            {
                //all is well, no need to reload
                return false;
            }

            LoadProfiles();
            return true;
        }

        /// <summary>
        /// Reads one profile's IsDefault value straight from the registry, opening the base key
        /// first if needed. When no key can be opened, the in-memory flag is returned instead; a
        /// missing subkey counts as not default.
        /// </summary>
        private bool IsDefaultInRegistry(string profileName)
        {
            if (HKCUProfilesKey == null)
            {
                InitializeBaseRegistryKey(false);
            }

            if (HKCUProfilesKey == null)
            {
                return GetProfileByName(profileName).IsDefault;
            }

            // The using block disposes the subkey handle on every return path.
            using (var regKey = HKCUProfilesKey.OpenSubKey(profileName))
            {
                if (regKey == null)
                {
                    return false;
                }

                var isDefault = false;
                ReadBool(regKey, IsDefaultKeyName, ref isDefault);
                return isDefault;
            }
        }
    }
}
