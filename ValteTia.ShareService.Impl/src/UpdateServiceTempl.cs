/*
 * Template for periodic self-updating. A subclass supplies paths and the appSettings key holding a
 * config URL, whose body is "|"-separated key=value entries. Start reads the check interval from
 * that config. Each tick refetches it and, if UpdateSwitch is true, has an Updator clear old
 * modules and run the update against SourceHost and SignCfgHost. Fetch or parse problems are
 * logged and skip the work.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Http;
using ValteTia.Updater;

namespace ValteTia.ShareService.Impl
{
    public abstract class UpdateServiceTempl : ILMWindowsService
    {
        private readonly string _configHost;
        private IDisposable _timer;

        public UpdateServiceTempl()
        {
            // ConfigKey is read in the base constructor, so an override must not depend on the
            // subclass constructor body. A missing setting throws here.
            _configHost =
                AssemblyConfigLoader.LoadSelfConfig().AppSettings.Settings[ConfigKey].Value;
        }

        protected abstract string SrcPath { get; }

        protected abstract string LocalConfigPath { get; }

        protected abstract string RemoteConfigPath { get; }

        protected abstract string ConfigKey { get; }

        public virtual void Start()
        {
            var (spanSuccess, span) = GetUpdateSpanConfig();
            // The default is 12 * 60 = 720 minutes. It is used when the config cannot be fetched
            // or CheckSpanInMin is not an integer.
            var spanMin = 12 * 60;
            if(spanSuccess)
            {
                spanMin = span;
            }

            // The first check comes one full interval after Start, not immediately.
            _timer = Observable.Interval(TimeSpan.FromMinutes(spanMin)).SubscribeOn(NewThreadScheduler.Default).Subscribe(t =>
            {
                // A failed fetch also yields switcher false, so an unreachable config host just
                // skips this tick.
                var (configGetSuccess, switcher, sourceHost, signCfgHost) = GetUpdateConfig();
                if(!switcher)
                {
                    return;
                }

                try
                {
                    LogManager.Instance.Debug("create updator");
                    // SrcPath is resolved against the parent of the application's base directory.
                    var srcDir = System.IO.Path.Combine(new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, SrcPath);
                    var updator = new Updator(LocalConfigPath, RemoteConfigPath, srcDir, sourceHost, signCfgHost);
                    LogManager.Instance.Debug("execute clear");
                    updator.ClearOldModule();
                    LogManager.Instance.Debug("execute update");
                    var updateR = updator.ExecuteUpdate();
                    // Only Item2 of the update result is logged.
                    LogManager.Instance.Debug($"运行完成:{updateR.Item2}");                 
                }
                catch (Exception ex)
                {
                    // Catching here keeps an exception from reaching the subscription, so later
                    // ticks still run.
                    LogManager.Instance.Debug(ex.ToString());
                }
            });
        }

        public virtual void Stop()
        {
            // Does nothing if Start was never called, since _timer is then null.
            _timer?.Dispose();
        }

        protected (bool success, int span) GetUpdateSpanConfig()
        {
            var configResult = GetRemoteConfigString();
            if (!configResult.success)
            {
                return (false, 0);
            }

            int span;
            // A missing key gives an empty string, which fails to parse and leads to the
            // 720-minute default.
            if (!int.TryParse(GetConfig("CheckSpanInMin", configResult.configs), out span))
            {
                LogManager.Instance.Debug("spanMin config error");
                return (false, 0);
            }

            return (true, span);
        }

        protected (bool success, bool switcher, string sourceHost, string signCfgHost) GetUpdateConfig()
        {
            var configResult = GetRemoteConfigString();
            if (!configResult.success)
            {
                return (false, false, null, null);
            }


            bool switcher;
            // UpdateSwitch must parse as true or false, ignoring case; anything else, including a
            // missing key, fails the whole config.
            if (!bool.TryParse(GetConfig("UpdateSwitch", configResult.configs), out switcher))
            {
                LogManager.Instance.Debug("updateSwitch config error");
                return (false, false, null, null);
            }

            // Both hosts must be non-empty before anything is returned. They are then looked up
            // again to build the result.
            if (string.IsNullOrEmpty(GetConfig("SourceHost", configResult.configs)))
            {
                LogManager.Instance.Debug("SourceHost config error");
                return (false, false, null, null);
            }

            if (string.IsNullOrEmpty(GetConfig("SignCfgHost", configResult.configs)))
            {
                LogManager.Instance.Debug("SignCfgHost config error");
                return (false, false, null, null);
            }

            return (true, switcher, GetConfig("SourceHost", configResult.configs),
                GetConfig("SignCfgHost", configResult.configs));
        }


        /// <summary>
        /// A host that cannot be reached fails like an error status, so start-up and the timer
        /// go on with the defaults.
        /// </summary>
        protected (bool success, string[] configs) GetRemoteConfigString()
        {
            try
            {
                using (var client = new HttpClient())
                using (var httpResponse = client.GetAsync(_configHost).Result)
                {
                    // Only status 200 counts; any other status, including other 2xx codes, is
                    // treated as failure.
                    if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        LogManager.Instance.Debug($"fetch config error:{httpResponse.StatusCode}");
                        return (false, null);
                    }

                    var configStr = httpResponse.Content.ReadAsStringAsync().Result;
                    // For example, "UpdateSwitch=true|CheckSpanInMin=30" gives two entries for
                    // GetConfig to search.
                    var configArr = configStr.Split('|');
                    return (true, configArr);
                }
            }
            catch (AggregateException ex)
            {
                // Failures surfacing through .Result arrive wrapped in AggregateException; only
                // the inner message is logged.
                LogManager.Instance.Debug($"fetch config error:{ex.InnerException?.Message}");
                return (false, null);
            }
        }

        protected string GetConfig(string key, string[] configs)
        {
            // Takes the first entry that starts with the key, ignoring case, so "SourceHost"
            // matches "sourcehost=h1".
            var pair = configs.Where(c => c.StartsWith(key, StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault()?.Split('=');
            // An entry without exactly one "=" gives an empty string, as a missing key does;
            // "a=b=c" splits into three parts.
            if (pair != null && pair.Length == 2)
            {
                return pair[1];
            }

            return string.Empty;
        }
    }
}
