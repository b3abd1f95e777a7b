/*
 * Draws a vertical bar chart with value-axis labels and a legend from a list of data items.
 * Setting DataItems or resizing the bar area calls Plot, which rebuilds every bar from scratch.
 * Plot scales heights to the largest non-header value, labels zero, half and maximum, adds one
 * column per non-header item and refills the legend with all items. Each bar is a clipped grid
 * holding a coloured rectangle and two translucent white overlays for shine. Clicking a bar
 * selects the legend entry at that item's index.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Graphs.BarGraphHelpers;

namespace Graphs
{
    public partial class BarGraph : UserControl
    {
        #region Constructor
        public BarGraph()
        {
            InitializeComponent();
            // Bar widths and heights come from barsGrid's actual size, so every resize redraws.
            barsGrid.SizeChanged += delegate { Plot(); };
        }
        #endregion // Constructor

        #region Public Fields
        public delegate string ValueFormatterMethod(double value);
        /// <summary>
        /// Optional; when null, values are shown with double.ToString.
        /// </summary>
        public ValueFormatterMethod ValueFormatter;

        /// <summary>
        /// Header items get no bar and never count toward the maximum, but they still appear in the
        /// legend.
        /// </summary>
        public class DataItem
        {
            public readonly bool IsHeader;
            public readonly string ShortName;
            public readonly string LongName;
            public readonly string NameToolTip;
            public readonly double Value;
            public readonly string ValueToolTip;
            public readonly Brush Color;

            public DataItem(bool isHeader, string shortName, string longName, string nameToolTip,
                            double value, string valueToolTip, Brush color)
            {
                IsHeader = isHeader;
                ShortName = shortName;
                LongName = longName;
                NameToolTip = nameToolTip;
                Value = value;
                ValueToolTip = valueToolTip;
                Color = color;
            }
        }

        /// <summary>
        /// Reporting a zero desired size keeps the oversized overlay shapes from enlarging the
        /// bar's column, so the bar's size comes only from its Height, margins and column.
        /// </summary>
        private class NoSizePreferenceGrid : Grid
        {
            protected override Size MeasureOverride(Size constraint)
            {
                return new Size(0, 0);
            }
        }
        #endregion // Public Fields

        #region Public Properties
        private ReadOnlyCollection<DataItem> _dataItems = new ReadOnlyCollection<DataItem>(new System.Collections.Generic.List<DataItem>());

        /// <summary>
        /// Write-only; assigning replaces the whole list and redraws at once.
        /// </summary>
        public ReadOnlyCollection<DataItem> DataItems
        {
           set
            {
                _dataItems = value;
                Plot();
            }
        }

        public string NoDataWarning
        {
            set { noDataTextBlock.Text = value; }
        }
        #endregion // Public Properties

        #region Private Methods

        private string FormatValue(double value)
        {
            if (ValueFormatter != null)
            {
                return ValueFormatter(value);
            }
            return value.ToString();
        }

        private void Plot()
        {
            // Headers contribute 0, so a list of only headers gives a maximum of 0, as does an
            // empty list.
            var maxValue = _dataItems.Count > 0 ? _dataItems.Max(i => i.IsHeader ? 0 : i.Value) : 0;

            zeroLabel.Content = FormatValue(0);
            middleLabel.Content = FormatValue(maxValue / 2);
            maxLabel.Content = FormatValue(maxValue);

            
            // Both are cleared because each Plot adds a fresh column and bar for every non-header
            // item.
            barsGrid.ColumnDefinitions.Clear();
            barsGrid.Children.Clear();

            // barIndex counts only drawn bars and picks the column, while i stays the position in
            // the full list so the colour, tooltip and legend index match the item.
            var barIndex = 0;
            for (var i = 0; i < _dataItems.Count; ++i)
            {
                if (_dataItems[i].IsHeader)
                {
                    continue;
                }

                CreateBar(maxValue, barIndex, i, String.Format("{0} ({1})", _dataItems[i].LongName,
                                                                            FormatValue(_dataItems[i].Value)));
                ++barIndex;
            }

            UpdateLegend();

            // The sum covers headers too, so the warning hides whenever the values of all items,
            // headers included, sum to anything but zero.
            noDataTextBlock.Visibility = _dataItems.Sum(i => i.Value) == 0 ? Visibility.Visible : Visibility.Hidden;
        }

        private void UpdateLegend()
        {
            legend.ClearItems();

            foreach (var dataItem in _dataItems)
            {
                legend.AddItem(new Legend.DataItem(dataItem.IsHeader, dataItem.Color, dataItem.ShortName,
                                                    dataItem.NameToolTip, FormatValue(dataItem.Value), dataItem.ValueToolTip));
            }
        }

        private void CreateBar(double maxValue, int barIndex, int i, string toolTip)
        {
            var bar = new NoSizePreferenceGrid { ClipToBounds = true };
            // Example: an ActualWidth of 400 with four non-header items gives 100 per column, and
            // the 10 margins on each side leave an 80-wide bar.
            var barWidth = barsGrid.ActualWidth/_dataItems.Count(di => !di.IsHeader);
            bar.VerticalAlignment = VerticalAlignment.Bottom;
            bar.Margin = new Thickness(0.1*barWidth, 0, 0.1*barWidth, 0);
            // Height scales to the tallest bar: with ActualHeight 200, value 5 and maximum 10, the
            // bar is 100 high.
            bar.Height = barsGrid.ActualHeight*_dataItems[i].Value/maxValue;
            Grid.SetColumn(bar, barIndex);

            CreateRectangle(bar, i, toolTip);
            CreateHighLight(bar, 0.8*barWidth);
            CreateDiffuseLight(bar, 0.8*barWidth, bar.Height);

            barsGrid.ColumnDefinitions.Add(new ColumnDefinition());
            barsGrid.Children.Add(bar);
        }

        private void CreateRectangle(Grid bar, int i, string toolTip)
        {
            var rectangle = new Rectangle();
            // Tag keeps the index into the full list, which matches the legend's order because
            // UpdateLegend adds every item, headers included.
            rectangle.Tag = i;
            rectangle.Stroke = Brushes.Gray;
            rectangle.StrokeThickness = 0.6;
            rectangle.Fill = _dataItems[i].Color;
            rectangle.ToolTip = toolTip;
            rectangle.MouseUp += (sender, args) => legend.SelectItem((int) rectangle.Tag);
            bar.Children.Add(rectangle);
        }

        private void CreateHighLight(Grid bar, double barWidth)
        {
            var highLight = new Ellipse();
            highLight.HorizontalAlignment = HorizontalAlignment.Center;
            highLight.VerticalAlignment = VerticalAlignment.Top;
            // The circle's centre sits on the bar's top edge and its diameter is 1.5 times the bar
            // width, so ClipToBounds on the bar leaves only its lower half as a curved sheen.
            highLight.Margin = new Thickness(0, -0.75*barWidth, 0, 0);
            highLight.Width = 1.5*barWidth;
            highLight.Height = 1.5*barWidth;
            highLight.IsHitTestVisible = false;
            highLight.Stroke = Brushes.Transparent;
            highLight.Fill = new SolidColorBrush(Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF));
            bar.Children.Add(highLight);
        }

        private void CreateDiffuseLight(Grid bar, double barWidth, double barHeight)
        {
            var diffuseLight = new Rectangle();
            diffuseLight.HorizontalAlignment = HorizontalAlignment.Center;
            diffuseLight.VerticalAlignment = VerticalAlignment.Top;
            diffuseLight.Margin = new Thickness(0,-0.75*barWidth,0,0);
            // The square grows with the bar height so the glow covers the whole bar below the
            // shifted top.
            diffuseLight.Width = 1.5*barWidth + barHeight;
            diffuseLight.Height = 1.5*barWidth + barHeight;
            diffuseLight.IsHitTestVisible = false;
            // With width 80 and height 150 the square is 270, so fractionY is 90/270 ≈ 0.33. The
            // origin lies 90 down from the square's top, which is 30 below the bar's top.
            var fractionY = barWidth*1.125/diffuseLight.Height;
            var brush = new RadialGradientBrush();
            brush.GradientOrigin = new Point(0.5, fractionY);
            brush.Center = new Point(0.5, 0.5);
            brush.RadiusX = 0.5;
            // In the example RadiusY is about 0.67, and the middle stop at 2*fractionY also falls
            // near 0.67 of the way from the origin to the gradient's edge.
            brush.RadiusY = 1 - fractionY;
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF), 0));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0x10, 0xFF, 0xFF, 0xFF), 2*fractionY));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0x01, 0xFF, 0xFF, 0xFF), 1));
            diffuseLight.Fill = brush;
            bar.Children.Add(diffuseLight);
        }
        #endregion // Private Methods
    }
}
