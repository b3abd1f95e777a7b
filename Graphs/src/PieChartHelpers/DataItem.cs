/*
 * Holds one pie slice or legend row: short and long names, tooltips, a numeric value and its
 * display string, and a color, each raising PropertyChanged when set. Background, DataVisibility
 * and HeaderVisibility have no setters and are computed from ItemIsHeader, so the ItemIsHeader
 * setter is the only place that announces them. The type has no access modifier and is therefore
 * internal to its assembly.
 */
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace Graphs.PieChartHelpers
{
    /// <summary>
    /// The DataItem class is a DataContext class used to 
    /// decouple the elements defined in a PieChart from the Data
    /// they are supposed to display. 
    /// </summary>
    class DataItem : INotifyPropertyChanged
    {
        private bool _itemIsHeader;
        public bool ItemIsHeader
        {
            get { return _itemIsHeader; }
            set
            {
                _itemIsHeader = value;

                // Raise property change events
                RaisePropertyChangeEvent("ItemIsHeader");
                // The three derived properties are notified along with ItemIsHeader; without these
                // extra notifications, a row switched between header and data would keep showing
                // its old background and visibility.
                RaisePropertyChangeEvent("Background");
                RaisePropertyChangeEvent("DataVisibility");
                RaisePropertyChangeEvent("HeaderVisibility");
            }
        }

        private string _itemShortName;
        public string ItemShortName
        {
            get { return _itemShortName; }
            set
            {
                _itemShortName = value;
                RaisePropertyChangeEvent("ItemShortName");
            }
        }

        private string _itemLongName;
        public string ItemLongName
        {
            get { return _itemLongName; }
            set
            {
                _itemLongName = value;
                RaisePropertyChangeEvent("ItemLongName");
            }
        }

        private string _itemNameToolTip;
        public string ItemNameToolTip
        {
            get { return _itemNameToolTip; }
            set
            {
                _itemNameToolTip = value;
                RaisePropertyChangeEvent("ItemNameToolTip");
            }
        }
        
        private double _itemValue;
        public double ItemValue
        {
            get { return _itemValue; }
            set
            {
                _itemValue = value;
                RaisePropertyChangeEvent("ItemValue");
            }
        }

        /// <summary>
        /// ItemValue and ItemValueString are stored independently, and neither setter touches the
        /// other, so changing the number leaves the displayed string as it was.
        /// </summary>
        private string _itemValueString;
        public string ItemValueString
        {
            get { return _itemValueString; }
            set
            {
                _itemValueString = value;
                RaisePropertyChangeEvent("ItemValueString");
            }
        }

        private string _itemValueToolTip;
        public string ItemValueToolTip
        {
            get { return _itemValueToolTip; }
            set
            {
                _itemValueToolTip = value;
                RaisePropertyChangeEvent("ItemValueToolTip");
            }
        }

        private Brush _color;
        public Brush ItemColor 
        { 
            get { return _color; }
            set
            {
                _color = value;
                RaisePropertyChangeEvent("ItemColor");
            }
        }

        #region Derived Properties

        public Brush Background
        {
            get
            {
                if (!ItemIsHeader)
                {
                    // A new light gray brush with RGB 235, 235, 235 is created on every read,
                    // while a header row gets null and so has no background of its own.
                    return new SolidColorBrush(Color.FromRgb(235, 235, 235));
                }
                else
                {
                    return null;
                }
            }
        }

        public Visibility DataVisibility
        {
            get
            {
                // DataVisibility and HeaderVisibility are always opposite: a data row shows its
                // data parts and collapses its header parts, and a header row does the reverse.
                // Collapsed removes the element from layout rather than only hiding it.
                if (!ItemIsHeader)
                {
                    return Visibility.Visible;
                }
                else
                {
                   return Visibility.Collapsed;
                }
            }
        }

        public Visibility HeaderVisibility
        {
            get
            {
                if (!ItemIsHeader)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is subscribed, and the name passed must match a property
        /// name exactly for a binding to react.
        /// </summary>
        private void RaisePropertyChangeEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
