using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorlaTro.PACustomControls.Pages
{
    /// <summary>
    /// Forecast Page
    /// </summary>
    public partial class ForecastPage : UserControl
    {
        // Weekend and Weekday schedules
        private QuaroTec.Schedule _weekday;
        private QuaroTec.Schedule _weekend;

        // Hardware description
        private QuaroTec.SystemInfo _systemInfo;

        // Forecasted Usage
        private QuaroTec.ScheduleForecast _forecast;

        // Cost/Power/Carbon buttons
        private Image _activeButton;

        public ForecastPage()
        {
            InitializeComponent();
            // Alternating row styles are set before any items are added by onScheduleEvent below.
            _deviceList.ItemContainerStyleSelector = new GrayWhiteListBoxStyleSelector();

            // Identify the current system and their power profile
            QuaroTec.PowerUsageData data = null;
            try
            {
                data = QuaroTec.PowerUsageData.Load(SyreZa.Utils.InstallDir);
            }
            catch (System.IO.IOException) // use default
            {
            }

            // Identify always runs; Match is attempted only when the usage database loaded, and
            // its failure leaves the unmatched identification in place.
            _systemInfo = QuaroTec.SystemInfo.Identify();
            if (data != null)
            {
                try
                {
                    _systemInfo.Match(data);
                }
                catch (InvalidOperationException) // use default
                {
                }
            }

            // Register to receive update events
            PreferencesData.instance().RegistryPropertyChanged += new Action(displayForecast);
            App.hardwareLayer.OnScheduleEvent += new Action<PAProgramAccess.ScheduleEvent, object>(onScheduleEvent);
            // Runs the first forecast right away. This must happen before anything calls
            // displayForecast, which reads _forecast.
            onScheduleEvent(PAProgramAccess.ScheduleEvent.UPDATE, null);

            // Load the units preference and attach event handlers
            _costButton.Tag = (int)PreferencesData.UsageUnit.Cost;
            _powerButton.Tag = (int)PreferencesData.UsageUnit.Power;
            _carbonButton.Tag = (int)PreferencesData.UsageUnit.Carbon;
            Image[] buttons = new Image[] { _costButton, _powerButton, _carbonButton };
            int units = PreferencesData.instance().UsageUnits.Value;
            foreach (Image i in buttons)
            {
                // Only the saved unit stays at full opacity. If the value matches no tag,
                // _activeButton stays null and the first click dereferences it.
                if ((int)i.Tag == units)
                {
                    _activeButton = i;
                }
                else
                {
                    i.Opacity = 0.5;
                }
            }
        }

        #region Hardware Description Access

        // Returns the detected powerUsage profile, or maybe null
        internal QuaroTec.PowerUsageData.Usage GetPowerUsage()
        {
            return _systemInfo.GetPowerUsage();
        }

        #endregion

        #region Forecast Update
        /// <summary>
        /// Updates the forecast page, named for hysterical reasons 
        /// </summary>
        private void onScheduleEvent(PAProgramAccess.ScheduleEvent id, object info)
        {
            // Ignore events from the Scheduling UI
            if (id != PAProgramAccess.ScheduleEvent.UPDATE)
            {
                return;
            }

            // Get the current schedules
            QuaroTec.Schedule.LoadSchedules(out _weekday, out _weekend);

            // If we know what kind of machine we're running on, get the power profile
            QuaroTec.PowerUsageData.Usage powerUsage = _systemInfo.GetPowerUsage();

            // Compute the forecast
            _forecast = new QuaroTec.ScheduleForecast(powerUsage, _weekday, _weekend);

            // Display the forecast
            displayForecast();

            // Build the device list
            buildDeviceList(powerUsage);
        }

        // Updates the cost displays
        //  called by the event handlers below, and also from onScheduleEvent() above
        //  after the most recent _forecast has been successfully computed
        private void displayForecast()
        {
            string unitsFormat;
            double unitsPerKWh;
            PreferencesData.instance().GetPowerUsageFormat(out unitsFormat, out unitsPerKWh);

            // A Watt-Hour is a thousand times smaller than a KWh
            double unitsPerWattHr = unitsPerKWh / 1000.0;

            // Display the value
            _dayCostLabel.Content = string.Format(unitsFormat, _forecast.DailyUsage * unitsPerWattHr);
            _monthCostLabel.Content = string.Format(unitsFormat, _forecast.MonthlyUsage * unitsPerWattHr);
            _yearCostLabel.Content = string.Format(unitsFormat, _forecast.YearlyUsage * unitsPerWattHr);
        }
        #endregion

        #region Device List Construction
        private void buildDeviceList(QuaroTec.PowerUsageData.Usage totalUsage)
        {
            // Get the target collection
            ItemCollection items = _deviceList.Items;
            items.Clear();

            // Motherboard
            QuaroTec.PowerUsageData.Usage usage = (_systemInfo._match == null) ? null : _systemInfo._match._usage;
            // The motherboard row's share uses the matched system usage; the total comes from
            // GetPowerUsage, so the two can differ.
            items.Add(makeDeviceItem(false, 1, _systemInfo._model, usage, totalUsage));

            // Processor is sub-device of mobo
            items.Add(makeDeviceItem(true, _systemInfo._processorInfo._numSockets, _systemInfo._processorInfo._name, null, null));

            // Power supply is sub-device of mobo
            items.Add(makeDeviceItem(true, 1, "TODO: PSU", null, null));

            // Memory modules
            var dimms = from d in _systemInfo._memorySticks
                        group d by new KeyValuePair<long, int>(d._size, d._speed);
            foreach (var g in dimms)
            {
                // Get information about these modules
                var first = g.First();
                // Bytes divided by 1048576 gives MiB, e.g. 4294967296 gives 4096.
                string name = string.Format(Properties.Resources.DEVICE_LIST_MEMORY, first._size / 1048576, first._speed);
                usage = (first._match == null) ? null : first._match._usage;

                items.Add(makeDeviceItem(false, g.Count(), name, usage, totalUsage));
            }

            // Hard disks
            var disks = from hd in _systemInfo._disks
                        group hd by hd._name;
            foreach (var g in disks)
            {
                // Get information about these drives
                var first = g.First();
                // Disk size uses decimal GB, e.g. 500107862016 gives 500. The divisor 10^9 fits in
                // int.
                string name = string.Format(Properties.Resources.DEVICE_LIST_HARD_DRIVE, first._name, first._size / (1000 * 1000 * 1000));

                items.Add(makeDeviceItem(false, g.Count(), name, first.GetMatchUsage(), totalUsage));
            }

            // Graphics cards
            var gpus = from gpu in _systemInfo._graphicCards
                       group gpu by gpu._name;
            foreach (var g in gpus)
            {
                // Get information about these cards
                var first = g.First();
                usage = (first._match == null) ? null : first._match._usage;

                items.Add(makeDeviceItem(false, g.Count(), first._name, usage, totalUsage));
            }
        }

        // Makes a ListBoxItem to reflect the state of the given device, with respect
        //  to the entire system.  If either usage or total is null, then the device
        //  will not have a percentage, but instead a dash.  This is meant for
        //  sub-devices like the power supply and processors.
        DeviceListItem makeDeviceItem(bool subDevice, int count, string description,
            QuaroTec.PowerUsageData.Usage usage, QuaroTec.PowerUsageData.Usage totalUsage)
        {
            DeviceListItem item = new DeviceListItem();

            // The name string depends on if it's a sub-device or not; we only
            //  want to print a count if we have more than one
            string name = subDevice ? "    " : "";
            string num = (count == 1) ? "" : "(" + count + ") ";
            item._nameLabel.Content = name + num + description;

            // Fill in the percent power usage
            if (subDevice)
            {
                item._shareLabel.Content = "";
            }
            else if (usage == null || totalUsage == null)
            {
                item._shareLabel.Content = "-";
            }
            else
            {
                // Note that we use the Idle usage, and not the average usage; while the
                //  average is more informative of actual usage, the idle numbers from our
                //  device database are more accurate ratings
                double share = 100.0 * usage._idle * count / totalUsage._idle;
                // The cast truncates toward zero, so 19.9 shows as 19%.
                item._shareLabel.Content = (int)(share) + "%";
            }

            return item;
        }
        #endregion

        #region Event Handlers
        private void costButtons_MouseEnter(object sender, MouseEventArgs e)
        {
            Image b = sender as Image;
            b.Opacity = 1;
        }

        private void costButtons_MouseLeave(object sender, MouseEventArgs e)
        {
            Image b = sender as Image;
            if (b != _activeButton)
            {
                b.Opacity = 0.5;
            }
        }

        private void costButtons_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image b = sender as Image;
            if (b != _activeButton)
            {
                // Dims the old selection before switching; the preference is saved right away and
                // the labels are reformatted.
                _activeButton.Opacity = 0.5;
                _activeButton = b;
                _activeButton.Opacity = 1;

                PreferencesData.instance().UsageUnits.Value = (int)b.Tag;
                displayForecast();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // HACKHACK: resize the device list to grow with the page window itself
            _deviceList.MaxHeight = Math.Max(0, this.Height - 225.0);
        }
        #endregion
    }
}
