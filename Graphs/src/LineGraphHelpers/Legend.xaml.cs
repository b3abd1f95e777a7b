/*
 * Code-behind for the line graph legend; it only loads its markup.
 */
using System.Windows.Controls;

namespace Graphs.LineGraphHelpers
{
    public partial class Legend : UserControl
    {
        public Legend()
        {
            InitializeComponent();
        }
    }
}
