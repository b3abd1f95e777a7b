using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace NorlaTro
{
	/// <summary>
	///  Interaction logic for SaveProfileDialog.xaml
	/// </summary>
	public partial class SaveProfileDialog :  Window
	{
		#region Constructors
		public SaveProfileDialog()
		{
			_powerProfileManager = PowerProfileManager.instance();
			// The manager is fetched before InitializeComponent, so it already exists when Loaded
			// and other handlers run.
			InitializeComponent();
		}
		#endregion Constructors

		#region Methods
		/// <summary>
		/// Hides Window.ShowDialog, so the owner disabling and list filling run only when called
		/// through this type.
		/// </summary>
		public new bool? ShowDialog()
		{
			// Update for LUA issue, on Owner it probably doesdn't have rights to do this
			// so Owner.IsEnabled = false for any owner (power assistant) windows shoudn't work 
			if (Owner != null)
			{
				// Re-enabled in OnClosed; both must stay paired or the owner stays disabled.
				Owner.IsEnabled = false;
			}

			// Only custom profiles are offered, so built-in names can be typed but not picked.
			ProfileNameComboBox.Items.Clear();

			foreach (PowerProfile profile in _powerProfileManager.Profiles)
			{
				if (profile.CustomProfile)
				{
					ProfileNameComboBox.Items.Add(profile.Name);
				}
			}

			return base.ShowDialog();
		}

		protected override void OnClosed(System.EventArgs e)
		{
			if (Owner != null)
			{
				Owner.IsEnabled = true;
			}
			base.OnClosed(e);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ProfileNameComboBox.Focus();
		}

		private void ProfileNameComboBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// Editable ComboBox exposes no MaxLength, so the inner TextBox is reached through its
			// automation peer to cap names at 50 characters.
			ComboBoxAutomationPeer peer= new ComboBoxAutomationPeer(ProfileNameComboBox);
			List<AutomationPeer> children = peer.GetChildren();
			if ((children != null && children.Count > 0) &&
				(children[0] is TextBoxAutomationPeer))
			{
				((TextBox)((TextBoxAutomationPeer)children[0]).Owner).MaxLength = 50;
			}
		
		}


		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// Trimming happens before validation, so whitespace-only names count as empty.
			_powerProfile.Name = ProfileNameComboBox.Text.Trim();
			_powerProfile.CustomProfile = true;
			if (string.IsNullOrEmpty(_powerProfile.Name))
			{
				PAMessageBox.Show(this, Properties.Resources.PROFILE_UI_EMPTY_NAME);
			}
			else if (_powerProfile.Name.Contains("\\"))
			{
				PAMessageBox.Show(this, Properties.Resources.PROFILE_UI_BACKSLASH_IN_NAME);
			}
			else
			{
				List<PowerProfile> profileList = _powerProfileManager.Profiles;

				//Check if profile with given name already exists
				for (int i = 0; i < profileList.Count; i++)
				{
					// Names differing only by case count as duplicates.
					if (string.Equals(profileList[i].Name, _powerProfile.Name, System.StringComparison.InvariantCultureIgnoreCase)) //Perform a case insensitive comparision
					{
						//If given profile name corresponds to one of the custom profiles, prompt the user about profile overwrite
						if (profileList[i].CustomProfile)
						{
							if (PAConfirmMessageBox.Show(this, Properties.Resources.PROFILE_UI_CONFIRM_OVERWRITE))
							{
								// Replaces by index, which relies on Profiles returning the
								// manager's live list.
								_powerProfileManager.Profiles[i] = _powerProfile;
								_settingsPage.SelectedProfileName = _powerProfile.Name;
								_powerProfileManager.saveChanges();
								Close();
							}
						}
						//Else show message that the given profile name is in use
						else
						{
							PAMessageBox.Show(this, Properties.Resources.PROFILE_UI_ERROR_OVERWRITE_PREDEFINED);
						}
						// Returns on the first name match, even when the overwrite is declined,
						// keeping the dialog open.
						return;
					}
				}
				//Profile with give name was not found, add it to profile list
				if (profileList.Count < 9)
				{
					_powerProfileManager.AddProfile(_powerProfile);
					_settingsPage.SelectedProfileName = _powerProfile.Name;
					_powerProfileManager.saveChanges();
					Close();
				}
				else //If condition validates if the user tries to add more than max number of profiles
				{
					PAMessageBox.Show(this, Properties.Resources.PROFILE_UI_ERROR_TOO_MANY_PROFILES);
				}
			}
		}

		public void SetPowerProfile(PowerProfile powerProfile)
		{
			_powerProfile = powerProfile;
		}

		public void SetSettingsPage(PACustomControls.Pages.SettingsPage settingsPage)
		{
			_settingsPage = settingsPage;
		}

		/// <summary>
		/// SetPowerProfile and SetSettingsPage must run before ShowDialog; the Save handler
		/// dereferences both.
		/// </summary>
		public static void Show(Window owner, PowerProfile powerProfile, PACustomControls.Pages.SettingsPage settingsPage)
		{
			SaveProfileDialog spd = new SaveProfileDialog();
			spd.Owner = owner;
			spd.SetPowerProfile(powerProfile);
			spd.SetSettingsPage(settingsPage);
			spd.ShowDialog();
		}
		#endregion Methods

		#region Attributes
		private PowerProfileManager _powerProfileManager;
		private PowerProfile _powerProfile;
		#endregion Attributes

		private PACustomControls.Pages.SettingsPage _settingsPage;
	}
}
