using System;
using System.Windows;
using System.Windows.Controls;

namespace NorlaTro
{
    /// <summary>
    /// Utility dialog to manage profiles
    /// </summary>
    public partial class ManageProfilesDialog : Window
    {
        private PowerProfileManager powerProfileManager;
        private String selectedProfileName;

        public ManageProfilesDialog()
        {
            powerProfileManager = PowerProfileManager.instance();
            InitializeComponent();
        }

        /// <summary>
        /// Disables the owner, populates the profile list, calls the base, then returns
        /// its DialogResult.
        /// </summary>
        public new bool? ShowDialog()
        {
            // Owner is disabled here and enabled again in OnClosed, so the two must stay paired.
            if (Owner != null)
                Owner.IsEnabled = false;

            // populate list of profiles
            ProfilesStackPanel.Children.Clear();
            foreach (var profile in powerProfileManager.Profiles)
            {
                // Only custom profiles are listed, so only those can be selected for deletion.
                if (profile.CustomProfile)
                {
                    var radioButton = new RadioButton();
                    radioButton.Margin = new Thickness(0, 0, 0, 7);
                    radioButton.Style = (Style)FindResource("DSListLabel");
                    radioButton.Content = profile.Name;
                    radioButton.Click += new RoutedEventHandler(profileRadioButton_Click);
                    ProfilesStackPanel.Children.Add(radioButton);
                }
            }

            // Delete stays disabled until a radio button click sets selectedProfileName.
            DeleteButton.IsEnabled = false;

            return base.ShowDialog();
        }

        /// <summary>
        /// Enable the owner on exit
        /// </summary>
        /// <param name="e">nothing</param>
        protected override void OnClosed(EventArgs e)
        {
            if (Owner != null)
                Owner.IsEnabled = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// Event function for clicking profile radio buttons
        /// Activates the delete button and remembers the selected profile
        /// </summary>
        /// <param name="sender">radiobutton which was clicked</param>
        /// <param name="e">nothing</param>
        private void profileRadioButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteButton.IsEnabled = true;
            // The profile is found by its displayed name, so profile names are assumed to be
            // unique.
            selectedProfileName = ((RadioButton)sender).Content.ToString();
        }

        /// <summary>
        /// Event function for clicking deletebutton
        /// Removes profile, save changes, and close the form
        /// </summary>
        /// <param name="sender">button who triggered the event</param>
        /// <param name="e">nothing</param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            powerProfileManager.RemoveProfile(selectedProfileName);
            // The removal is saved right away. The dialog then closes, so only one profile is
            // removed per opening.
            powerProfileManager.saveChanges();
            Close();
        }

        public static void Show(Window owner)
        {
            var dialog = new ManageProfilesDialog{Owner= owner};
            dialog.ShowDialog();

        }
    }
}
