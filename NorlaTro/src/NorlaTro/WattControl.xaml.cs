/*
 * Shows power usage as a dial whose needle turns in proportion to usage over a maximum, with
 * labels for the maximum and a formatted usage text. Setting Max or PowerUsage animates the needle
 * from its current angle through UpdateNeedle. The tooltip is chosen by IsAC each time PowerUsage
 * is set, so IsAC should be set first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NorlaTro
{
    /// <summary>
    /// Interaction logic for WattControl.xaml
    /// </summary>
    public partial class WattControl : UserControl
    {
        private bool _isAC;
        private int _max;
        private int _powerUsage;

        public WattControl()
        {
            InitializeComponent();
        }

        public bool IsAC
        {
            get { return _isAC; }
            set
            {
                _isAC = value;
                // Hidden keeps the plug's layout space, where Collapsed would not.
                _plug.Visibility = _isAC ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public int Max
        {
            set
            {
                // Negative values are clamped to zero, and a zero maximum leaves the needle where
                // it is.
                if (value < 0)
                {
                    value = 0;
                }

                // Only update Needle if Max changed
                if (_max != value)
                {
                    // Old and new usage are equal here, so the animation lasts zero seconds and
                    // the needle jumps to the angle for the new maximum.
                    UpdateNeedle(value, _powerUsage, _powerUsage);
                }

                _darkMaxLabel.Content = _lightMaxLabel.Content = _max = value;
            }
        }

        public int PowerUsage
        {
            get { return _powerUsage; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                _bottomLabel.Text = String.Format(NorlaTro.Properties.Resources.SETTINGS_PAGE_POWER_USAGE,
                                                     String.Format(NorlaTro.Properties.Resources.SETTINGS_PAGE_WATTS, value));

                // Only update Needle if PowerUsage changed
                if (_powerUsage != value)
                {
                    // Runs before _powerUsage is overwritten, so the old value can set the
                    // animation length.
                    UpdateNeedle(_max, _powerUsage, value);
                }
                _powerUsage = value;

                if (IsAC)
                {
                    ToolTip = NorlaTro.Properties.Resources.SETTINGS_PAGE_POWER_USAGE_CHARGING_TOOLTIP;
                }
                else
                {
                    ToolTip = NorlaTro.Properties.Resources.SETTINGS_PAGE_POWER_USAGE_DISCHARGING_TOOLTIP;
                }
            }
        }

        private void UpdateNeedle(int max, int oldPowerUsage, int newPowerUsage)
        {
            // Zero is rejected because max divides both values below. Integer math maps 0..max to
            // -100..60 degrees: for max 100 and usage 50 the target is 50*160/100-100 = -20. The
            // duration is the change divided by max, in seconds, so going from 0 to 50 takes 0.5
            // s.
            if (max == 0)
            {
                return;
            }

            // Update the Needle angle based on PowerUsage
            _needle.RenderTransform.BeginAnimation(RotateTransform.AngleProperty,
                                               new DoubleAnimation(((RotateTransform)_needle.RenderTransform).Angle,
                                                                   ((newPowerUsage * 160 / max) - 100),
                                                                   new Duration(TimeSpan.FromSeconds
                                                                                ((double)Math.Abs(newPowerUsage - oldPowerUsage) / max))));
        }
    }
}
