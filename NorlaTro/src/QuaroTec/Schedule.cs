using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace QuaroTec
{
	/// <summary>
	/// The state a scheduled item puts the machine in.
	/// </summary>
	enum PowerState
	{
		Wake,
		Standby,
		Hibernate
	}

	/// <summary>
	/// The days of a week, split into weekdays and weekend days.
	/// </summary>
	static class Week
	{
		public static readonly DayOfWeek[] DaysEnum = (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek));
		public static readonly DayOfWeek[] WeekendDays = { DayOfWeek.Saturday, DayOfWeek.Sunday };
		public static readonly DayOfWeek[] Weekdays = DaysEnum.Except(WeekendDays).ToArray();
	}

	/// <summary>
	/// At Time of the day the machine goes into PowerState.
	/// </summary>
	class ScheduleItem
	{
		public ScheduleItem(TimeSpan time, PowerState powerState, string name)
		{
			Time = time;
			PowerState = powerState;
			Name = name;
		}

		public TimeSpan Time { get; private set; }
		public PowerState PowerState { get; private set; }
		public string Name { get; private set; }
	}

	/// <summary>
	/// The items of one day, sorted by time.
	/// </summary>
	class Schedule
	{
		/// <summary>
		/// Under HKCU\Software\company\product: the subkeys Weekday and Weekend, one string value
		/// an item, named by the item, holding "time,state", e.g. "22:00,Standby".
		/// </summary>
		public static readonly string RegistryKeyTemplate = @"Software\{0}\{1}\Schedule\{2}";

		public List<ScheduleItem> Items = new List<ScheduleItem>();

		/// <summary>
		/// Reads both schedules; a schedule that is not stored is empty.
		/// </summary>
		public static void LoadSchedules(out Schedule weekday, out Schedule weekend)
		{
			weekday = Load("Weekday");
			weekend = Load("Weekend");
		}

		static Schedule Load(string day)
		{
			string company, product;
			SyreZa.Preferences.GetRegistryAttributes(out company, out product);
			var schedule = new Schedule();
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Format(RegistryKeyTemplate, company, product, day)))
			{
				if (key == null)
					return schedule;
				foreach (string name in key.GetValueNames())
				{
					string[] parts = ((string)key.GetValue(name)).Split(',');
					schedule.Items.Add(new ScheduleItem(TimeSpan.Parse(parts[0], CultureInfo.InvariantCulture),
						(PowerState)Enum.Parse(typeof(PowerState), parts[1].Trim()), name));
				}
			}
			schedule.Items.Sort((a, b) => a.Time.CompareTo(b.Time));
			return schedule;
		}
	}
}
