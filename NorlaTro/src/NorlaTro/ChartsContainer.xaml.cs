/*
 * Window that fills a pie, a line and a bar chart with sample data when it opens and again on each
 * click of the random button. The pie and bar charts get new random values and colours on every
 * refresh. The line chart is rebuilt from the same two series each time. One shared Random
 * instance feeds every builder.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace NorlaTro
{
    public partial class ChartsContainer : Window
    {
        /// <summary>
        /// One generator shared by all builders, so values change from one refresh to the next
        /// instead of repeating.
        /// </summary>
        System.Random random = new System.Random();

        public ChartsContainer()
        {
            
            // InitializeComponent must run first because the builders use the pie, line and bar
            // elements it creates.
            InitializeComponent();
            randomPie();
            randomLine();
            randomBar();
        }

        private void RandomButton_Click(object sender, RoutedEventArgs e)
        {
            randomPie();
            randomLine();
            randomBar();
        }

        /// <summary>
        /// Builds one to five bars, since Next's upper bound is exclusive. Each bar has a height
        /// from 0 to 449 and a random colour.
        /// </summary>
        public void randomBar()
        {
            int count = random.Next(1, 6);
            List<Graphs.BarGraph.DataItem> dataItemList = new List<Graphs.BarGraph.DataItem>();

            for (int i = 0; i < count; i++)
            {
                dataItemList.Add(
                    new Graphs.BarGraph.DataItem(
                        false,
                        "Random " + (i + 1),
                        "Random " + (i + 1),
                        null,
                        random.Next(0, 450),
                        null,
                        randomBrush()));
            }

            // The chart gets a new read-only list on each call, so earlier bars are replaced
            // rather than appended to.
            bar.DataItems = dataItemList.AsReadOnly();
        }
        
        /// <summary>
        /// Clears the pie so slices do not pile up across refreshes, then adds exactly five slices
        /// valued 1 to 98, each labelled with its value.
        /// </summary>
        public void randomPie()
        {
            pie.clearItems();

            int count = 5;

            for (int i = 0; i < count; i++)
            {
                int dataPoint = random.Next(1, 99);
                pie.addItem(false, "Random Value " + i, "Random Value " + i, null, dataPoint, dataPoint.ToString(), null, randomBrush());
            }
        }

        /// <summary>
        /// Picks each RGB channel from 0 to 254 at full opacity, formats the colour as a string and
        /// parses it back into a SolidColorBrush.
        /// </summary>
        public Brush randomBrush()
        {
            System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();

            return brushConverter.ConvertFromString(Color.FromArgb(255, (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255)).ToString()) as System.Windows.Media.SolidColorBrush;
        }

        /// <summary>
        /// Clears the line chart and adds a red and a blue series of seven fixed points each, so
        /// every refresh redraws the same lines.
        /// </summary>
        public void randomLine()
        {
            line.Items.Clear();

            Graphs.LineGraphHelpers.ItemList firstSeries = new Graphs.LineGraphHelpers.ItemList()
            {
                ItemName = "Random Value 1",
                ItemColor = System.Windows.Media.Brushes.Red
            };

            Graphs.LineGraphHelpers.ItemList secondSeries = new Graphs.LineGraphHelpers.ItemList()
            {
                ItemName = "Random Value 2",
                ItemColor = System.Windows.Media.Brushes.Blue
            };

            firstSeries.AddItem(0, new DateTime(2007, 12, 23));
            firstSeries.AddItem(76, new DateTime(2008, 01, 03));
            firstSeries.AddItem(12, new DateTime(2008, 02, 11));
            firstSeries.AddItem(45, new DateTime(2008, 03, 22));
            firstSeries.AddItem(150, new DateTime(2008, 04, 08));
            firstSeries.AddItem(15, new DateTime(2008, 05, 21));
            firstSeries.AddItem(145, new DateTime(2008, 06, 30));

            secondSeries.AddItem(0, new DateTime(2007, 12, 18));
            secondSeries.AddItem(56, new DateTime(2008, 01, 13));
            secondSeries.AddItem(22, new DateTime(2008, 02, 16));
            secondSeries.AddItem(115, new DateTime(2008, 03, 12));
            secondSeries.AddItem(170, new DateTime(2008, 04, 18));
            secondSeries.AddItem(35, new DateTime(2008, 05, 11));
            secondSeries.AddItem(125, new DateTime(2008, 06, 20));

            line.addItem(firstSeries);
            line.addItem(secondSeries);
        }
    }
}
