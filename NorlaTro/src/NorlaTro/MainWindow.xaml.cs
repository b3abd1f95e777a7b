using System.Diagnostics;
using System.IO;
using System.Windows;
using NorlaTro.PACustomControls.DSList;
using PAProgramAccess;

namespace NorlaTro
{
    /// <summary>
    /// The live power reading with the power schemes, and the pages in tabs.
    /// </summary>
    public partial class MainWindow : Window
    {
        public enum HelpPageEnum { About }

        static readonly PowerScheme[] Schemes = { PowerScheme.IdealProductivity, PowerScheme.BestPower, PowerScheme.BestPerformance };

        public MainWindow()
        {
            InitializeComponent();
            foreach (PowerScheme scheme in Schemes)
            {
                var item = new PowerSchemeItem { PowerSchemeName = scheme.ToString(), Tag = scheme };
                item.PowerSchemeChanged += sender => App.hardwareLayer.SetActivePowerScheme((PowerScheme)sender.Tag);
                schemesPanel.Children.Add(item);
            }
            App.hardwareLayer._powerScheme.OnValueUpdated += ShowPowerScheme;
            App.hardwareLayer._pmcData.OnValueUpdated += ShowPowerUsage;
            ShowPowerScheme(App.hardwareLayer._powerScheme.Get());
        }

        /// <summary>
        /// Opens the help file of the page, Help\&lt;page&gt;.html in the install folder.
        /// </summary>
        public void ShowHelpFile(HelpPageEnum page)
        {
            Process.Start(Path.Combine(SyreZa.Utils.InstallDir, "Help", page + ".html"));
        }

        void ShowPowerScheme(PowerScheme active)
        {
            foreach (PowerSchemeItem item in schemesPanel.Children)
                item.PowerSchemeSelected = (PowerScheme)item.Tag == active;
        }

        void ShowPowerUsage(PMCData data)
        {
            wattControl.IsAC = App.hardwareLayer.OnAC;
            wattControl.PowerUsage = (int)(data.GetMilliWatts(App.hardwareLayer._pmcCalibration.Get()) / 1000);
        }

        private void ChartsButton_Click(object sender, RoutedEventArgs e)
        {
            new ChartsContainer { Owner = this }.Show();
        }
    }
}
