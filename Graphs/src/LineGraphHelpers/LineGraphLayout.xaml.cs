using System.Windows;
using System.Windows.Controls;

namespace Graphs.LineGraphHelpers
{
    /// <summary>
    /// The LineGraph's layout is defined by an xaml file called LineGraphLayout.xaml. 
    /// </summary>
    public partial class LineGraphLayout : UserControl
    {
        /// <summary>
        /// All content comes from LineGraphLayout.xaml; this class only loads it.
        /// </summary>
        public LineGraphLayout()
        {
            InitializeComponent();
        }
    }
}
