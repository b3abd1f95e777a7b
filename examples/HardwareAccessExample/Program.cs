using System;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Threading;
using HardwareAccess;
using PAProgramAccess;

namespace HardwareAccessExample
{
    /// <summary>
    /// Connects to the running service through HardwareAccess, prints what it reports, switches
    /// the first radio off and on, changes the power scheme and the simulated power source.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Dispatcher dispatcher = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread uiThread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            });
            uiThread.IsBackground = true;
            uiThread.Start();
            ready.WaitOne();

            // Under Mono a client channel is otherwise created for the first ipc:// call under the name "unix",
            // the same name Mono gives the IpcServerChannel that Hardware registers; a named one avoids the clash.
            ChannelServices.RegisterChannel(new IpcClientChannel(new System.Collections.Hashtable { { "name", "ipc client" } }, null), false);
            Hardware hw = Hardware.Create(dispatcher, Hardware.ServicePort.PowerAssistantPort, 10);
            Wait(() => hw._systemID.Get() != null && hw._batteries.Get() != null);

            Console.WriteLine("system id: " + hw._systemID.Get());
            Console.Write("batteries: " + Hardware.ToString(hw._batteries.Get()));
            Console.WriteLine("PMC: " + Hardware.ToString(hw._pmcData.Get()));
            Console.WriteLine("power scheme: " + hw.PowerScheme);
            PrintRadios(hw);

            RadioHardware radio = hw.RadioList.FirstOrDefault();
            if (radio != null)
            {
                DeviceStatus start = radio.RadioStatus;
                Console.WriteLine("switching " + radio.DeviceId + (start == DeviceStatus.ON ? " off" : " on"));
                hw.EnableRadioDevice(radio.DeviceId, start != DeviceStatus.ON);
                Wait(() => hw.RadioList.First().RadioStatus != start);
                PrintRadios(hw);
                Console.WriteLine("switching " + radio.DeviceId + " back");
                hw.EnableRadioDevice(radio.DeviceId, start == DeviceStatus.ON);
                Wait(() => hw.RadioList.First().RadioStatus == start);
                PrintRadios(hw);
            }

            PowerScheme scheme = hw.PowerScheme == PowerScheme.BestPower ? PowerScheme.BestPerformance : PowerScheme.BestPower;
            Console.WriteLine("setting power scheme " + scheme);
            hw.SetActivePowerScheme(scheme);
            Wait(() => hw.PowerScheme == scheme);
            Console.WriteLine("power scheme: " + hw.PowerScheme);

            SimulatedPowerSource source = hw._simulatedPowerSource.Get() == SimulatedPowerSource.Ac ? SimulatedPowerSource.Battery : SimulatedPowerSource.Ac;
            Console.WriteLine("setting simulated power source " + source);
            hw.SetSimulatedPowerSource(source);
            Wait(() => hw._simulatedPowerSource.Get() == source);
            Console.Write("batteries: " + Hardware.ToString(hw._batteries.Get()));
            Console.WriteLine("on AC: " + hw.OnAC);
        }

        // Mono's Dispatcher.Invoke(Delegate, object) is not implemented, so Hardware's events do not fire
        // here; the values they carry are stored all the same and are read back.
        static void PrintRadios(Hardware hw)
        {
            hw.RadioList.ForEach(r => Console.WriteLine("radio " + r.DeviceId + " (" + r.FriendlyName + "): " + r.RadioStatus));
        }

        // The service answers on its own thread, so each change is awaited for up to 5 seconds.
        static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 50 && !done(); i++)
                Thread.Sleep(100);
        }
    }
}
