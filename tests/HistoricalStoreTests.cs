/*
 * Tests the historical store by writing state changes with their samples, reopening it, and
 * reading them back by date range. Other cases check which state a sample on a boundary goes to,
 * how a gap before an unmonitored state is marked, and that a file with a foreign header is
 * refused until the files are recreated. xUnit builds a new HistoricalStoreTests for each test, so
 * each test gets its own temporary folder, pointed at in the constructor and closed and deleted in
 * Dispose. The partial HistoricalDataAccessTests runs its Test helper with the fake device list at
 * its first state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace HistoricalDataFile.Tests
{
   public partial class HistoricalDataAccessTests
   {
      [Fact]
      public void FirstCommitTestPasses()
      {
         // State 0 makes the fake device list the three devices it starts with.
         FakeApi.State = 0;
         HistoricalDataAccess.Instance.ResetPath(folder);
         Test();
      }
   }

   public class HistoricalStoreTests : IDisposable
   {
      readonly string folder = Path.Combine(Path.GetTempPath(), "HistoricalStoreTests" + Guid.NewGuid().ToString("N"));
      readonly HistoricalDataAccess hda = HistoricalDataAccess.Instance;

      public HistoricalStoreTests()
      {
         hda.ResetPath(folder);
      }

      public void Dispose()
      {
         hda.CloseForAppend();
         Directory.Delete(folder, true);
      }

      /// <summary>
      /// Each sample carries the same fixed values, and the single device state refers to device
      /// row 0 as on.
      /// </summary>
      static StateChange Running(DateTime start, PowerSource source, params DateTime[] samples)
      {
         List<RawData> raw = new List<RawData>();
         foreach (DateTime sample in samples)
            raw.Add(new RawData(1000, 0, sample));
         return new StateChange(start, raw, SystemState.Running, MonitoringState.On, DataSource.Ac, source, BatteryState.Static,
            PowerPlan.Balanced, Aero.On, 500, true, new List<DeviceState> { new DeviceState(0, true) });
      }

      [Fact]
      public void StoredMeasurementComesBackByRangeAfterReopen()
      {
         DateTime day = new DateTime(2026, 3, 1, 8, 0, 0);
         hda.OpenForAppend(new List<string> { "wlan0" });
         // Two AC measurements one minute apart, then a DC one an hour later.
         hda.AddMeasurement(Running(day, PowerSource.AC, day.AddMinutes(1)));
         hda.AddMeasurement(Running(day.AddMinutes(1), PowerSource.AC, day.AddMinutes(2)));
         hda.AddMeasurement(Running(day.AddHours(1), PowerSource.DC, day.AddHours(2)));
         hda.CloseForAppend();

         hda.OpenForAppend(new List<string> { "wlan0" });
         HistoricalData all = hda.GetHistoricalData(day, day.AddHours(3));
         // The second AC measurement joins the first state change instead of opening a new one, so
         // its sample makes a count of two.
         Assert.Equal(2, all.StateChangeTable.Count);
         Assert.Equal(2, all.StateChangeTable[0].RawDataTable.Count);
         Assert.Equal(PowerSource.DC, all.StateChangeTable[1].PowerSource);
         // Row 0 is the first and only name in the device list the store was opened with.
         Assert.Equal("wlan0", all.DeviceTable[all.StateChangeTable[1].DeviceStatesTable[0].DeviceRowId]);
         // A range lying between the two starts still finds one of the state changes.
         Assert.Single(CachedHistoricalDataAccess.GetHistoricalData(day.AddMinutes(30), day.AddMinutes(90)).StateChangeTable);
         Assert.Empty(hda.GetHistoricalData(day.AddDays(1), null).StateChangeTable);
         // The end date is the last sample, 10:00, not the start of the last state, 9:00.
         Assert.Equal(day.AddHours(2), hda.GetHistoricalDataEndDate());
      }

      [Fact]
      public void SamplesUpToNewStartBelongToStateBefore()
      {
         DateTime day = new DateTime(2026, 3, 1, 8, 0, 0);
         hda.OpenForAppend(new List<string>());
         hda.AddMeasurement(Running(day, PowerSource.AC, day.AddMinutes(1)));
         // The 8:05 sample equals the new start, so it stays with the AC state, leaving two
         // samples there and only the 8:06 one in the DC state.
         hda.AddMeasurement(Running(day.AddMinutes(5), PowerSource.DC, day.AddMinutes(5), day.AddMinutes(6)));
         HistoricalData hd = hda.GetHistoricalData(null, null);
         Assert.Equal(2, hd.StateChangeTable[0].RawDataTable.Count);
         Assert.Single(hd.StateChangeTable[1].RawDataTable);
      }

      [Fact]
      public void UnmonitoredGapIsMarkedMissing()
      {
         DateTime day = new DateTime(2026, 3, 1, 8, 0, 0);
         hda.OpenForAppend(new List<string>());
         hda.AddMeasurement(Running(day, PowerSource.AC, day.AddMinutes(1)));
         // The unmonitored state begins at 9:00, but the last sample was at 8:01.
         hda.AddUnmonitoredOrErrorMeasurement(new StateChange(day.AddHours(1), null, SystemState.Sleep, MonitoringState.Off, DataSource.Ac,
            PowerSource.Ac, BatteryState.NotApplicable, PowerPlan.Unknown, Aero.NotApplicable, 0, false, null));
         HistoricalData hd = hda.GetHistoricalData(null, null);
         // A Missing row starting at that 8:01 sample fills the gap, making three rows.
         Assert.Equal(3, hd.StateChangeTable.Count);
         Assert.Equal(MonitoringState.Missing, hd.StateChangeTable[1].MonitoringState);
         Assert.Equal(day.AddMinutes(1), hd.StateChangeTable[1].StartDate);
      }

      [Fact]
      public void ForeignFileHeaderIsRefused()
      {
         Directory.CreateDirectory(folder);
         // Plain text in place of the raw data table fails the header check on open.
         File.WriteAllText(Path.Combine(folder, "RawDataTable.his"), "not a table file");
         Assert.Throws<HDFileSignatureException>(() => hda.OpenForAppend(new List<string>()));
         // After the refused open, the store is closed, its files recreated, and reopened empty,
         // so there is no start date.
         hda.CloseForAppend();
         hda.RecreateFiles();
         hda.OpenForAppend(new List<string>());
         Assert.Null(hda.GetHistoricalDataStartDate());
      }
   }
}
