/*
 * Turns a component power Usage and two daily schedules, one for weekdays and one for the weekend,
 * into a total per day of the week. The constructor computes each day's total, starting the day in
 * the state set by the previous day's last schedule item. The properties then average, sum or
 * scale those totals into daily, weekly, monthly and yearly figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaroTec
{
	class ScheduleForecast
	{
		const double DaysPerYear = 365.25;
		const double DaysPerMonth = DaysPerYear / 12.0;

		Dictionary<DayOfWeek, double> _dailyWattHours = new Dictionary<DayOfWeek, double>();

		public ScheduleForecast(PowerUsageData.Usage powerUsage, Schedule weekdays, Schedule weekend)
		{
			var dummy = new ScheduleItem(TimeSpan.Zero, PowerState.Wake, "");
			// The state at midnight is whatever the previous day's last item set. An empty
			// schedule borrows from the other one, and when both are empty the day starts awake.
			var lastWeekendItem = weekend.Items.LastOrDefault() ?? weekdays.Items.LastOrDefault() ?? dummy;
			var lastWeekdayItem = weekdays.Items.LastOrDefault() ?? weekend.Items.LastOrDefault() ?? dummy;
			var initialWeekendState = lastWeekendItem.PowerState;
			var initialWeekdayState = lastWeekdayItem.PowerState;

			// We start from the last day, to make sure we properly initialize from the
			// last schedule item
			var prevDay = Week.DaysEnum.Last();

			// Compute power usage for each day
			foreach (DayOfWeek day in Week.DaysEnum)
			{
				PowerState initialState = initialWeekdayState;
				if (Week.WeekendDays.Contains(prevDay)) initialState = initialWeekendState;

				Schedule daySchedule = weekdays;
				if (Week.WeekendDays.Contains(day)) daySchedule = weekend;

				_dailyWattHours[day] = computeDailyUsage(powerUsage, initialState, daySchedule);

				prevDay = day;
			}
		}

		public double WeekdayUsage
		{
			get { return Week.Weekdays.Average(day => _dailyWattHours[day]); }
		}

		public double WeekendUsage
		{
			get { return Week.WeekendDays.Average(day => _dailyWattHours[day]); }
		}

		public double DailyUsage
		{
			get { return _dailyWattHours.Values.Average(); }
		}

		public double WeeklyUsage
		{
			get { return _dailyWattHours.Values.Sum(); }
		}

		public double MonthlyUsage
		{
			// Average day times 365.25 / 12 = 30.4375 days.
			get { return DailyUsage * DaysPerMonth; }
		}

		public double YearlyUsage
		{
			get { return DailyUsage * DaysPerYear; }
		}

		/// <summary>
		/// Charges each interval at the state in force before it. With initial Standby and items
		/// Wake at 8 h and Standby at 22 h, the total is 8 h at standby, 14 h at idle and 2 h at
		/// standby. Items must be in ascending time within the day.
		/// </summary>
		static double computeDailyUsage(PowerUsageData.Usage usage, PowerState initialState, Schedule schedule)
		{
			double wH = 0;
			var prevItem = new ScheduleItem(TimeSpan.Zero, initialState, "");

			foreach (ScheduleItem item in schedule.Items)
			{
				var duration = item.Time - prevItem.Time;
				wH += GetPowerUsage(usage, prevItem.PowerState) * duration.TotalHours;
				prevItem = item;
			}

			wH += GetPowerUsage(usage, prevItem.PowerState) * (24.0 - prevItem.Time.TotalHours);
			return wH;
		}

		static double GetPowerUsage(PowerUsageData.Usage usage, PowerState state)
		{
			switch (state)
			{
				case PowerState.Wake: return usage._idle;
				case PowerState.Standby: return usage._standby;
				case PowerState.Hibernate: return usage._hibernate;
				// Any other state is charged at the idle rate.
				default: return usage._idle;
			}
		}
	}
}
