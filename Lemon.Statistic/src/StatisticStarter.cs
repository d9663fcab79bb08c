/*
 * Hooks into application startup to send one statistics report for each lifecycle message whose
 * scheme is Started, ignoring case.
 */
using System;
using System.Threading.Tasks;
using Lemon.Core.Client.Bootstrap;
using Lemon.Core.Client.Container;
using System.ComponentModel.Composition;
using System.Reactive.Linq;

namespace Lemon.Statistic
{
    [Export(typeof(IBootstrap))]
    [ExportMetadata("Order", 2000)]
    [ExportMetadata("Name", "StatisticStarter")]
    public class StatisticStarter : IBootstrap
    {
        public Task RunAsync(AppLifeEventBus bus)
        {
            bus.Where(
                m => m.Scheme.Equals("Started", StringComparison.OrdinalIgnoreCase))
            .Subscribe((msg) =>
            {
                // The reporter is resolved from the container on each message; a scheme of Started
                // and a host of app give the text Started:\\app.
                LMContainer.Instance.Resolve<StatisticReporter>()
                .Send(msg.Scheme + ":\\\\" + msg.Host);
            });

            return Task.FromResult(0);
        }
    }
}
