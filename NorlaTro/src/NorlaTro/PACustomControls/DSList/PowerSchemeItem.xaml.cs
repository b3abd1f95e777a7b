/*
 * User control for one power scheme row, with name, consumption and time-left labels and a radio
 * button. Property setters write straight into the labels. Where the radio or time changes, the
 * setters refresh both tooltips, because the time tooltip depends on whether the radio is checked.
 * A user click on the radio raises PowerSchemeChanged and then refreshes the tooltips.
 */
namespace NorlaTro.PACustomControls.DSList
{
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PowerSchemeItem.xaml
    /// </summary>
    public partial class PowerSchemeItem : UserControl
    {
        #region Property PowerSchemeConsumption

        private Nullable<double> _powerSchemeConsumption = null;
        /// <summary>
        /// Null shows a centred dash. A value is left-aligned, rounded to one decimal and placed
        /// into the resource format string, so 12.34 shows as 12.3.
        /// </summary>
        public double? PowerSchemeConsumption
        {
            get
            {
                return _powerSchemeConsumption;
            }

            set
            {
                this._powerSchemeConsumption = value;
                if(value == null)
                {
                    this.ConsumptionLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    this.ConsumptionLabel.Content = "-";
                }
                else
                {
                    this.ConsumptionLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                    this.ConsumptionLabel.Content = string.Format(Properties.Resources.MOBILITY_CENTER_POWER_USAGE_VALUE, Math.Round(value.Value, 1));
                }
            }
        }

        #endregion

        #region Property PowerSchemeName

        public string PowerSchemeName
        {
            get
            {
                // Returns the label's content as text, reflecting whatever was last assigned.
                return this.NameLabel.Content.ToString();
            }

            set
            {
                this.NameLabel.Content = value;
            }
        }

        #endregion

        #region Property PowerSchemeSelected

        /// <summary>
        /// Setting IsChecked from code does not raise the radio's Click, so PowerSchemeChanged is
        /// not fired from here. The getter reads IsChecked.Value directly.
        /// </summary>
        public bool PowerSchemeSelected
        {
            get
            {
                return EnabledRadio.IsChecked.Value;
            }

            set
            {
                EnabledRadio.IsChecked = value;
                this.RefreshRadioToolTip();
                this.RefreshTimeToolTip();
            }
        }

        #endregion

        #region Property PowerSchemeTimeLeft

        private Nullable<int> _powerSchemeTimeLeft = null;
        public int? PowerSchemeTimeLeft
        {
            get
            {
                return _powerSchemeTimeLeft;
            }
            set
            {
                // Negative times are stored as their absolute value, so -90 becomes 90.
                if (value.HasValue && value < 0)
                {
                    value = value * -1;
                }

                this._powerSchemeTimeLeft = value;
                // Null is centred like the consumption placeholder; MainUtils.TimeToString
                // receives the value, null included, and supplies the text.
                this.TimeLabel.HorizontalContentAlignment =
                    value == null
                    ? System.Windows.HorizontalAlignment.Center
                    : System.Windows.HorizontalAlignment.Left;
                TimeLabel.Content = MainUtils.TimeToString(value);
                this.RefreshRadioToolTip();
                this.RefreshTimeToolTip();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must come first because every setter touches named labels. Assigning
        /// null runs the setters, which set the initial alignment and text.
        /// </summary>
        public PowerSchemeItem()
        {
            this.InitializeComponent();
            this.PowerSchemeConsumption = null;
            this.PowerSchemeTimeLeft = null;
            this.SetupConsumptionLabelToolTip();
            this.RefreshTimeToolTip();
        }
        #endregion

        #region Events

        /// <summary>
        /// Handlers receive the item itself so they can read its properties.
        /// </summary>
        public delegate void PowerSchemeChangedEventHandler(PowerSchemeItem sender);
        public event PowerSchemeChangedEventHandler PowerSchemeChanged;

        #endregion

        #region Methods

        private void SetupConsumptionLabelToolTip()
        {
            this.ConsumptionLabel.ToolTip = Properties.Resources.DSLIST_CONSUMPTIONLABEL_TOOLTIP;
        }

        private void RefreshRadioToolTip()
        {
            MainUtils.RefreshToggleButtonToolTip(
                EnabledRadio,
                "",
                Properties.Resources.DSLIST_RADIO_CHECKED_TOOLTIP,
                Properties.Resources.DSLIST_RADIO_UNCHECKED_TOOLTIP);
        }

        /// <summary>
        /// Passes the current check state and three texts for AC, DC enabled and DC disabled;
        /// MainUtils decides which one applies.
        /// </summary>
        private void RefreshTimeToolTip()
        {
            MainUtils.RefreshTimeLabelToolTip(
                this.TimeLabel, this.EnabledRadio.IsChecked.Value,
                Properties.Resources.DSLIST_TIMELABEL_ONAC_TOOLTIP,
                Properties.Resources.DSLIST_TIMELABEL_ONDC_ENABLED_TOOLTIP,
                Properties.Resources.DSLIST_TIMELABEL_ONDC_DISABLED_TOOLTIP);
        }
        #endregion

        #region EVENT HANDLERS

        private void EnabledRadio_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The tooltips are refreshed after any listener, because a listener may change
            // what the time label means.
            if (PowerSchemeChanged != null)
            {
                PowerSchemeChanged(this);
            }
            this.RefreshRadioToolTip();
            this.RefreshTimeToolTip();
        }
        #endregion
    }
}
