/*
 * Registered as a bootstrap step, it watches the app event bus and, on the start message, launches
 * the news executable from the module folder a minute later.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Lemon.Core.Client;
using Lemon.Core.Client.Bootstrap;
using Lemon.Core.Client.Common;
namespace Lemon.News.Starter
{
    [Export(typeof(IBootstrap))]
    [ExportMetadata("Order", 2000)]
    [ExportMetadata("Name", "NewsClient")]
    public class Starter : IBootstrap
    {
        private Process _process = new Process();
        public Task RunAsync(AppLifeEventBus bus)
        {
            bus.ObserveOnDispatcher().Subscribe((AppLifeEventBusUri m) =>
            {
                if (m == "Start://Acc")
                {
                    string modulePath = LocationHelper.GetModulePath();
                   
                    _process.StartInfo.FileName = modulePath + "\\Lemon.News.exe";
                    // Start is deferred 60 seconds on a timer, so the handler returns at once; the
                    // process is listed as a child below before it has started.
                    Observable.Return<int>(1).Delay(TimeSpan.FromSeconds(60)).Subscribe(t=>_process.Start());
                    ClientEnvironment.ChildProcesses.Add(_process);

                }
            });
            return Task.FromResult(0);
        }
        
    }
}
