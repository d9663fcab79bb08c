/*
 * Tests the client core through the container that Client.Compose builds in the constructor, with
 * ProbeBootstrap added as a bootstrap part. The tests cover resolution by type, contract name and
 * metadata, and case-insensitive comparison of event-bus URIs. They also cover the file-backed
 * server configuration, where dotted names pick a file and a key, and the requests and replies of
 * JsonHttpClient against a local RecordingServer. The container and ClientEnvironment are shared
 * by the whole process, so each test relies on that compose and on the values it sets on
 * ClientEnvironment itself.
 */
using Lemon.Core.Client;
using Lemon.Core.Client.Bootstrap;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.Http;
using Lemon.Core.Client.Impl;
using Lemon.Core.Client.Logger;
using Lemon.Core.Client.User;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ValteTia.Config;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Exported as an IBootstrap with Order and Name metadata so the container test can read them
    /// back through IBootstrapData; RunAsync does nothing and completes at once.
    /// </summary>
    [Export(typeof(IBootstrap))]
    [ExportMetadata("Order", 7)]
    [ExportMetadata("Name", "Probe")]
    public class ProbeBootstrap : IBootstrap
    {
        public Task RunAsync(AppLifeEventBus bus) => Task.FromResult(0);
    }

    public class CoreClientTests
    {
        private readonly TestLogger _logger = new TestLogger();

        public CoreClientTests()
        {
            // xUnit builds a new instance for each test, so the container is composed again before
            // every test; the logger passed here is the one later resolved for ILogger.
            Client.Compose(_logger, typeof(ProbeBootstrap));
        }

        [Fact]
        public void ContainerResolvesByTypeContractAndMetadata()
        {
            Assert.IsType<ConfigureLoader>(LMContainer.Instance.Resolve<IConfigureLoader>());
            Assert.IsType<JsonSerializer>(LMContainer.Instance.Resolve<IRemoteModelSerializer<string>>("Json"));
            // A null contract name still finds the logger, and Same proves it is the very instance
            // given to the builder.
            Assert.Same(_logger, LMContainer.Instance.Resolve<ILogger>(null));
            // Single expects exactly one exported IBootstrap across all composed assemblies,
            // namely ProbeBootstrap, with its metadata exposed through IBootstrapData.
            var boot = LMContainer.Instance.ResolveMany<IBootstrap, IBootstrapData>().Single();
            Assert.Equal(7, boot.Metadata.Order);
            Assert.Equal("Probe", boot.Metadata.Name);
            Assert.IsType<ProbeBootstrap>(boot.Value);
        }

        [Fact]
        public void EventUrisCompareIgnoringCaseOfSchemeAndHost()
        {
            AppLifeEventBusUri m = "start://acc";
            Assert.True(m == "Start://Acc");
            Assert.True((AppLifeEventBusUri)"Close://App" == (AppLifeEventBusUri)"close://app");
            Assert.False(m == "Start://News");
            Assert.Equal("start", m.Scheme);
            Assert.Equal("acc", m.Host);
        }

        [Fact]
        public void ServerConfigureReadsFileKeysAndSaves()
        {
            var configRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config_1");
            // The configuration is read from config_1 under the base directory, in the folder
            // ConfigPath names; a new name for each run keeps files saved by earlier runs out of
            // this test.
            ClientEnvironment.ConfigPath = "test-" + Guid.NewGuid().ToString("n");
            var folder = Path.Combine(configRoot, ClientEnvironment.ConfigPath);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "acc.json"), "{\"menuUrl\":\"http://menu\"}");

            var configure = LMContainer.Instance.Resolve<IConfigure>("ServerConfig");
            // The part before the dot picks the file acc.json, and the part after it picks the
            // property menuUrl.
            Assert.Equal("http://menu", configure.Get("acc.menuUrl"));
            Assert.False(configure.TryGet<string>("acc.none", out _));
            // For a missing key, TryGet returns false while Get throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => configure.Get("acc.none"));

            Assert.True(configure.Save("acc.lemonDiskUrl", "http://disk"));
            // A key without a dot names no file, so Save returns false and writes nothing to disk.
            Assert.False(configure.Save("nodot", "x"));
            Assert.False(File.Exists(Path.Combine(folder, "nodot.json")));

            // A fresh ServerConfigure reads the files again, which shows that Save wrote
            // lemonDiskUrl into acc.json and kept menuUrl.
            var reread = new ServerConfigure(new ConfigureLoader());
            Assert.Equal("http://disk", reread.Get("acc.lemonDiskUrl"));
            Assert.Equal("http://menu", reread.Get("acc.menuUrl"));
            Directory.Delete(folder, true);
        }

        private class Reply
        {
            public string Name { get; set; }
        }

        [Fact]
        public async Task JsonHttpClientSendsTokenQueryAndBody()
        {
            using (var server = new RecordingServer())
            {
                server.Replies["/ok"] = (200, "{\"name\":\"lemon\"}");
                server.Replies["/fail"] = (500, "boom");
                // WithCredOptions sends this token as "Bearer tok"; requests made without it carry
                // no Authorization header.
                ClientEnvironment.Set(new UserContext { Token = new Token { AccessToken = "tok" } });
                var client = new JsonHttpClient();

                var plain = await client.GetAsync<Reply>(server.Url + "ok", new HttpClientRequestOptions { AppendQueryString = "appasid=abc" });
                Assert.Equal(200, plain.Status);
                Assert.Equal("lemon", plain.Data.Name);
                var cred = await client.GetAsync<Reply>(server.Url + "ok", HttpClientRequestOptions.WithCredOptions);

                var form = HttpClientRequestOptions.Empty;
                form.Body = new Dictionary<string, string> { { "a", "1" } };
                await client.PostAsync<Reply>(server.Url + "ok", form);
                // A Content-Type of application/json in the headers makes the body go out as a
                // JSON object instead of form encoding.
                var json = new HttpClientRequestOptions { Headers = new Dictionary<string, string> { { "Content-Type", "application/json" } }, Body = new Dictionary<string, string> { { "a", "1" } } };
                await client.PostAsync<Reply>(server.Url + "ok", json);

                // Null options are accepted. On a 500, GET returns a fixed message and no data,
                // while POST returns the server's body as its message.
                var failedGet = await client.GetAsync<Reply>(server.Url + "fail", null);
                var failedPost = await client.PostAsync<Reply>(server.Url + "fail", null);
                await client.GetAsync<Reply>(server.Url + "ok?x=1", new HttpClientRequestOptions { AppendQueryString = "appasid=abc" });

                // Requests are recorded in send order: 0 is the plain GET, 1 the credentialed GET,
                // 2 the form POST, 3 the JSON POST, 4 and 5 the failing calls, and 6 the GET whose
                // URL already had a query.
                Assert.Equal("/ok?appasid=abc", server.Requests[0].PathAndQuery);
                Assert.Null(server.Requests[0].Authorization);
                Assert.Equal("Bearer tok", server.Requests[1].Authorization);
                Assert.Equal("a=1", server.Requests[2].Body);
                Assert.StartsWith("application/x-www-form-urlencoded", server.Requests[2].ContentType);
                Assert.Equal("{\"a\":\"1\"}", server.Requests[3].Body);
                Assert.StartsWith("application/json", server.Requests[3].ContentType);
                // When the URL already has a query, AppendQueryString is joined to it with &
                // rather than ?.
                Assert.Equal("/ok?x=1&appasid=abc", server.Requests[6].PathAndQuery);
                Assert.Equal(500, failedGet.Status);
                Assert.Equal("Get 方法请求出错", failedGet.Message);
                Assert.Null(failedGet.Data);
                Assert.Equal(500, failedPost.Status);
                Assert.Equal("boom", failedPost.Message);
            }
        }
    }
}
