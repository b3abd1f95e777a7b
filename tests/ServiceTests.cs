/*
 * Runs the service in-process and talks to it through HardwareAccess over IPC remoting. The shared
 * fixture loads the machine settings, serves the service object on named channels and connects one
 * Hardware client, whose state arrives asynchronously, so the tests poll with WaitFor before
 * checking the radio and battery lists against machine.ini. Switching a radio is checked both in
 * the client's list and in the last state change of the historical store. A separate start test
 * builds the service on a folder with a damaged store and an ini with changed calibration values,
 * then checks that the store is rebuilt and the calibration written.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Threading;
using GalviTix;
using GalviTix.Power;
using GalviTix.Stubs;
using HardwareAccess;
using HistoricalDataFile;
using PAProgramAccess;
using Xunit;

namespace Tests
{
   /// <summary>
   /// The service object served as ipc://GalviTix/PAServiceAccess in this process, as Program.Main serves it,
   /// and HardwareAccess connected to it. Hardware is a process-wide singleton, so the tests share one.
   /// </summary>
   public class ServiceFixture : IDisposable
   {
      /// <summary>
      /// A folder per fixture holds the service's historical store; Dispose deletes it.
      /// </summary>
      public readonly string Folder = Path.Combine(Path.GetTempPath(), "ServiceTests" + Guid.NewGuid().ToString("N"));
      public readonly MachineSettings Settings = new MachineSettings(MachineSettings.DefaultPath);
      public readonly PAServiceAccess.Impl Service;
      public readonly Hardware Hardware;

      public ServiceFixture()
      {
         // Configuration and power schemes come from the same settings and are loaded before the
         // service object is built.
         ServiceConfig.Load(Settings);
         PowerSchemeManager.Instance().Load(Settings);
         // Named channels: Mono would give both the server and its own client channel the name "unix".
         ChannelServices.RegisterChannel(new IpcServerChannel("service", "GalviTix"), false);
         ChannelServices.RegisterChannel(new IpcClientChannel(new Hashtable { { "name", "client" } }, null), false);
         Service = new PAServiceAccess.Impl(new CurrentConfiguration(Settings), Folder);
         // The service's port is GalviTix, so publishing under this name gives the address in the
         // summary.
         RemotingServices.Marshal(Service, "PAServiceAccess");
         Hardware = Hardware.Create(Dispatcher.CurrentDispatcher, Hardware.ServicePort.PowerAssistantPort, 10);
      }

      public void Dispose()
      {
         // Hardware ends the process when told that the service stops, so its channel goes first
         // and Stop only ends the sampling.
         foreach (IChannel channel in ChannelServices.RegisteredChannels.OfType<IpcServerChannel>().Where(c => c.ChannelName != "service").ToList())
            ChannelServices.UnregisterChannel(channel);
         // Stop runs only after the client channels are gone, then the store is closed and its
         // folder removed.
         Service.Stop();
         HistoricalDataAccess.Instance.CloseForAppend();
         Directory.Delete(Folder, true);
      }
   }

   public class ServiceTests : IClassFixture<ServiceFixture>
   {
      readonly ServiceFixture fixture;

      public ServiceTests(ServiceFixture fixture)
      {
         this.fixture = fixture;
      }

      static void WaitFor(Func<bool> condition)
      {
         // Polls up to 100 times at 100 ms, about ten seconds; the last assert fails the test if
         // the condition never turned true.
         for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
         Assert.True(condition());
      }

      string FirstRadioId
      {
         // The first field of the first Radio entry in machine.ini is that radio's device id.
         get { return fixture.Settings.GetNumbered("Radio")[0][0]; }
      }

      [Fact]
      public void RegisteredClientGetsTheMachineState()
      {
         // The radio and battery lists reach the client asynchronously, so both must have arrived
         // before counting.
         WaitFor(() => fixture.Hardware.RadioList != null && fixture.Hardware._batteries.Get() != null);
         Assert.Equal(fixture.Settings.Get("SystemId", null), fixture.Hardware._systemID.Get());
         Assert.Equal(fixture.Settings.GetNumbered("Radio").Count, fixture.Hardware.RadioList.Count);
         Assert.Equal(fixture.Settings.GetNumbered("Battery").Count, fixture.Hardware._batteries.Get().Count);
      }

      [Fact]
      public void RadioSwitchedOffReachesClientAndStore()
      {
         WaitFor(() => fixture.Hardware.RadioList != null);
         // Other tests share this fixture and may have left the radio off, so it is switched on
         // first.
         if (fixture.Hardware.RadioList.First(r => r.DeviceId == FirstRadioId).RadioStatus == DeviceStatus.OFF)
            fixture.Hardware.EnableRadioDevice(FirstRadioId, true);
         WaitFor(() => fixture.Hardware.RadioList.First(r => r.DeviceId == FirstRadioId).RadioStatus == DeviceStatus.ON);

         Assert.True(fixture.Hardware.EnableRadioDevice(FirstRadioId, false));
         WaitFor(() => fixture.Hardware.RadioList.First(r => r.DeviceId == FirstRadioId).RadioStatus == DeviceStatus.OFF);

         // The switch is also recorded as a new state change, whose device state for this radio is
         // off.
         HistoricalData hd = HistoricalDataAccess.Instance.GetHistoricalData(null, null);
         // This lookup maps the radio's id to its device row.
         ulong row = hd.DeviceTable[FirstRadioId];
         Assert.False(hd.StateChangeTable.Last().DeviceStatesTable.Single(d => d.DeviceRowId == row).State);
      }

      [Fact]
      public void UnknownRadioIsRefused()
      {
         WaitFor(() => fixture.Hardware.RadioList != null);
         // A device id with no radio ends in DeviceNotFoundException on the client.
         Assert.Throws<DeviceNotFoundException>(() => fixture.Hardware.EnableRadioDevice("no such radio", false));
      }
   }
}

namespace Tests
{
   public class ServiceStartTests
   {
      [Fact]
      public void DamagedStoreIsRecreatedAndCalibrationRecorded()
      {
         string folder = Path.Combine(Path.GetTempPath(), "ServiceStartTests" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(folder);
         // Text in place of the state change table makes the existing store damaged.
         File.WriteAllText(Path.Combine(folder, "StateChangeTable.his"), "not a historical data file");
         string ini = Path.Combine(folder, "machine.ini");
         // A copy of machine.ini with only the PmcGain and PmcOffset lines replaced.
         File.WriteAllLines(ini, File.ReadAllLines(MachineSettings.DefaultPath)
            .Select(l => l.StartsWith("PmcGain=") ? "PmcGain=1.25" : l.StartsWith("PmcOffset=") ? "PmcOffset=-300" : l));
         MachineSettings settings = new MachineSettings(ini);
         ServiceConfig.Load(settings);
         PowerSchemeManager.Instance().Load(settings);

         // Building the service is enough: the checks below need no other call before Stop.
         PAServiceAccess.Impl service = new PAServiceAccess.Impl(new CurrentConfiguration(settings), folder);
         try
         {
            // The damaged store was replaced by one that already holds a state change.
            Assert.NotEmpty(HistoricalDataAccess.Instance.GetHistoricalData(null, null).StateChangeTable);
            // The service still has the file open until Stop, so it is read with shared read and
            // write.
            using (BinaryReader calibration = new BinaryReader(File.Open(Path.Combine(folder, "CalibrationDataTable.his"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
               // The two calibration values follow the header signature: gain first, then offset.
               calibration.BaseStream.Seek("HPHDCALI".Length, SeekOrigin.Begin);
               Assert.Equal(1.25, calibration.ReadDouble());
               Assert.Equal(-300, calibration.ReadDouble());
            }
         }
         finally
         {
            service.Stop();
            HistoricalDataAccess.Instance.CloseForAppend();
            Directory.Delete(folder, true);
         }
      }
   }
}
