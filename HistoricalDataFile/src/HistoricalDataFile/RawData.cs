namespace HistoricalDataFile {
    using System;

    /// <summary>
    ///     Struct containing the readings for an entire day
    /// </summary>
    public struct RawData
    {
        /// <summary>
        ///     Consructor
        /// </summary>
        /// <param name="averagePower">Average power for the day</param>
        /// <param name="chargeRate">Available charge for the day</param>
        /// <param name="sampleTime">Sample time for time of data</param>
        public RawData(uint averagePower, uint chargeRate, DateTime sampleTime) : this()
        {
            // The this() call initializes the auto-property backing fields, which a struct
            // constructor must do before assigning the properties.
            AveragePower = averagePower;
            ChargeRate = chargeRate;
            // A default RawData has zero readings and DateTime.MinValue as its sample time.
            SampleTime = sampleTime;
        }

        /// <summary>
        ///     Average power for the day
        /// </summary>
        public uint AveragePower { get; private set; }

        /// <summary>
        ///     Available charge for the day
        /// </summary>
        public uint ChargeRate { get; private set; }

        /// <summary>
        ///     Sample time for time of data
        /// </summary>
        public DateTime SampleTime { get; private set; }
    }
} // namespace HistoricalDataFile
