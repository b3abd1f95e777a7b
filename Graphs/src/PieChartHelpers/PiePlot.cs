using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Graphs.PieChartHelpers
{
    /// <summary>
    /// Draws one slice per item of the DataContext collection, clockwise from the top. Each
    /// item's value and brush are read from the properties named by the PlottedProperty and
    /// PlottedColorProperty it inherits from PieChartLayout.
    /// </summary>
    public class PiePlot : FrameworkElement
    {
        public PiePlot()
        {
            // PieChart sets its collection as DataContext after the layout is built, and then
            // adds and clears items, so every change of the collection redraws.
            DataContextChanged += (sender, e) =>
            {
                var items = e.NewValue as INotifyCollectionChanged;
                if (items != null)
                {
                    items.CollectionChanged += (s, a) => InvalidateVisual();
                }
                InvalidateVisual();
            };
        }

        private static object Read(object item, string propertyName)
        {
            return item.GetType().GetProperty(propertyName).GetValue(item, null);
        }

        private static Point PointAt(Point center, double radius, double angle)
        {
            return new Point(center.X + radius*Math.Sin(angle), center.Y - radius*Math.Cos(angle));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var collection = DataContext as IEnumerable;
            if (collection == null)
            {
                return;
            }
            var items = collection.Cast<object>().ToList();
            var values = items.Select(i => Convert.ToDouble(Read(i, PieChartLayout.GetPlottedProperty(this)))).ToList();
            var total = values.Sum();
            // A zero sum has no proportions to draw; PieChart shows the no-data notice instead.
            if (total == 0)
            {
                return;
            }

            var center = new Point(RenderSize.Width/2, RenderSize.Height/2);
            var radius = Math.Min(RenderSize.Width, RenderSize.Height)/2;
            var pen = new Pen(Brushes.Gray, 0.6);
            var angle = 0.0;
            for (var i = 0; i < items.Count; ++i)
            {
                var brush = Read(items[i], PieChartLayout.GetPlottedColorProperty(this)) as Brush;
                // For example, 25 of a total of 100 sweeps a quarter turn.
                var sweep = 2*Math.PI*values[i]/total;
                if (values[i] == total)
                {
                    // An arc whose ends meet draws nothing, so a single slice is the whole circle.
                    drawingContext.DrawEllipse(brush, pen, center, radius, radius);
                }
                else
                {
                    var slice = new StreamGeometry();
                    using (var context = slice.Open())
                    {
                        context.BeginFigure(center, true, true);
                        context.LineTo(PointAt(center, radius, angle), true, false);
                        context.ArcTo(PointAt(center, radius, angle + sweep), new Size(radius, radius), 0,
                                      sweep > Math.PI, SweepDirection.Clockwise, true, false);
                    }
                    drawingContext.DrawGeometry(brush, pen, slice);
                }
                angle += sweep;
            }
        }
    }
}
