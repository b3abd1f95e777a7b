/*
 * Exercises application code against real stores: power profiles kept by the profile manager, a
 * weekly forecast built from schedules in the current user's registry, a described machine matched
 * to the installed CSV power data, and chart figures computed from a historical store in a
 * temporary folder. The manager and the historical store are process-wide singletons, so each test
 * uses a fresh profile name, key or folder and removes what it wrote, mostly in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HistoricalDataFile;
using Microsoft.Win32;
using NorlaTro;
using NorlaTro.PACustomControls.ChartConfiguration;
using QuaroTec;
using Xunit;

namespace Tests
{
   public class ApplicationTests
   {
      [Fact]
      public void ProfileSavedRenamedMadeDefaultAndRemoved()
      {
         // The manager is shared by the whole process and keeps its profiles between tests, so a
         // GUID-based name keeps this profile apart from any already stored.
         PowerProfileManager manager = PowerProfileManager.instance();
         // Lower case: Mono's registry keeps key names in lower case.
         string name = "test " + Guid.NewGuid().ToString("N"), renamed = name + " renamed";
         manager.AddProfile(new PowerProfile { Name = name, PowerScheme = PowerSchemeEnum.MaxBattery, IsWLANOn = false });
         manager.saveChanges();
         manager.RenameProfile(name, renamed);
         manager.MakeDefault(renamed);
         manager.saveChanges();

         // Reloading before the checks makes them test what saveChanges wrote, not what the
         // manager still holds in memory.
         manager.LoadProfiles();
         Assert.Null(manager.GetProfileByName(name));
         PowerProfile loaded = manager.GetDefault();
         Assert.Equal(renamed, loaded.Name);
         Assert.Equal(PowerSchemeEnum.MaxBattery, loaded.PowerScheme);
         Assert.False(loaded.IsWLANOn);

         manager.RemoveProfile(renamed);
         manager.saveChanges();
         manager.LoadProfiles();
         Assert.Null(manager.GetProfileByName(renamed));
         // Removing the profile that was the default leaves no default at all rather than
         // promoting another profile.
         Assert.Null(manager.GetDefault());
      }

      [Fact]
      public void WeeklyForecastFollowsTheStoredSchedule()
      {
         string company, product;
         // The schedule keys sit under a path built from the company and product attributes, so
         // the test writes where LoadSchedules reads.
         SyreZa.Preferences.GetRegistryAttributes(out company, out product);
         string weekday = string.Format(Schedule.RegistryKeyTemplate, company, product, "Weekday");
         string weekend = string.Format(Schedule.RegistryKeyTemplate, company, product, "Weekend");
         // Passing false means no exception when the weekend key is absent, which leaves the
         // weekend schedule empty.
         Registry.CurrentUser.DeleteSubKeyTree(weekend, false);
         using (RegistryKey key = Registry.CurrentUser.CreateSubKey(weekday))
         {
            // Each value holds a start time and the state that begins then.
            key.SetValue("Night", "22:00,Standby");
            key.SetValue("Morning", "07:00,Wake");
         }
         try
         {
            Schedule weekdays, weekendDays;
            Schedule.LoadSchedules(out weekdays, out weekendDays);
            Assert.Empty(weekendDays.Items);
            // The existing comment's factors 50 for awake and 5 for standby are taken from this
            // Usage.
            var forecast = new ScheduleForecast(new PowerUsageData.Usage(50, 5, 1), weekdays, weekendDays);

            // Weekdays: standby until 7:00, awake until 22:00, then standby: 5·7 + 50·15 + 5·2.
            Assert.Equal(795, forecast.WeekdayUsage, 6);
            // The empty weekend stays all day in the state the weekdays end in.
            Assert.Equal(5 * 24, forecast.WeekendUsage, 6);
            // Five weekdays at 795 and two weekend days at 120 give 3975 + 240 = 4215.
            Assert.Equal(5 * 795 + 2 * 120, forecast.WeeklyUsage, 6);
         }
         finally
         {
            Registry.CurrentUser.DeleteSubKeyTree(weekday);
         }
      }

      [Fact]
      public void CsvDataMatchesTheSystem()
      {
         PowerUsageData data = PowerUsageData.Load(SyreZa.Utils.InstallDir);
         // The disk name is not in the data, so the disk can only get a fuzzy match; the two
         // 2147483648-byte sticks count as two DIMMs.
         var system = new SystemInfo
         {
            _model = "PA Demo Notebook ",
            _processorInfo = new SystemInfo.ProcessorInfo { _name = "Intel(R) Core(TM)2 Duo CPU P8600 @ 2.40GHz", _numCores = 2, _numSockets = 1, _speed = 2400 },
            _disks = new[] { new SystemInfo.HardDisk { _name = "Unlisted disk", _type = SystemInfo.HardDisk.Type.SATA, _size = 500000000000 } },
            _graphicCards = new[] { new SystemInfo.GraphicCard { _name = "Intel(R) HD Graphics", _maker = "Intel" } },
            _memorySticks = new[] { new SystemInfo.MemoryStick { _size = 2147483648, _speed = 800 }, new SystemInfo.MemoryStick { _size = 2147483648, _speed = 800 } },
         };
         // Match fills the machine match and the per-part matches that GetPowerUsage sums, giving
         // 9 + 1.2 + 3 + 2.5 = 15.7 below.
         system.Match(data);

         Assert.Equal("65W", system._match._psu);
         Assert.NotNull(system._disks[0]._fuzzyMatch);
         // Base configuration 9 W, generic SATA disk 1.2 W, two DIMMs of any size 1.5 W each, GPU 2.5 W.
         Assert.Equal(9 + 1.2 + 2 * 1.5 + 2.5, system.GetPowerUsage()._idle, 6);

         // Two of the listed dual-core chips.
         var twoChips = new SystemInfo.ProcessorInfo { _name = system._processorInfo._name, _numCores = 4, _numSockets = 2 };
         // Four cores across two sockets is two per chip, so the dual-core model keeps the two
         // sockets.
         twoChips.Match(data._models[0]);
         Assert.Equal(2, twoChips._numSockets);
      }

      [Fact]
      public void ChartFiguresComeFromStoredHistory()
      {
         string folder = Path.Combine(Path.GetTempPath(), "ApplicationTests" + Guid.NewGuid().ToString("N"));
         HistoricalDataAccess hda = HistoricalDataAccess.Instance;
         // Pointing the singleton store at a new empty folder keeps this test off any other
         // history.
         hda.ResetPath(folder);
         try
         {
            DateTime day = new DateTime(2026, 3, 2, 8, 0, 0);
            hda.OpenForAppend(new List<string>());
            // An AC state from 8:00 with samples at 8:30 and 9:00, then a DC state from 9:00 with
            // one sample at 10:00.
            hda.AddMeasurement(State(day, PowerSource.AC, new RawData(20000000, 0, day.AddMinutes(30)), new RawData(20000000, 5000000, day.AddHours(1))));
            hda.AddMeasurement(State(day.AddHours(1), PowerSource.DC, new RawData(10000000, 0, day.AddHours(2))));

            // Each state counts up to its last sample: AC S0 8:00–9:00 and DC S0 9:00–10:00, with
            // no sleep state, so AcSx is zero.
            ChartCalculator.SystemStateTimeInfo time = ChartCalculator.GetSystemStateTime(day, day.AddDays(1));
            Assert.Equal(TimeSpan.FromHours(1), time.AcS0);
            Assert.Equal(TimeSpan.FromHours(1), time.DcS0);
            Assert.Equal(TimeSpan.Zero, time.AcSx);

            // 20 kW for half an hour, 15 kW net of charging for half an hour, then 10 kW for an hour.
            double[] byDay = ChartCalculator.GetConsumptionByDay(ChartCalculator.RawToKwh, null, null, null);
            // 10 + 7.5 + 10 = 27.5, all on the starting day; the next day holds nothing.
            Assert.Equal(10 + 7.5 + 10, byDay[(int)day.DayOfWeek], 6);
            Assert.Equal(0, byDay[(int)day.AddDays(1).DayOfWeek]);
            // A chart starting at 9:00 leaves out the AC hour before it.
            Assert.Equal(10, ChartCalculator.GetConsumptionByDay(ChartCalculator.RawToKwh, day.AddHours(1), null, null)[(int)day.DayOfWeek], 6);
         }
         finally
         {
            // The store is closed before its folder is deleted recursively with the table files in
            // it.
            hda.CloseForAppend();
            Directory.Delete(folder, true);
         }
      }

      /// <summary>
      /// Every state built here is a running S0 state on a balanced plan with no devices; only the
      /// start, power source and samples vary.
      /// </summary>
      static StateChange State(DateTime start, PowerSource source, params RawData[] samples)
      {
         return new StateChange(start, new List<RawData>(samples), SystemState.S0, MonitoringState.On, DataSource.Ac, source,
            BatteryState.Static, PowerPlan.Balanced, Aero.On, 0, false, new List<DeviceState>());
      }
   }
}
