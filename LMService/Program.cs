/*
 * Loads a service component from disk and keeps it running until told to stop. The newest Service*
 * folder under the App folder beside this program's parent directory goes into a MEF catalog, and
 * its "ServiceEntry" export is started. Two background threads then share one
 * ManualResetEventSlim, and Stop runs on the main thread once either of them sets it.
 */
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;

namespace LMService
{
    /// <summary>
    /// The local service host: runs the "ServiceEntry" export of the newest App/Service_* folder
    /// until Ctrl+C, SIGTERM or the end of its input.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var app = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App");
            // Folder names are compared as text, so Service_2 sorts above Service_10 and is
            // chosen; First throws when no folder matches.
            var serviceDir = Directory.GetDirectories(app, "Service*").OrderByDescending(d => Path.GetFileName(d)).First();
            var container = new CompositionContainer(new DirectoryCatalog(serviceDir));
            // GetExportedValue throws unless exactly one "ServiceEntry" export exists; dynamic
            // binds Start and Stop by name at run time, so the export needs no shared interface.
            dynamic entry = container.GetExportedValue<object>("ServiceEntry");
            entry.Start();
            Console.WriteLine("service started from " + serviceDir);

            var stop = new ManualResetEventSlim();
            // The threads are background threads, so one still waiting cannot keep the process
            // alive after Main returns.
            new Thread(() => { UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) }); stop.Set(); }) { IsBackground = true }.Start();
            // ReadLine returns null at end of input, such as a closed pipe; other lines are read
            // and dropped.
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();
            entry.Stop();
            Console.WriteLine("service stopped");
        }
    }
}
