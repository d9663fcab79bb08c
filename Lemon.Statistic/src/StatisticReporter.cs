/*
 * Posts usage reports to a statistics server whose address comes from the configuration key
 * statistic.statisticSrv. MEF supplies the configuration and JSON HTTP client through the
 * constructor; Send then combines device details from the client environment with the caller's
 * message and posts them.
 */
using Lemon.Core.Client;
using Lemon.Core.Client.Bootstrap;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.Http;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Lemon.Statistic
{
    [Export(typeof(StatisticReporter))]
    public class StatisticReporter
    {
        IConfigure _configure = null;
        IHttpClient _httpClient = null;

        [ImportingConstructor]
        public StatisticReporter([Import("ServerConfig")] IConfigure configure,
            [Import("Http.JsonHttpClient")] IHttpClient jsonHttpClient)
        {
            _configure = configure;
            _httpClient = jsonHttpClient;
        }

        public void Send(string msg)
        {
            // Send returns immediately; the device lookup and the post run on the thread pool, and
            // nobody awaits them.
            Task.Run(() =>
            {
                var deviceInfo = ClientEnvironment.Get<DeviceInfo>();

                var statistic = _configure.Get("statistic.statisticSrv");

                var option = HttpClientRequestOptions.Empty;
                option.Body = new Dictionary<string, string>()
                {
                    {"DeviceId",deviceInfo.DeviceId},
                    {"OS",deviceInfo.OS},
                    {"Source","使用" },
                    {"Content",msg },
                };

                // Wait holds the pool thread until the request ends.
                _httpClient.PostAsync<object>(statistic, option).Wait();
            }).ConfigureAwait(false);
        }
    }
}
