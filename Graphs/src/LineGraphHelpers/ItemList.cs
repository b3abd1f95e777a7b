/*
 * Holds one named, colored series of dated values for a line graph and reports each change through
 * PropertyChanged so bound views refresh. Values enter either by replacing the whole list through
 * ItemData or by appending one point at a time with AddItem, and both paths raise the "ItemData"
 * notification.
 */
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System;

namespace Graphs.LineGraphHelpers
{
    /// <summary>
    /// The ItemList class is a DataContext class used to 
    /// decouple the elements defined in a LineGraph from the Data
    /// it is supposed to display. 
    /// </summary>
    public class ItemList : INotifyPropertyChanged
    {
        private String _name;
        public String ItemName
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChangeEvent("ItemName");
            }
        }

        /// <summary>
        /// Starts as an empty list, so AddItem works on a new instance before ItemData is ever set.
        /// </summary>
        private List<DataItem> _items = new List<DataItem>();
        public List<DataItem> ItemData
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChangeEvent("ItemData");
            }
        }
        public void AddItem(Double Value, DateTime Date)
        {
            _items.Add(new DataItem()
            {
                ItemValue = Value,
                ItemDate = Date,
            });

            // List<T> raises no change events of its own, so announcing ItemData again is what
            // makes bindings re-read the series after an in-place append.
            RaisePropertyChangeEvent("ItemData");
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

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing while no handler is subscribed.
        /// </summary>
        private void RaisePropertyChangeEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
