using System.Windows;
using System.Windows.Controls;
using Graphs.LineGraphHelpers;
using System.Collections.ObjectModel;

namespace Graphs
{
    /// <summary>
    /// The ItemList class is the data item container used to store the series
    /// displayed in the LineGraph. 
    /// </summary>
    public partial class LineGraph : UserControl
    {
        /// <summary>
        /// This collection becomes the DataContext in the constructor and whenever Items is set.
        /// The layout reads the series from it.
        /// </summary>
        ObservableCollection<ItemList> _items = new ObservableCollection<ItemList>();
        public LineGraph()
        {
            InitializeComponent();

            /// Assign the collection of items that are going to be used to generate the 
            /// chart to the DataContext property. This collection will be used to initialize 
            /// dynamically all the properties of the LineGraphLayout usercontrol that defines
            /// the layout of the chart.
            this.DataContext = _items;
        }

        /// <summary>
        /// Appends a series to the DataContext collection. Its change events let the layout pick up
        /// the new series. Null and duplicates are not rejected.
        /// </summary>
        public void addItem(ItemList item)
        {
            _items.Add(item);
        }

        public ObservableCollection<ItemList> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                this.DataContext = _items;
            }
        }
    }
}
