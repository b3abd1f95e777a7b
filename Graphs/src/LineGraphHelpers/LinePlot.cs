using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Graphs.LineGraphHelpers
{
    /// <summary>
    /// Draws each ItemList of the DataContext collection as a line in its ItemColor. The date and
    /// value scales are shared by all series and span the element's size.
    /// </summary>
    public class LinePlot : FrameworkElement
    {
        public LinePlot()
        {
            // A series added to the collection, or a change of its ItemData (AddItem raises it),
            // redraws all lines, since one series can move the shared scales.
            // LineGraph.Items can replace the collection, so the old one is let go and the series
            // already in the new one are watched too.
            DataContextChanged += (sender, e) =>
            {
                var old = e.OldValue as INotifyCollectionChanged;
                if (old != null)
                {
                    old.CollectionChanged -= OnSeriesChanged;
                }
                var series = e.NewValue as INotifyCollectionChanged;
                if (series != null)
                {
                    series.CollectionChanged += OnSeriesChanged;
                    Watch((IEnumerable)series);
                }
                InvalidateVisual();
            };
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                Watch(e.NewItems);
            }
            InvalidateVisual();
        }

        private void Watch(IEnumerable allSeries)
        {
            foreach (ItemList series in allSeries)
            {
                series.PropertyChanged += (s, a) => InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var allSeries = DataContext as IEnumerable<ItemList>;
            if (allSeries == null)
            {
                return;
            }
            var points = allSeries.SelectMany(s => s.ItemData).ToList();
            if (points.Count == 0)
            {
                return;
            }

            var minDate = points.Min(p => p.ItemDate.Ticks);
            var minValue = points.Min(p => p.ItemValue);
            // A single date or value would give a zero range; 1 keeps those points on the edge.
            var dateRange = Math.Max(points.Max(p => p.ItemDate.Ticks) - minDate, 1);
            var valueRange = points.Max(p => p.ItemValue) - minValue;
            if (valueRange == 0)
            {
                valueRange = 1;
            }

            foreach (var series in allSeries.Where(s => s.ItemData.Count > 0))
            {
                // The earliest date is at the left edge and the smallest value at the bottom.
                var linePoints = series.ItemData.Select(p => new Point(
                    RenderSize.Width*(p.ItemDate.Ticks - minDate)/dateRange,
                    RenderSize.Height*(1 - (p.ItemValue - minValue)/valueRange))).ToList();
                var line = new StreamGeometry();
                using (var context = line.Open())
                {
                    context.BeginFigure(linePoints[0], false, false);
                    context.PolyLineTo(linePoints.Skip(1).ToList(), true, false);
                }
                drawingContext.DrawGeometry(null, new Pen(series.ItemColor, 2), line);
            }
        }
    }
}
