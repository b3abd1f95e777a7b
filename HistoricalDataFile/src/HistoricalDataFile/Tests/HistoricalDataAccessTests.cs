/*
 * Exercises the historical data store through the HistoricalDataAccess singleton by driving its
 * open, append, read and close calls and checking counts, dates and device names, throwing a bare
 * Exception on the first mismatch. The tests work on the four table files in a shared folder and
 * damage them on purpose: they overwrite one with text or cut bytes from its end, then reopen it
 * to check how much data is still read back. TestAll runs the steps in a fixed order. Each step
 * depends on the files and on the FakeApi state that the step before it leaves behind.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace HistoricalDataFile.Tests
{
   public partial class HistoricalDataAccessTests {
      /// <summary>
      /// The folder is built by plain string concatenation with backslashes under the common
      /// application data folder, so it ends in a separator and each table path below is just the
      /// folder plus a file name.
      /// </summary>
      static readonly string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\HPPA\Historical Data\";
      /// <summary>
      /// All four table paths share the folder above; DeleteFiles removes exactly these four and
      /// nothing else in that folder.
      /// </summary>
      readonly static string DeviceTableFilePath = folder + @"DeviceTable.his";
      readonly static string StateChangeTableFilePath = folder + @"StateChangeTable.his";
      readonly static string RawDataTableFilePath = folder + @"RawDataTable.his";
      readonly static string DeviceStateTableFilePath = folder + @"DeviceStateTable.his";

      /// <summary>
      /// The existence check keeps this a no-op when the file is absent, so DeleteFiles can run
      /// before any file has been created.
      /// </summary>
      void DeleteFile(string filePath) {
         if (File.Exists(filePath))
            File.Delete(filePath);
      }

      /// <summary>
      /// The StreamWriter path constructor creates or overwrites the file, so the whole table,
      /// header included, is replaced by one line of text rather than having text appended.
      /// </summary>
      void CorruptFile(string filePath) {
         using (StreamWriter fs = new StreamWriter(filePath))
            fs.WriteLine("foobars");
      }

      /// <summary>
      /// Shortens the file by the given number of bytes from its end to mimic a record that was
      /// only partly written. FileMode.Open requires the file to exist, and a byte count larger
      /// than the current length makes the new length negative, which SetLength rejects with an
      /// exception.
      /// </summary>
      void DeletePartOfRecord(string filePath, UInt64 bytes) {
         using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Write))
            fs.SetLength(fs.Length - (long)bytes);
      }

      /// <summary>
      /// Removes all four tables so the next step starts from an empty store; missing files are
      /// skipped by DeleteFile.
      /// </summary>
      void DeleteFiles() {
         DeleteFile(DeviceTableFilePath);
         DeleteFile(StateChangeTableFilePath);
         DeleteFile(RawDataTableFilePath);
         DeleteFile(DeviceStateTableFilePath);
      }

      /// <summary>
      /// Checks the device names written to the headers and how a bad signature is reported. It
      /// expects FakeApi to report three devices at first, and it leaves FakeApi.State incremented
      /// and the files recreated for TestReadWrite.
      /// </summary>
      void TestFileHeaders() {
         HistoricalDataAccess hda = HistoricalDataAccess.Instance;

         // testing the signatures
         // here we check whether the signatures are written correctly to the corresponding file headers
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         // The device table must hold exactly the three reported names, in the order checked
         // below.
         if (hda.DeviceTable.Count != 3)
            throw new Exception();
         if (hda.DeviceTable[0] != "FakeDevice1")
            throw new Exception();
         if (hda.DeviceTable[1] != "FakeDevice2")
            throw new Exception();
         if (hda.DeviceTable[2] != "FakeDevice3")
            throw new Exception();
         hda.CloseForAppend();
         // The files exist now, so this second open reads the headers back instead of creating
         // them, and it must succeed without an exception.
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         hda.CloseForAppend();

         // corrupting a device table will not cause a problem, but state change table will
         CorruptFile(StateChangeTableFilePath);
         // The throw inside the try is reached only if OpenForAppend returns normally. It throws a
         // plain Exception, which the HDFileSignatureException handler does not catch, so the test
         // fails unless the signature error is raised.
         try {
            hda.OpenForAppend(FakeApi.GetSupportedDevices());
            throw new Exception();
         }
         catch (HDFileSignatureException) {
         }
         // CloseForAppend is still called after the failed open, so the test expects it to
         // tolerate a store whose open threw partway through.
         hda.CloseForAppend();

         // if one of the files causes an exception, we must remove all files
         // here we recreate the files
         hda.RecreateFiles();
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         hda.CloseForAppend();

         // here we change the device in the table
         FakeApi.State++;
         // After the increment FakeApi reports a fourth device; the test expects it to be appended
         // at index 3 with the first three names kept at their old indices.
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         if (hda.DeviceTable.Count != 4)
            throw new Exception();
         if (hda.DeviceTable[0] != "FakeDevice1")
            throw new Exception();
         if (hda.DeviceTable[1] != "FakeDevice2")
            throw new Exception();
         if (hda.DeviceTable[2] != "FakeDevice3")
            throw new Exception();
         if (hda.DeviceTable[3] != "FakeDevice4")
            throw new Exception();
         hda.CloseForAppend();
      }

      /// <summary>
      /// Covers appending state changes, reading them back with and without a date range, and
      /// recovering after the tables are truncated. The files left by TestFileHeaders must hold no
      /// state changes, because the first check expects a null start date.
      /// </summary>
      void TestReadWrite() {
         HistoricalDataAccess hda = HistoricalDataAccess.Instance;

         hda.OpenForAppend(FakeApi.GetSupportedDevices());

         // if there is no data, then the start date is null
         {
            DateTime? date = hda.GetHistoricalDataStartDate();
            if (date != null)
               throw new Exception();
         }

         // if there is no data, at least there must be a root transition
         {
            // On an empty store this only has to return without throwing; its content is not
            // checked.
            HistoricalData hd = hda.GetHistoricalData(null, null);
         }

         // we add 1 unmonitored transition
         {
            // The constructor arguments are positional: the start time comes first, then the raw
            // data list (null here), the state enums, a number and a flag, and last the device
            // state list (null here).
            StateChange sc = new StateChange(
                new DateTime(2008, 1, 1), // date and time of the beginning of the state
                null,                     // raw data table found in this system state
                SystemState.Unknown,
                MonitoringState.Error,
                DataSource.PMC,
                PowerSource.Unknown,
                BatteryState.Unknown,
                PowerPlan.Unknown,        // we do not have a device table for this section, so we cannot tell what is the device state for this
                Aero.Unknown,
                0,
                false,                    // finish reason - 0 - normal shutdown, 1 - abnormal (failure), 2 - no more power (battery only)
                null
            );                           // device table (if available) for this system state

            // After one unmonitored entry, the start date must equal that entry's start time and a
            // full read must return exactly one state change.
            hda.AddUnmonitoredOrErrorMeasurement(sc);

            {
               DateTime? date = hda.GetHistoricalDataStartDate();
               if (date == null || (DateTime)date != new DateTime(2008, 1, 1))
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 1)
                  throw new Exception();
            }
         }

         hda.CloseForAppend();
         // Recreating the files drops the 2008-1-1 entry, so the earliest start time becomes
         // 2008-2-2 in the checks that follow.
         hda.RecreateFiles();
         hda.OpenForAppend(FakeApi.GetSupportedDevices());

         // this time we test a state change with some data in the RawDataTable
         {
            List<RawData> raw = new List<RawData>();
            raw.Add(new RawData(10, 0, new DateTime(2008, 3, 3)));
            StateChange sc = new StateChange(
                new DateTime(2008, 2, 2),
                raw,
                SystemState.S5,
                MonitoringState.Unmonitored,
                DataSource.PMC,
                PowerSource.Unknown,
                BatteryState.Unknown,
                PowerPlan.Unknown,
                Aero.Unknown,
                0,
                false,
                null
            );

            // The new 2008-2-2 entry carries one raw point dated 2008-3-3, later than its own
            // start time, and the test still expects a single state change.
            hda.AddUnmonitoredOrErrorMeasurement(sc);

            {
               DateTime? date = hda.GetHistoricalDataStartDate();
               if (date == null || (DateTime)date != new DateTime(2008, 2, 2))
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 1)
                  throw new Exception();
            }
         }

         // let's add another unmonitored transition
         {
            List<RawData> raw = new List<RawData>();
            raw.Add(new RawData(10, 0, new DateTime(2008, 5, 5)));
            StateChange sc = new StateChange(
                new DateTime(2008, 4, 4),
                raw,
                SystemState.S5,
                MonitoringState.Unmonitored,
                DataSource.PMC,
                PowerSource.Unknown,
                BatteryState.Unknown,
                PowerPlan.Unknown,
                Aero.Unknown,
                0,
                false,
                null
            );

            hda.AddUnmonitoredOrErrorMeasurement(sc);

            {
               DateTime? date = hda.GetHistoricalDataStartDate();
               if (date == null || (DateTime)date != new DateTime(2008, 2, 2))
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               // The test expects three state changes after this second unmonitored entry, not
               // two, while the start date stays at 2008-2-2 because the new entry is later.
               if (hd.StateChangeTable.Count != 3)
                  throw new Exception();
            }
         }

         // let's finally check the device table. for this we need to prepare some boolean array
         List<DeviceState> devices = new List<DeviceState>();
         // This list is shared by every monitored state change that follows: device 1 off and
         // device 3 on.
         devices.Add(new DeviceState(1, false));
         devices.Add(new DeviceState(3, true));
         {
            StateChange sc = new StateChange(
                new DateTime(2008, 5, 5),
                null,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.PMC,
                PowerSource.DC,
                BatteryState.Discharging,
                PowerPlan.HPOptimized,
                Aero.Enabled,
                0,
                false,
                devices
            );

            // Monitored data goes through AddMeasurement rather than
            // AddUnmonitoredOrErrorMeasurement, and the count rises from 3 to 4.
            hda.AddMeasurement(sc);

            {
               DateTime? date = hda.GetHistoricalDataStartDate();
               if (date == null || (DateTime)date != new DateTime(2008, 2, 2))
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 4)
                  throw new Exception();
            }
         }

         // monitored transition with raw data
         {
            List<RawData> raw = new List<RawData>();
            raw.Add(new RawData(10, 0, new DateTime(2008, 6, 6)));
            raw.Add(new RawData(10, 0, new DateTime(2008, 7, 7)));
            StateChange sc = new StateChange(
                new DateTime(2008, 5, 5),
                raw,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.PMC,
                PowerSource.DC,
                BatteryState.Discharging,
                PowerPlan.HPOptimized,
                Aero.Enabled,
                0,
                false,
                devices
            );

            // Same start time and same state values as the entry added before, now with two raw
            // points; the test expects the count to stay at 4.
            hda.AddMeasurement(sc);

            {
               DateTime? date = hda.GetHistoricalDataStartDate();
               if (date == null || (DateTime)date != new DateTime(2008, 2, 2))
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 4)
                  throw new Exception();
            }
         }

         {
            List<RawData> raw = new List<RawData>();
            raw.Add(new RawData(10, 0, new DateTime(2008, 8, 8)));
            raw.Add(new RawData(10, 0, new DateTime(2008, 9, 9)));
            StateChange sc = new StateChange(
                new DateTime(2008, 7, 7),
                raw,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.PMC,
                PowerSource.AC,
                BatteryState.Charging,
                PowerPlan.HPOptimized,
                Aero.Enabled,
                0,
                false,
                devices
            );

            // The power source and battery state differ from the previous entry (AC and Charging
            // instead of DC and Discharging), and the count is expected to grow to 5.
            hda.AddMeasurement(sc);

            {
               DateTime? date = hda.GetHistoricalDataStartDate();
               if (date == null || (DateTime)date != new DateTime(2008, 2, 2))
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 5)
                  throw new Exception();
            }

            // reading data by some index
            {
               // With only a lower bound of 2008-6-6 the test expects two state changes, and with
               // both bounds on 2008-6-6 it expects one. The range therefore selects state changes
               // by date rather than returning everything.
               HistoricalData hd = hda.GetHistoricalData(new DateTime(2008, 6, 6), null);
               if (hd.StateChangeTable.Count != 2)
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(new DateTime(2008, 6, 6), new DateTime(2008, 6, 6));
               if (hd.StateChangeTable.Count != 1)
                  throw new Exception();
            }
         }

         hda.CloseForAppend();

         // now due to some reason (bad programmer in our code), the length of the file is 1 byte more, so let's delete 1 byte from the end
         DeletePartOfRecord(StateChangeTableFilePath, 1);
         // With one byte cut from the end of the state change table, reopening is expected to drop
         // the damaged last record and read back 4 of the 5 entries.
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         {
            HistoricalData hd = hda.GetHistoricalData(null, null);
            if (hd.StateChangeTable.Count != 4)
               throw new Exception();
         }

         // now let's write a new entry
         {
            List<RawData> raw = new List<RawData>();
            raw.Add(new RawData(10, 0, new DateTime(2008, 10, 10)));
            raw.Add(new RawData(10, 0, new DateTime(2008, 11, 11)));
            StateChange sc = new StateChange(
                new DateTime(2008, 9, 9),
                raw,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.PMC,
                PowerSource.AC,
                BatteryState.Charging,
                PowerPlan.HPOptimized,
                Aero.Enabled,
                0,
                false,
                devices
            );

            // Appending after that recovery brings the count back to 5, so the new record is
            // expected to land where the dropped one ended.
            hda.AddMeasurement(sc);

            {
               DateTime? date = hda.GetHistoricalDataStartDate();
               if (date == null || (DateTime)date != new DateTime(2008, 2, 2))
                  throw new Exception();
            }

            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 5)
                  throw new Exception();
            }
         }
         hda.CloseForAppend();

         // let's make the file smaller again
         DeletePartOfRecord(DeviceStateTableFilePath, 9);

         // device table is not that important
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         {
            // Cutting 9 bytes from the device state table is expected to lose one state change on
            // reopen, leaving 4.
            HistoricalData hd = hda.GetHistoricalData(null, null);
            if (hd.StateChangeTable.Count != 4)
               throw new Exception();
         }
         hda.CloseForAppend();

         // A further 19 bytes from the device state table is expected to leave 3 state changes.
         DeletePartOfRecord(DeviceStateTableFilePath, 19);
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         {
            HistoricalData hd = hda.GetHistoricalData(null, null);
            if (hd.StateChangeTable.Count != 3)
               throw new Exception();
         }
         hda.CloseForAppend();

         // let's again destroy full file and make it little
         DeletePartOfRecord(StateChangeTableFilePath, 1);
         // Cutting one more byte from the state change table is expected to leave 2 state changes.
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         {
            HistoricalData hd = hda.GetHistoricalData(null, null);
            if (hd.StateChangeTable.Count != 2)
               throw new Exception();
         }

         // let's add one last state change with no raw data
         {
            StateChange sc = new StateChange(
                new DateTime(2008, 12, 12),
                null,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.PMC,
                PowerSource.AC,
                BatteryState.Charging,
                PowerPlan.HPOptimized,
                Aero.Enabled,
                0,
                false,
                devices
            );

            // This entry has no raw data; the test expects it to be added as a third state change.
            hda.AddMeasurement(sc);
            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 3)
                  throw new Exception();
            }
         }

         // let's make a change with some raw data
         {
            List<RawData> raw = new List<RawData>();
            raw.Add(new RawData(10, 0, new DateTime(2009, 1, 1)));
            raw.Add(new RawData(10, 0, new DateTime(2009, 2, 2)));
            StateChange sc = new StateChange(
                new DateTime(2009, 2, 2),
                raw,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.PMC,
                PowerSource.AC,
                BatteryState.Charging,
                PowerPlan.HPOptimized,
                Aero.Enabled,
                0,
                false,
                devices
            );

            // Its state values match the last entry, and the test expects no new entry: the count
            // stays 3 and the last entry now holds these two raw points.
            hda.AddMeasurement(sc);
            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 3)
                  throw new Exception();
               if (hd.StateChangeTable[2].RawDataTable.Count != 2)
                  throw new Exception();
            }
         }
         hda.CloseForAppend();

         // let's erase last raw data entry, that should make this state change file unreadable
         DeletePartOfRecord(RawDataTableFilePath, 1);
         // After one byte is cut from the raw data table, the test expects all three state changes
         // to remain and the last one to keep only one of its two raw points.
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         {
            HistoricalData hd = hda.GetHistoricalData(null, null);
            if (hd.StateChangeTable.Count != 3)
               throw new Exception();
            if (hd.StateChangeTable[2].RawDataTable.Count != 1)
               throw new Exception();

            // let's add valid raw data point
            {
               List<RawData> raw = new List<RawData>();
               raw.Add(new RawData(10, 0, new DateTime(2009, 3, 3)));
               raw.Add(new RawData(10, 0, new DateTime(2009, 4, 4)));
               StateChange sc = new StateChange(
                   new DateTime(2009, 4, 4),
                   raw,
                   SystemState.S0,
                   MonitoringState.Monitored,
                   DataSource.PMC,
                   PowerSource.AC,
                   BatteryState.Charging,
                   PowerPlan.HPOptimized,
                   Aero.Enabled,
                   0,
                   false,
                   devices
               );

               // Same state values as the last entry again; the test expects its raw list to grow
               // from 1 to 3 with no new state change.
               hda.AddMeasurement(sc);
               {
                  // hd is reassigned here rather than redeclared, because a variable named hd
                  // already exists in the enclosing block.
                  hd = hda.GetHistoricalData(null, null);
                  if (hd.StateChangeTable.Count != 3)
                     throw new Exception();
                  if (hd.StateChangeTable[2].RawDataTable.Count != 3)
                     throw new Exception();
               }
            }
         }
         hda.CloseForAppend();

         // let's add one more valid transition in the hpprgtm table
         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         {
            List<RawData> raw = new List<RawData>();
            raw.Add(new RawData(10, 0, new DateTime(2009, 5, 5)));
            raw.Add(new RawData(10, 0, new DateTime(2009, 6, 6)));
            StateChange sc = new StateChange(
                new DateTime(2009, 6, 6),
                raw,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.PMC,
                PowerSource.AC,
                BatteryState.Charging,
                PowerPlan.HPOptimized,
                Aero.Disabled,
                0,
                false,
                devices
            );

            // Aero.Disabled differs from the last entry, and the test expects a fourth state
            // change. It also expects the third entry's raw count to reach 5 and to stay at 5
            // after the next append.
            hda.AddMeasurement(sc);
            {
               HistoricalData hd = hda.GetHistoricalData(null, null);
               if (hd.StateChangeTable.Count != 4)
                  throw new Exception();
               if (hd.StateChangeTable[2].RawDataTable.Count != 5)
                  throw new Exception();

               // let's finally add also one transition from the new table
               {
                  // raw and sc are reused from the enclosing block. The test expects the count to
                  // stay 4 and the new fourth entry to hold exactly these two points.
                  raw = new List<RawData>();
                  raw.Add(new RawData(10, 0, new DateTime(2009, 7, 7)));
                  raw.Add(new RawData(10, 0, new DateTime(2009, 8, 8)));
                  sc = new StateChange(
                      new DateTime(2009, 8, 8),
                      raw,
                      SystemState.S0,
                      MonitoringState.Monitored,
                      DataSource.PMC,
                      PowerSource.AC,
                      BatteryState.Charging,
                      PowerPlan.HPOptimized,
                      Aero.Disabled,
                      0,
                      false,
                      devices
                  );

                  hda.AddMeasurement(sc);
                  {
                     hd = hda.GetHistoricalData(null, null);
                     if (hd.StateChangeTable.Count != 4)
                        throw new Exception();
                     if (hd.StateChangeTable[2].RawDataTable.Count != 5)
                        throw new Exception();
                     if (hd.StateChangeTable[3].RawDataTable.Count != 2)
                        throw new Exception();
                  }
               }
            }
         }
         hda.CloseForAppend();
      }

      /// <summary>
      /// Appends 300000 monitored state changes with 10 raw points each, and a shared clock
      /// advances one minute per point. State change j therefore starts 10*(j+1) minutes after
      /// 2000-01-01: j=0 starts at minute 10 and the last one at minute 3000000. OpenForAppend must
      /// be called first.
      /// </summary>
      void CreateBigFile() {
         DateTime date = new DateTime(2000, 1, 1);

         for (int j = 0; j < 300000; j++) {   // writing 300000 state changes
            // writing 10 raw data points with different time
            List<RawData> raw = new List<RawData>();
            for (int i = 0; i < 10; i++) {
               date = date.AddMinutes(1);
               // The raw value runs 0, 10, ... 90 within each state change; the second argument is
               // always 0.
               raw.Add(new RawData((uint)(i * 10), 0, date));
            }

            // writing device table with 2 devices
            List<DeviceState> ds = new List<DeviceState>();
            // Both devices are on for even j and off for odd j, so the device states change from
            // one state change to the next.
            bool state = j % 2 == 0;
            ds.Add(new DeviceState(1, state));
            ds.Add(new DeviceState(2, state));

            StateChange sc = new StateChange(
                date,    // state change begin
                raw,
                SystemState.S0,
                MonitoringState.Monitored,
                DataSource.Battery,
                PowerSource.DC,
                BatteryState.Discharging,
                PowerPlan.HPOptimized,
                Aero.Enabled,
                0,
                false,
                ds
            );

            // The date passed as the start time is the time of the tenth raw point, so each state
            // change starts at its own last sample.
            HistoricalDataAccess.Instance.AddMeasurement(sc);
         }
      }

      /// <summary>
      /// Builds the large store and times three reads of it with DateTime.Now; the result sets are
      /// not checked.
      /// </summary>
      void BigFileTest() {
         HistoricalDataAccess hda = HistoricalDataAccess.Instance;

         DateTime openTime = DateTime.Now;

         hda.OpenForAppend(FakeApi.GetSupportedDevices());
         CreateBigFile();

         DateTime closeTime = DateTime.Now;

         {
            // Minute 2900001 is the first raw point of state change j=290000, which starts at
            // minute 2900010. The lower bound thus falls near the start of the final 10000 of the
            // 300000 state changes.
            HistoricalData hd = hda.GetHistoricalData(new DateTime(2000, 1, 1).AddMinutes(2900001), null);
         }

         DateTime firstTime = DateTime.Now;

         {
            // Minute 2400001 is the first raw point of j=240000, about the final 60000 state
            // changes.
            HistoricalData hd = hda.GetHistoricalData(new DateTime(2000, 1, 1).AddMinutes(2400001), null);
         }

         DateTime secondTime = DateTime.Now;

         {
            HistoricalData hd = hda.GetHistoricalData(null, null);
         }

         DateTime allTime = DateTime.Now;

         // time_open covers OpenForAppend plus writing all 300000 entries; the other three spans
         // each cover one GetHistoricalData call, running from the narrowest range to the full
         // store.
         TimeSpan time_open = closeTime - openTime;
         TimeSpan time_first = firstTime - closeTime;
         TimeSpan time_second = secondTime - firstTime;
         TimeSpan time_all = allTime - secondTime;

         hda.CloseForAppend();
      }

      /// <summary>
      /// The order matters. Deleting first gives UsageExample and the header test a fresh store,
      /// and TestReadWrite runs straight after TestFileHeaders because it reuses that step's files
      /// and FakeApi state. The final delete leaves no table files behind.
      /// </summary>
      void TestAll() {
         DeleteFiles();
         UsageExample.Run();
         DeleteFiles();
         TestFileHeaders();
         TestReadWrite();
         DeleteFiles();
      }

      /// <summary>
      /// Entry point; each call uses a new test object, but HistoricalDataAccess.Instance and
      /// FakeApi.State are shared across calls.
      /// </summary>
      public static void Test() {
         new HistoricalDataAccessTests().TestAll();
      }
   }
}
