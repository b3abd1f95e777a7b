/*
 * Hosts a pie chart whose items live in an observable collection set as the control's DataContext,
 * so the bound markup follows each add and clear. Callers build the chart through clearItems and
 * addItem, and each call also updates the plotter's no-data warning.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media;
using Graphs.PieChartHelpers;

namespace Graphs
{
    /// <summary>
    /// Interaction logic for PieChart.xaml
    /// </summary>
    public partial class PieChart : UserControl
    {
        ObservableCollection<DataItem> _items;

        public PieChart()
        {
            InitializeComponent();
            _items = new ObservableCollection<DataItem>();
            DataContext = _items;
        }

        public void clearItems()
        {
            _items.Clear();
            // An emptied chart always shows the warning.
            piePlotter.ShowNoDataWarning = true;
        }

        public void addItem(bool itemIsHeader, string itemShortName, string itemLongName, 
                                string itemNameToolTip, double itemVal, string itemValString, 
                                string itemValToolTip, Brush color)
        {
            _items.Add(new DataItem()
                           {
                               ItemIsHeader = itemIsHeader,
                               ItemShortName = itemShortName,
                               ItemLongName = itemLongName,
                               ItemNameToolTip = itemNameToolTip,
                               ItemValue = itemVal,
                               ItemValueString = itemValString,
                               ItemValueToolTip = itemValToolTip,
                               ItemColor = color
                           });

            // Header values count in the sum, so the warning stays only while the values of all
            // items, headers included, sum to zero.
            piePlotter.ShowNoDataWarning = _items.Sum(i => i.ItemValue) == 0;
        }

        public string NoDataWarning
        {
            // Only forwards the text; whether it shows is decided by clearItems and addItem.
            set { piePlotter.NoDataWarning = value; }
        }
    }
}
