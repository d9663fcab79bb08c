/*
 * Starts the desktop client and shuts it down. OnStartup must run before Startup, and Startup
 * before Exit, because each uses fields the earlier one sets. OnStartup creates the logger, loads
 * the assembly's own configuration, fills ClientEnvironment, builds the container from the newest
 * matching directories under the base directory and resolves the bootstraps. Startup runs those
 * bootstraps and opens a WebSocket channel whose messages, or whose failure, go into a shared
 * AppLifeEventBus that a dispatcher subscriber watches to decide when to quit. Exit signs off or
 * only closes the socket, then ends child processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using CommandFlag;
using Lemon.Core.Client;
using Lemon.Core.Client.Bootstrap;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.Logger;
using ValteTia.Startup.Core.Logger;
using ValteTia.Startup.Core.WsService;
using Microsoft.Win32;

namespace ValteTia.Startup.Core
{
    public class StartupClient : IStartup
    {
        bool _isLineOn = true;
        public void InitApp(Application app)
        {
            // Picks the Themes-prefixed subdirectory (case-insensitive) that sorts last by name,
            // so Themes_2 wins over Themes_1. With no such directory, FirstOrDefault gives null
            // and reading FullName throws.
            Assembly.LoadFile(Path.Combine(Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory)
                                           .Select(p => new DirectoryInfo(p)).Where(di => di.Name.StartsWith("Themes", StringComparison.OrdinalIgnoreCase))
                                            .OrderByDescending(di => di.Name)
                                            .FirstOrDefault()
                                            .FullName, "Lemon.Core.Client.Themes.dll"));
            // The pack URI resolves against the theme assembly, so the LoadFile above has to run
            // first.
            app.Resources.Source = new Uri("pack://application:,,,/Lemon.Core.Client.Themes;component/ClientMainTheme.xaml");

        }
        IEnumerable<Lazy<IBootstrap, IBootstrapData>> _bootstraps;
        ILogger _logger;
        AppLifeEventBus _eventBus;
        WebSocketAppStateService _webSocketAppStateService;
        string _startUri;
        Configuration _config;
        public void OnStartup(string commandLine)
        {
            // NLoger
            _logger = new NLogger();
            // Must come before every GetConfigOrError call, since that method reads _config.
            InitConfig();
            InitClientDeviceEnviroment();

            _logger.Debug("start main process");

            //config
            ClientEnvironment.ConfigPath = GetConfigOrError("ConfigBasePath");
            _eventBus = new AppLifeEventBus();
            ComponseBuild();
            _bootstraps = LMContainer.Instance.ResolveMany<IBootstrap, IBootstrapData>();
            // The configured StartUri key is required even when the command line overrides it,
            // because GetConfigOrError throws when the key is absent.
            _startUri = GetConfigOrError("StartUri");
            Flag flag;
            string uri;
            if (Flag.TryParse(commandLine, out flag) && flag.TryGet<string>("StartUri", out uri))
            {
                _startUri = uri;
            }

            // The Version constructor throws unless the value has two to four dot-separated
            // numeric parts.
            ClientEnvironment.Set(new Version(GetConfigOrError("version")));
            
        }
        private void InitClientDeviceEnviroment()
        {
            // Errors from the registry or the OS lookup are logged and swallowed, so a missing
            // device id does not stop start-up.
            try
            {
                ClientEnvironment.Set(new DeviceInfo { DeviceId = ReadDeviceId(), OS = GetWindowsVersion() });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

        }

        private string GetWindowsVersion()
        {
            string iPlatformId = "1090"; //Win 7
            // Only major and minor are joined: major 6 and minor 1 give "6.1". Any value not
            // listed below keeps the default set above.
            string version = string.Join(".", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
            _logger.Debug(version);
            switch (version)
            {
                case "10.0":
                    iPlatformId = "1040"; // Win 10
                    break;
                case "6.3":
                    iPlatformId = "1031"; // Win 8.1
                    break;
                case "6.2":
                    iPlatformId = "1030"; // Win 8
                    break;
                case "6.1":
                    iPlatformId = "1021"; // Win 7
                    break;
                case "6.0":
                    iPlatformId = "1020"; // Win Vista
                    break;
            }
            return iPlatformId;
        }

        private string ReadDeviceId()
        {
            // Opened read-only. If the key or the value is missing, the null-conditional chain
            // returns null instead of throwing.
            using (var reg = Registry.LocalMachine.OpenSubKey(@"Software\Garvador", false))
            {
                return reg?.GetValue("DeviceId")?.ToString();
            }
        }

        private string GetConfigOrError(string key)
        {
            // A missing key and a key with a null Value both throw with the key name as the
            // message. An empty string is returned as is.
            var value = _config.AppSettings.Settings[key]?.Value;
            if (value == null) throw new ConfigurationErrorsException(key);

            return value;
        }

        private void InitConfig()
        {
            try
            {
                _config = AssemblyConfigLoader.LoadSelfConfig();
            }
            catch (Exception ex)
            {
                throw new Exception( ex.Message);
            }
        }

        void ComponseBuild()
        {
            // Catalogs are added in the order core, config, modules, plugins. Build comes last,
            // after which OnStartup resolves bootstraps from LMContainer.Instance.
            var builder = new LMContainerBuilder();
            builder.UseLogger(_logger);
            RegisterCoreImpl(builder);
            RegisterConfig(builder);
            RegisterModules(builder);
            RegisterPlugin(builder);
            builder.Build();

        }

        private void RegisterCoreImpl(LMContainerBuilder builder)
        {
            // The argument is a directory-name prefix handed to GetAbsPath, not a key in the
            // configuration file.
            builder.UseCatalog(GetAbsPathByConfigKey("Core"));
        }

        void RegisterConfig(LMContainerBuilder builder)
        {
            builder.UseCatalog(GetAbsPathByConfigKey("config"));
        }
        void RegisterModules(LMContainerBuilder builder)
        {
            // Modules are required: if no Module directory exists, GetAbsPath returns null and the
            // helper throws ArgumentNullException.
            GetAbsPathWithSubDirectoryByConfigKey(GetAbsPath("Module")).ToList().ForEach(sd => builder.UseCatalog(sd));
        }
        void RegisterPlugin(LMContainerBuilder builder)
        {
            var plugins = GetAbsPathWithSubDirectoryByConfigKey(GetAbsPath("Plugin"), true);
            // Plugins pass allowEmpty, so a missing plugin root comes back as null and is skipped.
            if (plugins == null) return;
            plugins.ToList().ForEach(sd => builder.UseCatalog(sd));
        }
        DirectoryCatalog GetAbsPathByConfigKey(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("模块" + path + "没有配置");
            }
            return new DirectoryCatalog(GetAbsPath(path));
        }
        string GetAbsPath(string moduleName)
        {
            // Gives the full path of the base subdirectory that starts with moduleName and sorts
            // last, or null when none matches.
            var path = Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory)
                                           .Select(p => new DirectoryInfo(p)).Where(di => di.Name.StartsWith(moduleName, StringComparison.OrdinalIgnoreCase))
                                            .OrderByDescending(p => p.Name)
                                            .FirstOrDefault()
                                            ?.FullName;
            return path;
        }
        IEnumerable<DirectoryCatalog> GetAbsPathWithSubDirectoryByConfigKey(string moduleRootPath, bool allowEmpty = false)
        {
            if (!allowEmpty && string.IsNullOrEmpty(moduleRootPath))
            {
                throw new ArgumentNullException("模块" + moduleRootPath + "没有配置");
            }
            if (!Directory.Exists(moduleRootPath)) return null;

            // Groups subdirectories by the text before the first underscore and keeps the
            // last-sorting name in each group. Chat_1.2 and Chat_1.10 both group as Chat, and
            // Chat_1.2 is kept because '2' sorts after '1' as text.
            var latest = Directory
                .GetDirectories(moduleRootPath)
                .Select(p => new DirectoryInfo(p))
                .GroupBy(pi => pi.Name.Split('_')[0])
                .Select(group => group.OrderByDescending(pi => pi.Name).FirstOrDefault());
            // Lazy: catalogs are created only when the caller enumerates the result, which the
            // callers' ToList does.
            return latest.Select(pi => new DirectoryCatalog(pi.FullName));
        }
        public void Startup(Func<bool> isAppQuiting, Action quitApp, Action<Exception> onError)
        {
            _logger.Debug($"startup run at: {System.Environment.CurrentManagedThreadId}");
            //注册启动窗口
            RegiseterStartWindows(onError);
            //业务逻辑
            _webSocketAppStateService = new WebSocketAppStateService(_logger);
            _webSocketAppStateService.SubscribeDown(r =>
            {
                if (r.Data.Equals("Close://App", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Info("关闭主进程");
                    _isLineOn = false;
                    _eventBus.OnNext("Close://App");
                    _logger.Info("关闭主进程完成");
                }
                else
                {
                    _eventBus.OnNext(r.Data);
                }
            });
            // Done and Error subscribe before Connect because the ready stream is built from
            // events, and an open or failure raised before subscribing would be lost.
            var ready = _webSocketAppStateService.CreateChannel(GetConfigOrError("WebSocketAppStateEndpoint"));
            ready.Done(m =>
            {

                // Once the channel is open, the client announces itself with lineOn. A failing
                // reply stream is replaced by a single "error", and the reply is ignored.
                _webSocketAppStateService.Online(_startUri).Catch(Observable.Return("error"))
                    .Subscribe(r =>
                    {
                    });
            });
            ready.Error(m =>
            {
                // When the channel fails to open or the ping check fails, the start URI is still
                // pushed to the bus.
                _eventBus.OnNext(_startUri);
            });
            _webSocketAppStateService.Connect();


            // ObserveOnDispatcher takes the dispatcher of the thread running Startup, so quitApp
            // runs on that thread.
            _eventBus.ObserveOnDispatcher()
            .Subscribe(m =>
            {
                if (m == "close://app") quitApp();
                // A message with the Closing scheme quits only if the host's isAppQuiting check
                // returns true.
                if (m.Scheme.Equals("Closing", StringComparison.OrdinalIgnoreCase) && isAppQuiting())
                {
                    quitApp();
                }
            });
        }

        async void RegiseterStartWindows(Action<Exception> onError)
        {
            try
            {
                _logger.Debug(_bootstraps.Count().ToString());
                // Bootstraps are started in order of their Order metadata but run at the same
                // time. WhenAll rethrows the first failure only after all of them have ended.
                await Task.WhenAll(_bootstraps.OrderBy(t => t.Metadata.Order).Select(w => w.Value.RunAsync(_eventBus)));
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                onError(ex);
            }
        }
        public void Exit()
        {

            if (_isLineOn)
            {
                _webSocketAppStateService.OffLine(_startUri);
            }
            else
            {

                _webSocketAppStateService.Close();
            }
            // Each child is handled on its own, so a failure such as the process exiting between
            // HasExited and Kill is logged and the rest are still ended.
            foreach (var c in ClientEnvironment.ChildProcesses)
            {
                try
                {
                    if (!c.HasExited)
                    {
                        c.CloseMainWindow();
                        c.Kill();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }
    }
}
