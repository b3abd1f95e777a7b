/*
 * Defines the serializable values that pass between service and client. The enums cover the Aero
 * status, power scheme, simulated power source and schedule event. The classes carry the power
 * meter's capabilities, one power meter reading, and one battery's figures. Each class sets its
 * properties in its constructor and exposes only private setters. PMCData also turns its raw
 * reading into milliwatts, using a calibration when one is given.
 */
using System;

namespace PAProgramAccess
{
    [Serializable()]
    public enum AeroStatus
    {
        UNKNOWN = 0,
        Disabled,
        Enabled,
        /// <summary>
        /// ON is another name for Enabled: both hold the value 2, so a status set as ON equals
        /// Enabled.
        /// </summary>
        ON = Enabled
    }

    [Serializable()]
    public enum PowerScheme
    {
        UNKNOWN = 0,
        IdealProductivity,
        BestPower,
        BestPerformance,
        Custom,
        AC,
        DC
    }

    [Serializable()]
    public enum SimulatedPowerSource
    {
        None = 0,
        Ac,
        Battery
    }

    [Serializable()]
    public enum ScheduleEvent
    {
        UPDATE = 0
    }

    [Serializable()]
    public class PMCCapabilities
    {
        public PMCCapabilities(bool present, long sampleRate)
        {
            Present = present;
            SampleRate = sampleRate;
        }

        public bool Present { get; private set; }
        public long SampleRate { get; private set; }
    }

    [Serializable()]
    public class PMCData
    {
        public PMCData(uint rawData, int sampleCount, long sampleRate, bool calibrated, bool f10Disabled, bool travelAdapterPlugged)
        {
            RawData = rawData;
            SampleCount = sampleCount;
            SampleRate = sampleRate;
            Calibrated = calibrated;
            F10Disabled = f10Disabled;
            TravelAdapterPlugged = travelAdapterPlugged;
        }

        public uint RawData { get; private set; }
        public int SampleCount { get; private set; }
        public long SampleRate { get; private set; }
        public bool Calibrated { get; private set; }
        public bool F10Disabled { get; private set; }
        public bool TravelAdapterPlugged { get; private set; }

        /// <summary>
        /// The raw reading with the calibration (gain, offset) applied when there is one.
        /// </summary>
        public double GetMilliWatts(PMCCalibrationData calibration)
        {
            // With no calibration, or one that reports it is not calibrated, the raw reading is
            // returned unchanged as a double.
            if (calibration == null || !calibration.IsCalibrated)
                return RawData;
            // The correction is linear: a raw reading of 1000 with gain 1.5 and offset -20 gives
            // 1500 - 20 = 1480 milliwatts.
            return RawData * calibration.Gain + calibration.Offset;
        }
    }

    [Serializable()]
    public class BatteryPowerInformation
    {
        public BatteryPowerInformation(uint capacity, uint fullCapacity, int consumptionRate, int level, bool online)
        {
            Capacity = capacity;
            FullCapacity = fullCapacity;
            ConsumptionRate = consumptionRate;
            Level = level;
            Online = online;
        }

        public uint Capacity { get; private set; }
        public uint FullCapacity { get; private set; }
        /// <summary>mW; negative while discharging, positive while charging.</summary>
        public int ConsumptionRate { get; private set; }
        public int Level { get; private set; }
        public bool Online { get; private set; }
    }
}
