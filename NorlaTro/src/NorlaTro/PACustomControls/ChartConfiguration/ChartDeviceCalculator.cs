/*
 * Splits a device's recorded power history over a chart period into Aero visuals, panel, power
 * schemes, radio cards, ALS, off state and an unexplained remainder. Each part is given as
 * consumption or, in time mode, as hours. The public entry fetches cached historical data and
 * walks every state change. For each state it starts from the state's total usage and subtracts
 * what each known component accounts for, leaving the rest as extra. All figures collect in one
 * PowerConsumptionInfo passed through the private helpers, are then scaled, and in time mode a
 * sanity check logs suspicious totals once per process.
 */
namespace NorlaTro.PACustomControls.ChartConfiguration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using DatFile;
    using HistoricalDataFile;
    using SyreZa;
    using PAProgramAccess;

    internal class ChartDeviceCalculator
    {
        #region PowerConsumptionInfo

        /// <summary>
        /// Result filled by the calculators; every figure is consumption or hours depending on the
        /// time flag passed in.
        /// </summary>
        public class PowerConsumptionInfo
        {
            #region Card

            /// <summary>
            /// One entry per distinct ordered set of radio device ids; repeated sets are merged by
            /// adding their powerUsed.
            /// </summary>
            public class Card
            {
                public string[] radios;

                public double powerUsed;
            }

            #endregion

            #region Scheme

            /// <summary>
            /// One entry per plan name, created the first time that plan is seen.
            /// </summary>
            public class Scheme
            {
                public PlanName scheme;

                public double powerUsed;
            }           
            #endregion

            public List<Card> cards = new List<Card>();

            public List<Scheme> schemes = new List<Scheme>();

            public double aeroPower;

            public double panelPower;

            public double alsTime;

            /// <summary>
            /// Usage not claimed by any component; in time mode it is overwritten with the
            /// additional work time in hours.
            /// </summary>
            public double extraPower;

            public double offPower;

            /// <summary>
            /// Total usage of on states; the public entry does not multiply this one by the
            /// conversion multiplier.
            /// </summary>
            public double onTime;

            public double batteryChargingTime;
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns an all-zero result when no historical data exists for the range. Otherwise the
        /// breakdown is computed in raw units and then multiplied: a scheme at 0.5 with multiplier
        /// 1000 becomes 500.
        /// </summary>
        public static PowerConsumptionInfo GetDeviceConsumption(double conversionMultiplier, bool getTime, DateTime? chartStart, DateTime? chartEnd, PMCCalibrationData calibrationData)
        {
            PowerConsumptionInfo ret = new PowerConsumptionInfo();
            HistoricalData historicalData = CachedHistoricalDataAccess.GetHistoricalData(chartStart, chartEnd);
            if (historicalData == null)
            {
                return ret;
            }

            GetDeviceConsumption(getTime, historicalData, chartStart, chartEnd, ret, calibrationData);

            foreach (PowerConsumptionInfo.Scheme scheme in ret.schemes)
            {
                scheme.powerUsed *= conversionMultiplier;
            }

            foreach (PowerConsumptionInfo.Card card in ret.cards)
            {
                card.powerUsed *= conversionMultiplier;
            }

            ret.aeroPower *= conversionMultiplier;
            ret.panelPower *= conversionMultiplier;
            ret.alsTime *= conversionMultiplier;
            ret.extraPower *= conversionMultiplier;
            ret.offPower *= conversionMultiplier;
            ret.batteryChargingTime *= conversionMultiplier;

            // Logging runs after scaling, so its thresholds see scaled values. Any exception it
            // throws is swallowed and cannot change the returned result.
            try
            {
                LogStrangeValues(getTime, chartStart, chartEnd, historicalData, ret);
            }
            catch (Exception)
            {
            }

            return ret;
        }
        #endregion

        #region Private

        /// <summary>
        /// Merges cards by SequenceEqual on radio ids, so order matters: radios a,b and b,a stay
        /// separate entries.
        /// </summary>
        private static void AddPowerUsage(PowerConsumptionInfo info, PowerConsumptionInfo.Card newValue)
        {
            PowerConsumptionInfo.Card existing = info.cards.FirstOrDefault(item => item.radios.SequenceEqual(newValue.radios));
            if (existing == null)
            {
                info.cards.Add(newValue);
            }
            else
            {
                existing.powerUsed += newValue.powerUsed;
            }
        }

        /// <summary>
        /// The rate is the profile's idle usage for this card, given which devices are enabled. The
        /// result holds the card's radio device ids and either rate times hours or, in time mode,
        /// just the hours.
        /// </summary>
        private static PowerConsumptionInfo.Card GetPowerUsage(bool getTime, Card card, string[] enabledDevices, TimeSpan duration)
        {
            double consumptionRate = DatFileAccess.GetIdlePowerUsage(card, enabledDevices);

            IEnumerable<string> radios = card.Radio.Select(radio => radio.deviceId);

            return new PowerConsumptionInfo.Card
            {
                radios = radios.ToArray(),
                powerUsed = GetConsumptionOrHours(getTime, consumptionRate, duration)
            };
        }

        /// <summary>
        /// Find-or-create keeps at most one Scheme per plan name, so usage from many states with
        /// the same plan accumulates in one entry.
        /// </summary>
        private static PowerConsumptionInfo.Scheme GetSchemeInfo(PowerConsumptionInfo info, PlanName target)
        {
            PowerConsumptionInfo.Scheme ret = info.schemes.Find(s => s.scheme == target);
            if (ret == null)
            {
                ret = new PowerConsumptionInfo.Scheme
                {
                    scheme = target,
                    powerUsed = 0
                };

                info.schemes.Add(ret);
            }

            return ret;
        }

        /// <summary>
        /// Anything other than DC, including unexpected values, is treated as AC.
        /// </summary>
        private static PowerSourceName ToDatFileType(PowerSource powerSource)
        {
            if (powerSource == PowerSource.DC)
            {
                return PowerSourceName.DC;
            }

            return PowerSourceName.AC;
        }

        /// <summary>
        /// Plans outside the three known ones, such as NONE or UNKNOWN, fall back to PowerSaver.
        /// </summary>
        private static PlanName ToDatFileType(PowerPlan powerPlan)
        {
            switch (powerPlan)
            {
                case PowerPlan.Balanced:
                    return PlanName.Balanced;

                case PowerPlan.HighPerformance:
                    return PlanName.HighPerformance;

                case PowerPlan.PowerSaver:
                    return PlanName.PowerSaver;
            }

            return PlanName.PowerSaver;
        }

        /// <summary>
        /// Time mode ignores the rate and returns hours; otherwise it returns rate times hours.
        /// Rate 12 over 30 minutes gives 6, or 0.5 in time mode.
        /// </summary>
        private static double GetConsumptionOrHours(bool getTime, double consumptionRate, TimeSpan length)
        {
            return (getTime ? 1 : consumptionRate) * length.TotalHours;
        }

        /// <summary>
        /// Counts only when Aero is on and the profile defines an Aero visuals rate; that share is
        /// also taken out of the remaining extra usage.
        /// </summary>
        private static void GetAeroConsumption(bool getTime, StateChange stateChange, TimeSpan stateLength, PowerUsage pu, ref double extraUsed, PowerConsumptionInfo ret)
        {
            if (stateChange.Aero == Aero.On && pu.AeroVisuals != null)
            {
                double planTime = GetConsumptionOrHours(getTime, pu.AeroVisuals.idle, stateLength);
                ret.aeroPower += planTime;

                extraUsed -= planTime;
            }
        }

        /// <summary>
        /// Uses the state's recorded panel power as the rate and skips zero or negative values.
        /// </summary>
        private static void GetPanelConsumption(bool getTime, StateChange stateChange, TimeSpan stateLength, ref double extraUsed, PowerConsumptionInfo ret)
        {
            if (stateChange.PanelPower > 0)
            {
                double panelTime = GetConsumptionOrHours(getTime, stateChange.PanelPower, stateLength);
                ret.panelPower += panelTime;

                extraUsed -= panelTime;
            }
        }

        /// <summary>
        /// The rate is zero, so this adds nothing in consumption mode and only records hours in
        /// time mode. It is not subtracted from extra usage.
        /// </summary>
        private static void GetAlsTime(bool getTime, StateChange stateChange, TimeSpan stateLength, PowerConsumptionInfo ret)
        {
            if (stateChange.ALS)
            {
                ret.alsTime += GetConsumptionOrHours(getTime, 0, stateLength);
            }
        }

        /// <summary>
        /// States with no plan or an unknown plan are skipped. The entry is keyed by the profile's
        /// planName, and the profile's idle consumption is the rate.
        /// </summary>
        private static void GetPowerSchemeConsumption(bool getTime, StateChange stateChange, TimeSpan stateLength, PowerUsage pu, ref double extraUsed, PowerConsumptionInfo ret)
        {
            if (stateChange.PowerPlan != PowerPlan.NONE && stateChange.PowerPlan != PowerPlan.UNKNOWN)
            {
                PowerConsumptionInfo.Scheme scheme = GetSchemeInfo(ret, pu.planName);
                double planTime = GetConsumptionOrHours(getTime, pu.idleConsumption, stateLength);
                scheme.powerUsed += planTime;

                extraUsed -= planTime;
            }
        }

        /// <summary>
        /// Enabled devices are the rows whose state is on, mapped to names through the device table
        /// by row id. The query is lazy: it runs once for the card lookup and again for every card.
        /// </summary>
        private static void GetDeviceConsumption(bool getTime, HistoricalData historicalData, StateChange stateChange, TimeSpan stateLength, DatFileAccess datFileAccess, PowerUsage pu, ref double extraUsed, PowerConsumptionInfo ret)
        {
            IEnumerable<string> enabledDevices =
                stateChange.DeviceStatesTable
                .Where(state => state.State)
                .Select(state => historicalData.DeviceTable[state.DeviceRowId]);
            Card[] cards = datFileAccess.GetCardsFromDevices(pu, enabledDevices.ToArray());
            // A null card list means no card usage is attributed for this state.
            if (cards != null)
            {
                foreach (Card card in cards)
                {
                    PowerConsumptionInfo.Card newPowerUsageCard = GetPowerUsage(getTime, card, enabledDevices.ToArray(), stateLength);
                    AddPowerUsage(ret, newPowerUsageCard);
                    extraUsed -= newPowerUsageCard.powerUsed;
                }
            }
        }

        /// <summary>
        /// Only time mode records charging, as the hours ChartCalculator reports for this state
        /// within the chart bounds.
        /// </summary>
        private static void GetBatteryChargingTime(bool getTime, StateChange stateChange, DateTime? chartStart, DateTime? chartEnd, PowerConsumptionInfo ret)
        {
            if (getTime)
            {
                ret.batteryChargingTime += ChartCalculator.GetBatteryChargingLength(stateChange, chartStart, chartEnd).TotalHours;
            }
        }

        /// <summary>
        /// Measures how long within a state the device drew more than its average non-extra power.
        /// The breakdown runs in consumption mode into a throwaway result, and average power is raw
        /// consumption minus that extra, divided by hours. Each sample whose average power minus
        /// charge rate beats this adds the span since the previous sample, or since state start for
        /// the first. Example: raw 10, extra 4 over 2 hours gives 3, and a sample at 5 with charge
        /// rate 1 gives 4, so its span counts.
        /// </summary>
        private static TimeSpan GetAdditionalWorkTime(HistoricalData historicalData, StateChange stateChange, DatFileAccess datFileAccess, DateTime? chartStart, DateTime? chartEnd, PMCCalibrationData calibrationData)
        {
            var ret = new TimeSpan();

            /*
             * Off State and Missing State: There is no extra kWh in these time frames
             */
            if(stateChange.MonitoringState == MonitoringState.POFF
                || stateChange.MonitoringState == MonitoringState.Missing)
            {
                return ret;
            }

            TimeSpan stateLength = ChartCalculator.GetLength(stateChange, chartStart, chartEnd);
            if (stateLength.Ticks == 0)
            {
                // If the state change is out of range, quit early
                return ret;
            }

            var expected = new PowerConsumptionInfo();
            GetDeviceConsumption(
                false,
                historicalData,
                stateChange,
                datFileAccess,
                chartStart,
                chartEnd,
                expected,
                calibrationData);

            double averagePower =
                (ChartCalculator.GetRawConsumption(stateChange, chartStart, chartEnd, calibrationData)
                 - expected.extraPower) / stateLength.TotalHours;

            DateTime prevSampleTime = stateChange.StartDate;
            foreach (RawData rawData in stateChange.RawDataTable)
            {
                if (rawData.AveragePower - rawData.ChargeRate > averagePower)
                {
                    ret += ChartCalculator.GetLength(prevSampleTime, rawData.SampleTime, chartStart, chartEnd);
                }

                prevSampleTime = rawData.SampleTime;
            }

            return ret;
        }

        /// <summary>
        /// Per-state breakdown. Off states go wholly to offPower and missing states are dropped.
        /// Any other state adds its usage to onTime and is then split among the components.
        /// </summary>
        private static void GetDeviceConsumption(bool getTime, HistoricalData historicalData, StateChange stateChange, DatFileAccess datFileAccess, DateTime? chartStart, DateTime? chartEnd, PowerConsumptionInfo ret, PMCCalibrationData calibrationData)
        {
            TimeSpan stateLength = ChartCalculator.GetLength(stateChange, chartStart, chartEnd);
            double stateUsage = getTime ? stateLength.TotalHours : ChartCalculator.GetRawConsumption(stateChange, chartStart, chartEnd, calibrationData);

            /*
             * Off State: We will not calculate any power usage, but instead record this as the "off" time.
             * If the user or company who uses this program want to incorporate off state power usage, it's possible to with a profile, however,
             * we have assumed that the computer will be connected to a smart meter, which will provide more accurate off state power usage values.
             */
            if (stateChange.MonitoringState == MonitoringState.POFF)
            {
                ret.offPower += stateUsage;
                return;
            }

            /*
             * Missing State: We are going to disregard this state entirely since no data exists between those dates.
             * Data may not get collected for a few reasons.
             * The most likely is that the password protection on the profile was tampered with and statistics were not collected as a result.
             */
            if (stateChange.MonitoringState == MonitoringState.Missing)
            {
                return;
            }

            // accumulate on time
            ret.onTime += stateUsage;

            // remaining usage
            double extraUsed = stateUsage;

            // accumulate profile registry extra consumption
            PowerUsage pu = datFileAccess.GetPowerUsage(ToDatFileType(stateChange.PowerPlan), ToDatFileType(stateChange.PowerSource));
            // Without a profile for this plan and power source, the whole state usage goes to
            // extra.
            if (pu == null)
            {
                ret.extraPower += extraUsed;
                return;
            }

            // Aero, panel, scheme and card shares are subtracted from extraUsed; ALS and battery
            // charging are recorded without being subtracted.
            GetAeroConsumption(getTime, stateChange, stateLength, pu, ref extraUsed, ret);
            GetPanelConsumption(getTime, stateChange, stateLength, ref extraUsed, ret);
            GetAlsTime(getTime, stateChange, stateLength, ret);
            GetPowerSchemeConsumption(getTime, stateChange, stateLength, pu, ref extraUsed, ret);
            GetDeviceConsumption(getTime, historicalData, stateChange, stateLength, datFileAccess, pu, ref extraUsed, ret);
            GetBatteryChargingTime(getTime, stateChange, chartStart, chartEnd, ret);

            // Negative remainders are dropped. Usage 10 with Aero 1, panel 2, scheme 3 and cards
            // 1.5 leaves 2.5 extra; shares totalling 11 would add nothing.
            if (extraUsed > 0)
                ret.extraPower += extraUsed;
        }

        /// <summary>
        /// Accumulates every state into ret using one shared DatFileAccess, and in time mode also
        /// totals the additional work time per state.
        /// </summary>
        private static void GetDeviceConsumption(bool getTime, HistoricalData historicalData, DateTime? chartStart, DateTime? chartEnd, PowerConsumptionInfo ret, PMCCalibrationData calibrationData)
        {
            DatFileAccess datFileAccess = new DatFileAccess();
            TimeSpan additionalWorkTime = new TimeSpan();
            foreach (StateChange stateChange in historicalData.StateChangeTable)
            {
                GetDeviceConsumption(getTime, historicalData, stateChange, datFileAccess, chartStart, chartEnd, ret, calibrationData);

                if (getTime)
                {
                    additionalWorkTime += GetAdditionalWorkTime(historicalData, stateChange, datFileAccess, chartStart, chartEnd, calibrationData);
                }
            }

            if (getTime)
            {
                // Assignment, not addition: in time mode the per-state remainders collected above
                // are discarded.
                ret.extraPower = additionalWorkTime.TotalHours;
            }
        }

        /// <summary>
        /// Runs only in time mode with both bounds set. Aero, ALS, extra, off, any scheme or any
        /// card above the range length plus 48 hours flags the result; a one-day range allows 72
        /// hours.
        /// </summary>
        private static void LogStrangeValues(bool getTime, DateTime? chartStart, DateTime? chartEnd, HistoricalData historicalData, PowerConsumptionInfo ret)
        {
            if (!getTime || !chartStart.HasValue || !chartEnd.HasValue)
            {
                return;
            }

            double numberOfHours = (chartEnd.Value - chartStart.Value).TotalHours + 48;
            bool strangeValues = false;
            if (ret.aeroPower > numberOfHours ||
                ret.alsTime > numberOfHours ||
                ret.extraPower > numberOfHours ||
                ret.offPower > numberOfHours)
            {
                strangeValues = true;
            }

            foreach (PowerConsumptionInfo.Scheme scheme in ret.schemes)
            {
                if (scheme.powerUsed > numberOfHours)
                {
                    strangeValues = true;
                }
            }

            foreach (PowerConsumptionInfo.Card card in ret.cards)
            {
                if (card.powerUsed > numberOfHours)
                {
                    strangeValues = true;
                }
            }

            // The static flag limits this report to the first flagged result in the process.
            if (strangeValues && !strangeValuesLogged)
            {
                strangeValuesLogged = true;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("MELDANOR01-1277");
                sb.AppendLine("Now = " + DateTime.Now.ToString("o"));
                sb.AppendLine("chartStart = " + chartStart.Value.ToString("o"));
                sb.AppendLine("chartEnd = " + chartEnd.Value.ToString("o"));

                sb.AppendLine("aero = " + ret.aeroPower);
                sb.AppendLine("als = " + ret.alsTime);
                sb.AppendLine("extra = " + ret.extraPower);
                sb.AppendLine("off = " + ret.offPower);
                foreach (PowerConsumptionInfo.Scheme scheme in ret.schemes)
                {
                    sb.AppendLine(scheme.scheme + " = " + scheme.powerUsed);
                }

                foreach (PowerConsumptionInfo.Card card in ret.cards)
                {
                    sb.AppendLine(card.radios[0] + " = " + card.powerUsed);
                }

                sb.AppendLine("historicalData.StateChangeTable.Count = " + historicalData.StateChangeTable.Count);

                DateTime last = new DateTime(2009, 1, 1);
                // Walks states and their samples in order, logging details wherever a timestamp is
                // more than one minute earlier than the one before it.
                for (int i = 0; i < historicalData.StateChangeTable.Count; i++)
                {
                    StateChange stateChange = historicalData.StateChangeTable[i];

                    if (last > stateChange.StartDate + new TimeSpan(0, 1, 0))
                    {
                        // A j of -1 marks that the state start, rather than a sample, went
                        // backwards.
                        LogStateChange(sb, last, historicalData, i, -1);
                    }

                    last = stateChange.StartDate;
                    for (int j = 0; j < stateChange.RawDataTable.Count; j++)
                    {
                        RawData rawData = stateChange.RawDataTable[j];
                        if (last > rawData.SampleTime + new TimeSpan(0, 1, 0))
                        {
                            LogStateChange(sb, last, historicalData, i, j);
                        }

                        last = rawData.SampleTime;
                    }
                }

                sb.AppendLine("END");

                string str = sb.ToString();
                // Caps the report at 10000 characters before writing it.
                if (str.Length > 10000)
                {
                    str = str.Remove(10000);
                }

                Logger.WriteError(str);
            }
        }

        /// <summary>
        /// Writes the indexes, the previous timestamp, the state start, its sample count and last
        /// sample time. It also writes the j-th sample time when j is positive and within the
        /// table.
        /// </summary>
        private static void LogStateChange(StringBuilder sb, DateTime last, HistoricalData historicalData, int i, int j)
        {
            StateChange stateChange = historicalData.StateChangeTable[i];
            sb.AppendLine("i = " + i);
            sb.AppendLine("j = " + j);

            sb.AppendLine("last = " + last.ToString("o"));
            sb.AppendLine("startDate = " + stateChange.StartDate.ToString("o"));

            if (stateChange.RawDataTable != null)
            {
                sb.AppendLine("rawRowCount = " + stateChange.RawDataTable.Count);
                if (stateChange.RawDataTable.Count > 0)
                {
                    sb.AppendLine("rawDataTable[rawRowCount - 1].SampleTime = " + stateChange.RawDataTable[stateChange.RawDataTable.Count - 1].SampleTime.ToString("o"));
                }

                if (j > 0 && j < stateChange.RawDataTable.Count)
                {
                    sb.AppendLine("rawDataTable[j].SampleTime = " + stateChange.RawDataTable[j].SampleTime.ToString("o"));
                }
            }
        }

        /// <summary>
        /// Static and never reset, so strange values are reported at most once while the process
        /// runs.
        /// </summary>
        private static bool strangeValuesLogged = false;

        #endregion

    }
}
