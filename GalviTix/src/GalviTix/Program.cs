/*
 * Starts the service process. Settings are loaded first and used to fill ServiceConfig and the
 * power scheme manager. An IPC channel named "GalviTix" is then opened, and a single Impl object
 * is published on it as "PAServiceAccess". The main thread blocks until Ctrl+C and then stops the
 * service before returning.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using SyreZa;
using GalviTix.Power;
using GalviTix.Stubs;
using HistoricalDataFile;

namespace GalviTix
{
    static class Program
    {
        /// <summary>
        /// Serves ipc://GalviTix/PAServiceAccess until Ctrl+C, recording into the historical store.
        /// </summary>
        static void Main(string[] args)
        {
            MachineSettings settings = new MachineSettings(MachineSettings.DefaultPath);
            ServiceConfig.Load(settings);
            // Loaded before the service object is built, because Impl's constructor subscribes to
            // PowerSchemeChanged on this same instance.
            PowerSchemeManager.Instance().Load(settings);

            IDictionary props = new Hashtable();
            props["name"] = "ipc";
            props["portName"] = "GalviTix";
            ChannelServices.RegisterChannel(new IpcChannel(props, null, null), false);

            PAServiceAccess.Impl service = new PAServiceAccess.Impl(new CurrentConfiguration(settings), HistoricalDataAccess.DefaultFolder);
            RemotingServices.Marshal(service, "PAServiceAccess");
            Logger.WriteInfo("Service started.");
            Console.WriteLine("GalviTix serves ipc://GalviTix/PAServiceAccess (log: " + Logger.LogFile + "). Ctrl+C stops it.");

            ManualResetEvent stop = new ManualResetEvent(false);
            // Setting e.Cancel keeps Ctrl+C from ending the process at once. Main therefore gets
            // past WaitOne and calls service.Stop, which notifies clients and waits for queued
            // calls to finish.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            service.Stop();
            Logger.WriteInfo("Service stopped.");
        }
    }
}
