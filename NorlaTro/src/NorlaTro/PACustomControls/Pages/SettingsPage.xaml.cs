using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NorlaTro.PACustomControls.Pages
{
    /// <summary>
    /// Settings page: the power profiles, saved and managed through their dialogs.
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();
            RefreshProfiles();
            PowerProfileManager.instance().PropertyChanged += delegate { RefreshProfiles(); };
        }

        public string SelectedProfileName
        {
            get
            {
                var profile = profilesComboBox.SelectedItem as PowerProfile;
                return profile == null ? null : profile.Name;
            }
            set
            {
                RefreshProfiles();
                profilesComboBox.SelectedItem = PowerProfileManager.instance().GetProfileByName(value);
            }
        }

        private void RefreshProfiles()
        {
            var selected = SelectedProfileName;
            var profiles = PowerProfileManager.instance().Profiles.ToList();
            profilesComboBox.ItemsSource = profiles;
            profilesComboBox.SelectedItem = profiles.FirstOrDefault(p => p.Name == selected) ?? PowerProfileManager.instance().GetDefault();
        }

        private void SaveProfileButton_Click(object sender, RoutedEventArgs e)
        {
            var current = profilesComboBox.SelectedItem as PowerProfile;
            var profile = new PowerProfile { CustomProfile = true };
            if (current != null)
            {
                profile.IsWLANOn = current.IsWLANOn;
                profile.IsWWANOn = current.IsWWANOn;
                profile.IsWPANOn = current.IsWPANOn;
                profile.IsGPSOn = current.IsGPSOn;
                profile.IsAeroOn = current.IsAeroOn;
                profile.PowerScheme = current.PowerScheme;
                profile.IsALSOn = current.IsALSOn;
                profile.consumption = current.consumption;
            }
            SaveProfileDialog.Show(Window.GetWindow(this), profile, this);
        }

        private void ManageProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            ManageProfilesDialog.Show(Window.GetWindow(this));
            RefreshProfiles();
        }
    }
}
