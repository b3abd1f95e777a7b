using System;

namespace Graphs.LineGraphHelpers
{
    /// <summary>
    /// One point of a LineGraph series: its value and the date it belongs to.
    /// </summary>
    public class DataItem
    {
        public Double ItemValue { get; set; }

        public DateTime ItemDate { get; set; }
    }
}
