/*
 * Shows the About page with the running assembly's version and a localized help link; clicking the
 * link asks the application's main window to open its help file at the About section.
 */
using System.Reflection;
using System.Windows.Controls;
using System.Windows;

namespace NorlaTro.PACustomControls.Pages
{
    /// <summary>
    /// About Page
    /// </summary>
    public partial class HelpPage : UserControl
    {
        public HelpPage()
        {
            InitializeComponent();

            versionLabel.Content = string.Format(Properties.Resources.ABOUT_DLG_VERSION, Assembly.GetExecutingAssembly().GetName().Version.ToString());

            showHelpHyperlink.Content = Properties.Resources.HELP_PAGE_SHOW_HELP;
        }

        private void showHelpHyperlink_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).ShowHelpFile(MainWindow.HelpPageEnum.About);
        }
    }
}
