/*
 * Checks the startup side of the client: composing the built install tree, the WebSocket app state
 * service that coordinates running clients through a hub, and the statistic starter.
 * InstallTreeTests creates a separate application domain based at out/App and runs
 * InstallTreeProbe.Compose inside it. The probe returns a string array, which crosses the domain
 * boundary by value, and the test only looks for entries in it. The app state tests talk to the
 * hub that Hub.EnsureStarted provides on localhost:8888. The statistic test raises lifecycle
 * events and polls the HTTP service on localhost:8780 for the record they caused.
 */
using Lemon.Acc.Service;
using Lemon.Core.Client;
using Lemon.Core.Client.Bootstrap;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using Lemon.Statistic;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using ValteTia.Startup.Core.WsService;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Composes the built install tree out/App inside an application domain based there, by the
    /// rules StartupClient.OnStartup follows (StartupClient itself cannot load under Mono: its
    /// InitApp signature needs WPF's PresentationFramework, which Mono lacks).
    /// </summary>
    public class InstallTreeProbe : MarshalByRefObject
    {
        /// <summary>
        /// Picks the folder whose name sorts last as text, so Core_2 wins over Core_1, but Core_9
        /// also outranks Core_10. An empty sequence makes First throw.
        /// </summary>
        private static string Highest(IEnumerable<string> dirs) => dirs.OrderByDescending(d => Path.GetFileName(d)).First();

        public string[] Compose()
        {
            var app = AppDomain.CurrentDomain.BaseDirectory;
            // OpenExeConfiguration opens the .config file beside the given assembly path, here the
            // startup assembly inside the install tree.
            var settings = ConfigurationManager.OpenExeConfiguration(Path.Combine(app, "ValteTia.Startup.Core.dll")).AppSettings.Settings;
            ClientEnvironment.ConfigPath = settings["ConfigBasePath"].Value;
            var builder = new LMContainerBuilder();
            builder.UseLogger(new TestLogger());
            foreach (var prefix in new[] { "Core", "config" })
            {
                // The prefix match ignores case, so core_2 counts as a Core folder. If no folder
                // matches, Highest throws and composition stops.
                builder.UseCatalog(new DirectoryCatalog(Highest(Directory.GetDirectories(app).Where(d => Path.GetFileName(d).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))));
            }
            foreach (var root in new[] { "Module", "Plugin" })
            {
                // The ledger window module (AccUI) is WPF, which Mono cannot load.
                foreach (var module in Directory.GetDirectories(Path.Combine(app, root)).GroupBy(d => Path.GetFileName(d).Split('_')[0]).Where(g => g.Key != "AccUI"))
                {
                    builder.UseCatalog(new DirectoryCatalog(Highest(module)));
                }
            }
            // Builds the container from the logger and the catalogs added above, after which
            // LMContainer.Instance resolves from them.
            builder.Build();
            var container = LMContainer.Instance;
            var facts = new List<string>
            {
                "startUri=" + settings["StartUri"].Value,
                "version=" + settings["version"].Value,
                "endpoint=" + settings["WebSocketAppStateEndpoint"].Value,
                "menuUrl=" + container.Resolve<IConfigure>("ServerConfig").Get("acc.menuUrl"),
                "loader=" + container.Resolve<IConfigureLoader>().GetType().Name,
                "accountSets=" + container.Resolve<IAccountSetService>().GetType().Name,
                "signIn=" + container.Resolve<Lemon.Account.Service.ISignInManager>().GetType().Name,
                "statistic=" + container.Resolve<Lemon.Statistic.StatisticReporter>().GetType().Name,
            };
            // The bootstrap entries are sorted so their position in the result does not depend on
            // the order the container yields them.
            facts.AddRange(container.ResolveMany<IBootstrap, IBootstrapData>().Select(b => $"bootstrap={b.Metadata.Name}:{b.Metadata.Order}").OrderBy(f => f));
            return facts.ToArray();
        }
    }

    /// <summary>
    /// Runs in an xunit run of its own (test.sh): Mono does not keep application domains apart, so
    /// the probe's domain would disturb the assemblies other tests loaded.
    /// </summary>
    public class InstallTreeTests
    {
        [Fact]
        public void InstallTreeComposesCoreConfigModulesAndPlugins()
        {
            var app = Path.Combine(Repo.Root, "out", "App");
            // ApplicationBase makes out/App the new domain's BaseDirectory, which Compose reads to
            // find the install tree and its config.
            var domain = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = app });
            // Loads the probe type from this test assembly's file into the new domain. Because
            // InstallTreeProbe derives from MarshalByRefObject, the unwrapped object is a proxy,
            // and Compose runs inside that domain.
            var facts = ((InstallTreeProbe)domain.CreateInstanceFromAndUnwrap(typeof(InstallTreeProbe).Assembly.Location, typeof(InstallTreeProbe).FullName)).Compose();
            Assert.Contains("startUri=start://acc", facts);
            Assert.Contains("version=1.0.0.0", facts);
            Assert.Contains("endpoint=ws://localhost:8888/chl", facts);
            Assert.Contains("menuUrl=http://localhost:8780/acc/menu", facts);
            Assert.Contains("loader=ConfigureLoader", facts);
            Assert.Contains("accountSets=AccountSetService", facts);
            Assert.Contains("signIn=SignInManager", facts);
            Assert.Contains("statistic=StatisticReporter", facts);
            Assert.Contains("bootstrap=NewsClient:2000", facts);
            Assert.Contains("bootstrap=StatisticStarter:2000", facts);
            // AccUI is left out of composition, but it must still be present in the built tree.
            Assert.True(File.Exists(Path.Combine(app, "Module", "AccUI_1", "Lemon.Acc.UI.dll")));
        }

    }

    public class StartupTests
    {
        [Fact]
        public void AppStateServiceLinesOnAndHearsTheHub()
        {
            // Both services open the same hub URL, so the hub sees two clients that will claim the
            // same start URI.
            Hub.EnsureStarted();
            var first = new WebSocketAppStateService(new TestLogger());
            var second = new WebSocketAppStateService(new TestLogger());
            // Down messages go into blocking queues, so each step can wait up to three seconds and
            // fail instead of hanging.
            var firstDown = new BlockingCollection<string>();
            var secondDown = new BlockingCollection<string>();
            var opened = new BlockingCollection<string>();
            first.SubscribeDown(r => firstDown.Add(r.Data));
            second.SubscribeDown(r => secondDown.Add(r.Data));
            // Only the first channel records its Done value, and "ok" confirms the channel opened.
            first.CreateChannel("ws://localhost:8888/chl").Done(opened.Add);
            second.CreateChannel("ws://localhost:8888/chl");
            first.Connect();
            second.Connect();
            Assert.True(opened.TryTake(out var ok, 3000));
            Assert.Equal("ok", ok);

            var online = first.Online("start://acc");
            Assert.True(firstDown.TryTake(out var answer, 3000));
            Assert.Equal("start://acc", answer);
            // The reply came before the returned stream had a subscriber, which still gets it.
            Assert.Equal("start://acc", online.Timeout(TimeSpan.FromSeconds(3)).First());

            // The same client started again is told to close; the running one to show itself.
            second.Online("start://acc");
            // Each client's reply is read from its own queue, so the order in which the two arrive
            // does not matter.
            Assert.True(secondDown.TryTake(out var close, 3000));
            Assert.Equal("Close://App", close);
            Assert.True(firstDown.TryTake(out var show, 3000));
            Assert.Equal("Show://acc", show);

            // sendOne hands a start URI to the named client, here the sender itself.
            typeof(WebSocketAppStateService).GetMethod("SendOne", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(first, new object[] { "//news" });
            Assert.True(firstDown.TryTake(out var handed, 3000));
            Assert.Equal("start://news", handed);
            // Takes the first client offline and closes the second, leaving the hub with neither.
            first.OffLine("start://acc");
            second.Close();
        }

        [Fact]
        public void AppStateServiceReportsAMissingHub()
        {
            var service = new WebSocketAppStateService(new TestLogger());
            var errors = new BlockingCollection<string>();
            // Nothing answers on port 1, so Connect reports through the Error callback. The test
            // only checks that some error arrives within three seconds.
            service.CreateChannel("ws://localhost:1/chl").Error(errors.Add);
            service.Connect();
            Assert.True(errors.TryTake(out _, 3000));
        }

        [Fact]
        public void StartedEventPostsOneStatisticRecord()
        {
            ClientEnvironment.ConfigPath = "server";
            Client.Compose(new TestLogger(), typeof(StatisticStarter));
            // A fresh device id for each run lets the test pick out its own record among all those
            // the server has collected.
            var device = Guid.NewGuid().ToString("n");
            ClientEnvironment.Set(new DeviceInfo { DeviceId = device, OS = "1040" });

            var bus = new AppLifeEventBus();
            // Waiting for RunAsync before publishing lets the starter observe both events below.
            new StatisticStarter().RunAsync(bus).Wait();
            // The Start event must not add a record of its own; only Started does, and
            // Assert.Single checks that.
            bus.OnNext("Start://Acc");
            bus.OnNext("Started://Acc");

            JArray records = null;
            // Polls up to 50 times, 100 ms apart (about five seconds), because the record reaches
            // the server asynchronously.
            for (var i = 0; i < 50; i++)
            {
                using (var client = new HttpClient())
                {
                    records = new JArray(JArray.Parse(client.GetStringAsync("http://localhost:8780/statistic").Result).Where(r => (string)r["DeviceId"] == device));
                }
                if (records.Count > 0) break;
                Thread.Sleep(100);
            }
            Thread.Sleep(300);
            var record = Assert.Single(records);
            Assert.Equal("started:\\\\acc", (string)record["Content"]);
            Assert.Equal("1040", (string)record["OS"]);
            Assert.Equal("使用", (string)record["Source"]);
        }
    }
}
