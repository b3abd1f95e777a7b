using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorlaTro.PACustomControls.Pages
{
    /// <summary>
    /// Alternating row styles of a ListBox: white rows at even positions, gray at odd ones.
    /// </summary>
    public class GrayWhiteListBoxStyleSelector : StyleSelector
    {
        static readonly Style White = RowStyle(Brushes.White);
        static readonly Style Gray = RowStyle(Brushes.LightGray);

        static Style RowStyle(Brush background)
        {
            var style = new Style(typeof(ListBoxItem));
            style.Setters.Add(new Setter(Control.BackgroundProperty, background));
            return style;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var listBox = ItemsControl.ItemsControlFromItemContainer(container);
            return listBox.ItemContainerGenerator.IndexFromContainer(container) % 2 == 0 ? White : Gray;
        }
    }
}
