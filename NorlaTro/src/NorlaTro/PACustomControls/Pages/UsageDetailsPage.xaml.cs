/*
 * Shows predicted energy cost per day, week and year and lets the user edit the preferences behind
 * it. The constructor subscribes to preference changes, which refresh the whole form, and to
 * hardware updates, which reset the predicted consumption: battery readings when off AC, PMC
 * readings when on AC. Each text box commits when it loses focus; a rejected entry shows a message
 * box and restores the stored value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyreZa;
using System.Collections.Generic;
using PAProgramAccess;
using NorlaTro.Properties;
using System.Globalization;

namespace NorlaTro.PACustomControls.Pages
{
    public partial class UsageDetailsPage : UserControl
    {
        #region construction and destruction
        
        /// <summary>
        /// Latest reading after the 1,000,000 divisor, written by both hardware handlers and read
        /// by UpdatePredictions.
        /// </summary>
        private double _predictedConsumption;
        public PreferencesData prefs;

        public UsageDetailsPage()
        {
            // Must run before UpdateUI at the end of the constructor, which writes to the named
            // controls.
            InitializeComponent();
            prefs = PreferencesData.instance();
            prefs.RegistryPropertyChanged += new Action(prefs_PrefChanged);
            App.hardwareLayer._batteries.OnValueUpdated += new Action<List<BatteryPowerInformation>>(hardwareLayer_OnBatteryPowerInfoUpdated);
            App.hardwareLayer._pmcData.OnValueUpdated += new Action<PMCData>(hardwareLayer_OnPMCDataUpdated);
            UpdateUI();
        }

        #endregion

        void hardwareLayer_OnBatteryPowerInfoUpdated(List<BatteryPowerInformation> batteries)
        {
            if(!App.hardwareLayer.OnAC)
            {
                _predictedConsumption = 0;
                foreach (BatteryPowerInformation bpi in batteries)
                    _predictedConsumption += ((double)bpi.ConsumptionRate / 1000000) * -1;
                UpdatePredictions();
            }
        }

        void hardwareLayer_OnPMCDataUpdated(PMCData pmcData)
        {
            if (App.hardwareLayer.OnAC)
            {
                _predictedConsumption = pmcData.GetMilliWatts(App.hardwareLayer._pmcCalibration.Get()) / 1000000.0;
                // NaN or infinite readings are replaced by zero so the labels never show them.
                if (Double.IsNaN(_predictedConsumption) || Double.IsInfinity(_predictedConsumption))
                    _predictedConsumption = 0;
                UpdatePredictions();
            }
        }

        /// <summary>
        /// Update form when the preferences change
        /// </summary>
        void prefs_PrefChanged()
        {
            UpdateUI();
        }

        /// <summary>
        /// Validates that input is a double greater than or equal to min
        /// </summary>
        private bool ValidateDouble(string input, double min)
        {
            double v;
            bool valid;
            
            try
            {
                v = Convert.ToDouble(input);
                valid = (v >= min);
            }
            catch
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Determines whether a string is numeric or not
        /// </summary>
        /// <param name="s">String to test</param>
        /// <returns>True if numeric, false otherwise</returns>
        private bool IsNumeric(string s)
        {
            // int.Parse rejects decimals and values outside the int range, so "12.5" is not
            // numeric.
            try
            {
                int.Parse(s);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshes the form from the preferences.
        /// </summary>
        public void UpdateUI()
        {
            UpdatePredictions();
            if(prefs.CarbonUnit == CarbonUnitPreferenceItem.CarbonUnit.kg)
                unitsCarbonItem.Content = NorlaTro.Properties.Resources.USAGE_DETAILS_CARBON_KG;
            else
                unitsCarbonItem.Content = NorlaTro.Properties.Resources.USAGE_DETAILS_CARBON;
            
            unitsCurrency.Content = String.Format(NorlaTro.Properties.Resources.USAGE_DETAILS_DOLLARS, App.CurrentRegion.CurrencyNativeName, CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol);
            unitsPowerItem.Content = NorlaTro.Properties.Resources.USAGE_DETAILS_POWER;

            unitsComboBox.SelectedIndex = prefs.UsageUnits;

            // Focused boxes are skipped so a preference change does not overwrite what the user is
            // typing.
            if (!UsageDetailsCostkWhTextBox.IsKeyboardFocused)
                UsageDetailsCostkWhTextBox.Text = prefs.CostPerkWh.ToString();
            if (!UsageDetailsHoursPerDayTextBox.IsKeyboardFocused)
                UsageDetailsHoursPerDayTextBox.Text = prefs.HoursPerDay.ToString();
            if (!UsageDetailsDaysPerWeekTextBox.IsKeyboardFocused)
                UsageDetailsDaysPerWeekTextBox.Text = prefs.DaysPerWeek.ToString();
            if (!UsageDetailsWeeksPerYearTextBox.IsKeyboardFocused)
                UsageDetailsWeeksPerYearTextBox.Text = prefs.WeeksPerYear.ToString();

            // Preferences that are not user controlled stay visible but cannot be edited.
            UsageDetailsCostkWhTextBox.IsEnabled = prefs.CostPerkWh.IsUserControlled;
            UsageDetailsHoursPerDayTextBox.IsEnabled = prefs.HoursPerDay.IsUserControlled;
            UsageDetailsDaysPerWeekTextBox.IsEnabled = prefs.DaysPerWeek.IsUserControlled;
            UsageDetailsWeeksPerYearTextBox.IsEnabled = prefs.WeeksPerYear.IsUserControlled;
        }

        private void UpdatePredictions()
        {
            string format;
            double unitsPerKWh;
            prefs.GetPowerUsageFormat(out format, out unitsPerKWh);
            // Daily cost is consumption times HoursPerDay times unitsPerKWh, rounded to two
            // decimals and clamped at zero; week and year build on the rounded value. Example:
            // 0.05, 8 hours and 0.12 give 0.048, shown as 0.05; with 5 days that is 0.25 per week,
            // and with 52 weeks 13 per year.
            double costPerDay = Math.Max(0, Math.Round(_predictedConsumption * prefs.HoursPerDay * unitsPerKWh, 2));
            double costPerWeek = costPerDay * prefs.DaysPerWeek;
            double costPerYear = costPerWeek * prefs.WeeksPerYear;

            UsageDetailsCostPerDayValueLabel.Content = String.Format(format, costPerDay);
            UsageDetailsCostPerWeekValueLabel.Content = String.Format(format, costPerWeek);
            UsageDetailsCostPerYearValueLabel.Content = String.Format(format, costPerYear);
        }

        /// <summary>
        /// Accepts any number of at least zero; otherwise shows errorMsg and puts the stored value
        /// back.
        /// </summary>
        private void UpdateDoubleSetting(object ctrl, DoublePreferenceItem orig, Action<double> setPref, string errorMsg)
        {
            var textbox = (TextBox)ctrl;

            if (ValidateDouble(textbox.Text, 0))
                setPref(Convert.ToDouble(textbox.Text));
            else
            {
                BadValueMessage(errorMsg);
                textbox.Text = orig.ToString();
            }
        }

        /// <summary>
        /// Accepts whole numbers from min to max inclusive, otherwise shows errorMsg and restores
        /// the stored value. Convert.ToInt32 only parses text that IsNumeric already accepted.
        /// </summary>
        private void UpdateIntSetting(object ctrl, int min, int max, IntPreferenceItem orig, Action<int> setPref, string errorMsg)
        {
            var textbox = (TextBox)ctrl;

            if (IsNumeric(textbox.Text))
            {
                int val = Convert.ToInt32(textbox.Text);
                if (val >= min && val <= max)
                {
                    setPref(val);
                    return;
                }
            }

            BadValueMessage(errorMsg);
            textbox.Text = orig.ToString();
        }

        #region Event Handlers

        private void UsageDetailsCostkWhTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateDoubleSetting(sender, prefs.CostPerkWh, v => prefs.CostPerkWh.Value = v, NorlaTro.Properties.Resources.USAGE_DETAILS_INVALID_COSTPERKWH);
        }

        private void UsageDetailsHoursPerDayTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Allowed ranges: 1–24 hours per day, 1–7 days per week, 1–52 weeks per year.
            UpdateIntSetting(sender, 1, 24, prefs.HoursPerDay, v => prefs.HoursPerDay.Value = v, NorlaTro.Properties.Resources.USAGE_DETAILS_INVALID_HOURSPERDAY);
        }

        private void UsageDetailsDaysPerWeekTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateIntSetting(sender, 1, 7, prefs.DaysPerWeek, v => prefs.DaysPerWeek.Value = v, NorlaTro.Properties.Resources.USAGE_DETAILS_INVALID_DAYSPERWEEK);
        }

        private void UsageDetailsWeeksPerYearTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateIntSetting(sender, 1, 52, prefs.WeeksPerYear, v => prefs.WeeksPerYear.Value = v, NorlaTro.Properties.Resources.USAGE_DETAILS_INVALID_WEEKSPERYEAR);
        }

        #endregion

        #region Utility functions

        /// <summary>
        /// Shows an error message dialog with the passed message
        /// </summary>
        /// <param name="msg">The message to be displayed by the dialog</param>
        private void BadValueMessage(String msg)
        {
            // The dialog is modal, centred on the main window, and the text box is restored only
            // after it closes.
            var messageBox = new PAMessageBox();
            messageBox.Owner = Application.Current.MainWindow;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBox.SetMessage(msg);
            messageBox.ShowDialog();
        }

        private void unitsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // prefs is assigned only after InitializeComponent, so a selection event raised during
            // initialization finds it null and is ignored.
            if (prefs == null)
                return;
            prefs.UsageUnits.Value = unitsComboBox.SelectedIndex;
        }

        #endregion
    }
}
