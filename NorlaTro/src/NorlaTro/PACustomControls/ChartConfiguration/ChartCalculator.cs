/*
 * Turns recorded power history into chart figures: time spent per power source and system state,
 * and energy summed by weekday, week or month. Each public query loads the chart range through
 * CachedHistoricalDataAccess and walks its state changes. Each sample stands for the interval from
 * the previous sample, or the state change start, to its own time, and GetLength clips that
 * interval to the requested window. Consumption results are raw sums multiplied by a
 * caller-supplied factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HistoricalDataFile;
using PAProgramAccess;

namespace NorlaTro.PACustomControls.ChartConfiguration
{
    static class ChartCalculator
    {
        /// <summary>
        /// One millionth per raw unit; the money and carbon factors below build on this value.
        /// </summary>
        public static double RawToKwh { get { return 1 / 1000000.0; } }
        public static double RawToMoney { get { return RawToKwh * PreferencesData.instance().CostPerkWh; } }
        /// <summary>
        /// Uses CarbonPerkWh, further multiplied by KilogramsPerPound when kilograms are the chosen
        /// unit.
        /// </summary>
        public static double RawToCarbon
        {
            get
            {
                PreferencesData preferences = PreferencesData.instance();
                double converter = RawToKwh * preferences.CarbonPerkWh;
                if (preferences.CarbonUnit == CarbonUnitPreferenceItem.CarbonUnit.kg)
                    converter *= preferences.KilogramsPerPound;
                return converter;
            }
        }

        /// <summary>
        /// These are fields rather than properties because AddToS0OrSx receives them by ref.
        /// </summary>
        public class SystemStateTimeInfo
        {
            public TimeSpan AcS0 = TimeSpan.Zero;
            public TimeSpan AcSx = TimeSpan.Zero;
            public TimeSpan DcS0 = TimeSpan.Zero;
            public TimeSpan DcSx = TimeSpan.Zero;
        }

        /// <summary>
        /// Consumption starts at zero, gains each state change's share, and is then scaled by the
        /// conversion multiplier.
        /// </summary>
        public class TimePeriod
        {
            public readonly DateTime Start;
            public readonly DateTime End;
            public double Consumption = 0;

            public TimePeriod(DateTime start, DateTime end)
            {
                Start = start;
                End = end;
            }
        }

        #region StateChange functions

        /// <summary>
        /// Overlap of [start1, end1] with an optional window, where a null bound leaves that side
        /// open. Example: 10:00–12:00 with window 11:00–null gives 1 hour; with window 13:00–14:00
        /// the clipped start passes the end, so the result is zero, never negative.
        /// </summary>
        public static TimeSpan GetLength(DateTime start1, DateTime end1, DateTime? start2, DateTime? end2)
        {
            var start = (start2.HasValue && start2 > start1) ? start2.Value : start1;
            var end = (end2.HasValue && end2 < end1) ? end2.Value : end1;
            return (start > end) ? TimeSpan.Zero : end - start;
        }

        public static TimeSpan GetLength(StateChange stateChange, DateTime? chartStart, DateTime? chartEnd)
        {
            // Required before the last sample is indexed below.
            if (stateChange.RawDataTable.Count == 0)
            {
                return TimeSpan.Zero;
            }

            DateTime stateChangeEndDate = stateChange.RawDataTable[stateChange.RawDataTable.Count - 1].SampleTime;
            return GetLength(stateChange.StartDate, stateChangeEndDate, chartStart, chartEnd);
        }

        /// <summary>
        /// Adds the intervals whose closing sample has a positive ChargeRate, each clipped to the
        /// window; the first interval starts at the state change start.
        /// </summary>
        public static TimeSpan GetBatteryChargingLength(StateChange stateChange, DateTime? chartStart, DateTime? chartEnd)
        {
            var ticks = TimeSpan.Zero;
            DateTime lastTime = stateChange.StartDate;
            foreach (var rawData in stateChange.RawDataTable)
            {
                if(rawData.ChargeRate > 0)
                    ticks += GetLength(lastTime, rawData.SampleTime, chartStart, chartEnd);
                lastTime = rawData.SampleTime;
            }

            return ticks;
        }

        /// <summary>
        /// Needs at least one sample. When the state change and the window do not overlap,
        /// startDate ends up after endDate, so callers check for that.
        /// </summary>
        private static void GetStartAndEndDate(StateChange stateChange, DateTime? chartStart, DateTime? chartEnd, out DateTime startDate, out DateTime endDate)
        {
            startDate = (chartStart.HasValue && chartStart > stateChange.StartDate) ? chartStart.Value : stateChange.StartDate;
            var stateChangeEndDate = stateChange.RawDataTable[stateChange.RawDataTable.Count - 1].SampleTime;
            endDate = (chartEnd.HasValue && chartEnd < stateChangeEndDate) ? chartEnd.Value : stateChangeEndDate;
        }

        /// <summary>
        /// Energy of one interval: power less charge rate, times the hours inside the window.
        /// Example: AveragePower 20000, ChargeRate 5000 and 30 minutes inside give 7500 raw units.
        /// Calibration first rescales power as power / Gain - Offset.
        /// </summary>
        private static double GetRawConsumptionImpl(DateTime rawStartDate, RawData rawData, DateTime? chartStart, DateTime? chartEnd, PMCCalibrationData calibrationData)
        {
            double adjustedAvgPower = rawData.AveragePower;
            double chargeRate = rawData.ChargeRate;
            if (calibrationData != null)
                adjustedAvgPower = adjustedAvgPower / calibrationData.Gain - calibrationData.Offset;
            // Intervals where the reported average power does not exceed the charge rate add
            // nothing.
            if (rawData.AveragePower <= rawData.ChargeRate)
                return 0;
            return (adjustedAvgPower - chargeRate) * GetLength(rawStartDate, rawData.SampleTime, chartStart, chartEnd).TotalHours;
        }

        /// <summary>
        /// Walks every sample, moving the interval start to each sample time; an empty sample list
        /// sums to zero.
        /// </summary>
        public static double GetRawConsumption(StateChange stateChange, DateTime? chartStart, DateTime? chartEnd, PMCCalibrationData calibrationData)
        {
            DateTime startDate = stateChange.StartDate;
            double sum = 0;

            // Calibration only applies to data read from the battery
            if (stateChange.DataSource != DataSource.BAT)
                calibrationData = null;
            foreach (RawData rawData in stateChange.RawDataTable)
            {
                sum += GetRawConsumptionImpl(startDate, rawData, chartStart, chartEnd, calibrationData);
                startDate = rawData.SampleTime;
            }

            return sum;
        }

        private static void AddToS0OrSx(StateChange stateChange, DateTime? chartStart, DateTime? chartEnd, ref TimeSpan s0, ref TimeSpan sx)
        {
            TimeSpan length = GetLength(stateChange, chartStart, chartEnd);

            if (stateChange.SystemState == SystemState.S0)
                s0 += length;
            if (stateChange.SystemState == SystemState.SX)
                sx += length;
        }

        #endregion
        #region SystemStateChangeCollection functions

        /// <summary>
        /// With no historical data all four totals stay zero; power sources other than AC and DC,
        /// and states other than S0 and SX, add nothing.
        /// </summary>
        public static SystemStateTimeInfo GetSystemStateTime(DateTime? chartStart, DateTime ? chartEnd) 
        {
            HistoricalData historicalData = CachedHistoricalDataAccess.GetHistoricalData(chartStart, chartEnd);

            SystemStateTimeInfo systemStateTimeInfo = new SystemStateTimeInfo();
            
            if(historicalData == null)
                return systemStateTimeInfo;


            foreach (StateChange stateChange in historicalData.StateChangeTable)
            {
                if (stateChange.PowerSource == HistoricalDataFile.PowerSource.AC)
                {
                    AddToS0OrSx(stateChange, chartStart, chartEnd, ref systemStateTimeInfo.AcS0, ref systemStateTimeInfo.AcSx);
                }

                if (stateChange.PowerSource == HistoricalDataFile.PowerSource.DC)
                {
                    AddToS0OrSx(stateChange, chartStart, chartEnd, ref systemStateTimeInfo.DcS0, ref systemStateTimeInfo.DcSx);
                }
            }

            return systemStateTimeInfo;
        }

        /// <summary>
        /// Empty or non-overlapping state changes add nothing. Example: a state change clipped to
        /// Monday 22:00–Tuesday 02:00 puts 22:00–midnight in Monday's slot and midnight–02:00 in
        /// Tuesday's.
        /// </summary>
        private static void GetConsumptionByDay(StateChange stateChange, DateTime? chartStart, DateTime? chartEnd, double[] consumption, PMCCalibrationData calibrationData)
        {
            if (stateChange.RawDataTable.Count == 0)
                return;

            DateTime stateChangeStart;
            DateTime stateChangeEnd;
            GetStartAndEndDate(stateChange, chartStart, chartEnd, out stateChangeStart, out stateChangeEnd);

            if (stateChangeStart > stateChangeEnd)
                return;

            // Every calendar day the state change touches is summed into its weekday slot (Sunday
            // = 0). The whole state change is clipped to that day within the chart range each time.
            for (DateTime date = stateChangeStart.Date; date <= stateChangeEnd.Date; date = date.AddDays(1))
                consumption[(int)date.DayOfWeek] += GetRawConsumption(stateChange, date > stateChangeStart ? date : stateChangeStart,
                    date.AddDays(1) < stateChangeEnd ? date.AddDays(1) : stateChangeEnd, calibrationData);
        }

        /// <summary>
        /// Ranges longer than a week add several days into the same slot; with no historical data
        /// every slot is zero.
        /// </summary>
        public static double[] GetConsumptionByDay(double conversionMultiplier, DateTime? chartStart, DateTime? chartEnd, PMCCalibrationData calibrationData)
        {
            double[] consumption = new double[7];

            HistoricalData historicalData = CachedHistoricalDataAccess.GetHistoricalData(chartStart, chartEnd);
            if (historicalData == null)
                return consumption;

            foreach (StateChange stateChange in historicalData.StateChangeTable)
                GetConsumptionByDay(stateChange, chartStart, chartEnd, consumption, calibrationData);
            for (int i = 0; i < consumption.Length; ++i)
                consumption[i] *= conversionMultiplier;

            return consumption;
        }

        /// <summary>
        /// Inner boundaries fall on Monday midnights; an empty list results unless startDate
        /// precedes endDate. Example: Wednesday 10:00 to the Wednesday two weeks later gives
        /// Wednesday–Monday, Monday–Monday and Monday–Wednesday.
        /// </summary>
        private static List<TimePeriod> GetWeeks(DateTime startDate, DateTime endDate)
        {
            List<TimePeriod> timePeriods = new List<TimePeriod>();

            if (startDate < endDate)
            {
                // Compute end of first period as monday at the earliest
                DateTime end = startDate.Date;
                // The loop always advances at least one day, so a start on a Monday closes its
                // first bucket at the next Monday.
                do
                {
                    end = end.Date.AddDays(1);
                } while (end.DayOfWeek != DayOfWeek.Monday);

                // If no monday, then it is only one time period
                if (end > endDate)
                    timePeriods.Add(new TimePeriod(startDate, endDate));
                else
                {
                    timePeriods.Add(new TimePeriod(startDate, end));
                    while (end.AddDays(7) < endDate)
                    {
                        timePeriods.Add(new TimePeriod(end, end.AddDays(7)));
                        end = end.AddDays(7);
                    }
                    timePeriods.Add(new TimePeriod(end, endDate));
                }
            }

            return timePeriods;
        }

        /// <summary>
        /// Month boundaries instead of Mondays: a partial first month up to the first of the next
        /// month, whole months, then the partial last month.
        /// </summary>
        private static List<TimePeriod> GetMonths(DateTime startDate, DateTime endDate)
        {
            List<TimePeriod> timePeriods = new List<TimePeriod>();

            if (startDate < endDate)
            {
                // Both dates are in the same month
                if (startDate.Year == endDate.Year && startDate.Month == endDate.Month)
                    timePeriods.Add(new TimePeriod(startDate, endDate));
                else
                {
                    DateTime end = new DateTime(startDate.Year, startDate.Month, 1).AddMonths(1);
                    timePeriods.Add(new TimePeriod(startDate, end));
                    while (end.AddMonths(1) < endDate)
                    {
                        timePeriods.Add(new TimePeriod(end, end.AddMonths(1)));
                        end = end.AddMonths(1);
                    }

                    timePeriods.Add(new TimePeriod(end, endDate));
                }
            }

            return timePeriods;
        }

        /// <summary>
        /// Returns null when there are no buckets or the date is after the last End; earlier dates
        /// map to bucket 0.
        /// </summary>
        private static int? GetTimePeriod(List<TimePeriod> timePeriods, DateTime stateChangeStartDate, bool byMonth)
        {
            if (timePeriods.Count == 0)
                return null;

            int last = timePeriods.Count - 1;

            if (stateChangeStartDate > timePeriods[last].End)
                return null;
            
            if (stateChangeStartDate < timePeriods[0].Start)
                return 0;

            if (stateChangeStartDate >= timePeriods[0].Start && stateChangeStartDate < timePeriods[0].End)
                return 0;

            if (stateChangeStartDate >= timePeriods[last].Start && stateChangeStartDate < timePeriods[last].End)
                return last;

            // Middle buckets are found by arithmetic. By month, the month difference from the
            // first bucket, e.g. first bucket in March and date in May gives 2. By week, 1 plus
            // whole weeks since the first Monday boundary, e.g. 10 days after it gives 2.
            return byMonth ? (stateChangeStartDate.Year - timePeriods[0].Start.Year) * 12 + stateChangeStartDate.Month - timePeriods[0].Start.Month
                : 1 + (int)((stateChangeStartDate - timePeriods[1].Start).Days / 7.0);
        }

        /// <summary>
        /// Starting at the bucket that holds the clipped start, adds the consumption clipped to
        /// each bucket until a bucket starts at or after the clipped end. Buckets lie within
        /// chartStart to chartEnd, so clipping to a bucket also clips to the chart.
        /// </summary>
        private static void GetConsumptionByTimePeriod(StateChange stateChange, DateTime chartStart, DateTime chartEnd, List<TimePeriod> timePeriods, bool byMonth, PMCCalibrationData calibrationData)
        {
            if (stateChange.RawDataTable.Count == 0)
                return;

            DateTime stateChangeStart;
            DateTime stateChangeEnd;
            GetStartAndEndDate(stateChange, chartStart, chartEnd, out stateChangeStart, out stateChangeEnd);

            if (stateChangeStart > stateChangeEnd)
                return;

            int? start = GetTimePeriod(timePeriods, stateChangeStart, byMonth);
            
            if (!start.HasValue)
                return;

            for (; start < timePeriods.Count && timePeriods[start.Value].Start < stateChangeEnd; ++start)
                timePeriods[start.Value].Consumption += GetRawConsumption(stateChange, timePeriods[start.Value].Start, timePeriods[start.Value].End, calibrationData);
        }

        /// <summary>
        /// With no historical data the buckets come back with zero consumption; when chartStart is
        /// not before chartEnd the array is empty.
        /// </summary>
        public static TimePeriod[] GetConsumptionByTimePeriod(double conversionMultiplier, DateTime chartStart, DateTime chartEnd, bool byMonth, PMCCalibrationData calibrationData)
        {
            List<TimePeriod> timePeriods = byMonth ? GetMonths(chartStart, chartEnd) : GetWeeks(chartStart, chartEnd);

            HistoricalData historicalData = CachedHistoricalDataAccess.GetHistoricalData(chartStart, chartEnd);
            if (historicalData == null)
                return timePeriods.ToArray();

            foreach (StateChange stateChange in historicalData.StateChangeTable)
                GetConsumptionByTimePeriod(stateChange, chartStart, chartEnd, timePeriods, byMonth, calibrationData);

            for (int i = 0; i < timePeriods.Count; ++i)
                timePeriods[i].Consumption *= conversionMultiplier;

            return timePeriods.ToArray();
        }
        #endregion
    }
}
