using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System;

namespace Graphs.BarGraphHelpers
{
    /// <summary>
    /// This class is used to create a view of the legend to be used in the bar 
    /// chart to highlight a particular data point in the charts
    /// </summary>
    public partial class Legend : UserControl
    {
        /// <summary>
        /// The DataItem class is a container class used to hold all the information about a 
        /// colored data point that can be highlighted by the Legend. The name of this class
        /// might be confusing with the DataItem container classes used by the other charts
        /// but is totally independent.
        /// </summary>
        public class DataItem
        {
            /// <summary>
            /// All values are fixed here and the setters are private. Entries never change after
            /// construction, so they raise no change events.
            /// </summary>
            public DataItem(Boolean isHeader, Brush color, String name, String nameToolTip, String value, String valueToolTip)
            {
                IsHeader = isHeader;
                Color = color;
                Name = name;
                NameToolTip = nameToolTip;
                Value = value;
                ValueToolTip = valueToolTip;
            }

            public Boolean IsHeader
            {
                get;
                private set;
            }

            /// <summary>
            /// Same rule as the pie chart items: non-header rows get RGB 235, 235, 235 and headers
            /// get null. A new brush is created on every read.
            /// </summary>
            public Brush Background
            {
                get
                {
                    if (!IsHeader)
                    {
                        return new SolidColorBrush(System.Windows.Media.Color.FromRgb(235, 235, 235));
                    }
                    
                    return null;
                }
                
            }
            /// <summary>
            /// Always the opposite of HeaderVisibility, so a row shows either its data part or its
            /// header part.
            /// </summary>
            public Visibility DataVisibility
            {
                get
                {
                    if (!IsHeader)
                    {
                        return Visibility.Visible;
                    }

                    return Visibility.Collapsed;
                }
            }

            public Visibility HeaderVisibility
            {
                get
                {
                    if (!IsHeader)
                    {
                        return Visibility.Collapsed;
                    }

                    return Visibility.Visible;
                }
            }

            public Brush Color
            {
                get;
                private set;
            }
            public String Name
            {
                get;
                private set;
            }

            public String NameToolTip
            {
                get;
                private set;
            }

            public String Value
            {
                get;
                private set;
            }

            public String ValueToolTip
            {
                get;
                private set;
            }
        }

        public Legend()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Remove all the data displayed in the legend. The data gets removed from
        /// the listbox used to display it in the legend
        /// </summary>
        public void ClearItems()
        {
            // Works on the list box's Items collection directly. This requires that ItemsSource is
            // not used on legendListBox, because WPF rejects such edits while ItemsSource is set.
            legendListBox.Items.Clear();
        }

        /// <summary>
        /// Add the data displayed in the legend. The data gets added to
        /// the listbox used to display it in the legend. Each new datum
        /// gets appended at the end of the list of data.
        /// </summary>
        public void AddItem(DataItem dataItem)
        {
            // Display order is call order, and duplicates are kept. Header entries count as
            // positions too, which matters for the index given to SelectItem.
            legendListBox.Items.Add(dataItem);
        }

        /// <summary>
        /// Select a particular datum that will be highlighted in the legend. 
        /// If the item selected is not visible it scrolls the list until the item
        /// is fully visible. 
        /// </summary>
        /// <param name="index"> It represents the index of the item to be highlighted in the legend and displayed
        /// if not visible.</param>
        public void SelectItem(int index)
        {
            // The index is a position among all added entries, headers included.
            legendListBox.SelectedIndex = index;
            // Must run after the selection is set, because it scrolls to SelectedItem. In the
            // other order it would scroll to the previous selection.
            legendListBox.ScrollIntoView(legendListBox.SelectedItem);
        }
    }
    
}
