/*
 * Holds calibration entries, each an immutable gain, offset and time stamp. The list starts empty
 * and is filled in place through Entries, since only the property setter is private.
 */
using System;
using System.Collections.Generic;

namespace HistoricalDataFile {
    /// <summary>
    ///     The calibrations sent to the power meter, oldest first
    /// </summary>
    public class CalibrationDataTable {
        public CalibrationDataTable() {
            Entries = new List<Entry>();
        }

        public List<Entry> Entries { get; private set; }

        public class Entry {
            public Entry(double gain, double offset, DateTime timeStamp) {
                Gain = gain;
                Offset = offset;
                TimeStamp = timeStamp;
            }

            public double Gain { get; private set; }
            public double Offset { get; private set; }
            public DateTime TimeStamp { get; private set; }
        }
    }
}
