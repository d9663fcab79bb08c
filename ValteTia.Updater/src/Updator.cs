/*
 * Rebuilds checksum configs for the newest build of each core prefix and of each Module/Plugin
 * group under the source path, then asks UpdateManager whether newer files exist and starts its
 * update. ExecuteUpdate drives this: it clears the shared _fileInfos list, makes sure both config
 * directories exist, and fills _fileInfos with target XML names while generating configs.
 * ClearOldModule separately prunes older builds, keeping the two highest-named directories per
 * prefix or group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValteTia.Updater
{
    /// <summary>
    /// The values are distinct powers of two: 1, 2 and 4.
    /// </summary>
    public enum Op
    {
        Add = 1,
        Delete = 2,
        Update = 4
    }
    public class Updator
    {
        private readonly string _sourceHost;
        private readonly string _signCfgHost;
        private readonly string[] _coreModules = { "Core", "Config", "Themes", "Service" };
        private readonly string[] _modules = { "Module", "Plugin" };
        private readonly string _srcPath = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App" + Path.DirectorySeparatorChar);
        private readonly string _localConfigPath = "local" + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyyyMMddHH");
        private readonly string _remoteConfigPath = "remote" + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyyyMMddHH");
        /// <summary>
        /// Holds the target XML names collected while configs are generated, and is handed to
        /// UpdateManager.HasNewFiles.
        /// </summary>
        private List<string> _fileInfos = new List<string>();
        /// <summary>
        /// Every field that has an initializer is assigned again here, so the constructor arguments
        /// decide all paths and hosts.
        /// </summary>
        public Updator(string localConfigPath, string remoteConfigPath, string srcPath, string sourceHost, string signCfgHost)
        {
            _localConfigPath = localConfigPath;
            _remoteConfigPath = remoteConfigPath;
            _sourceHost = sourceHost;
            _srcPath = srcPath;
            _signCfgHost = signCfgHost;
        }
        /// <summary>
        /// Any exception becomes (false, message), while skipping the update because generation
        /// failed or nothing is new still returns (true, "ok").
        /// </summary>
        public (bool ok, string msg) ExecuteUpdate()
        {
            try
            {
                // The list is cleared first so that a repeated call does not carry names over from
                // an earlier run.
                _fileInfos.Clear();
                // The config directories are created before generation, because each ConfigOptions
                // is given _localConfigPath.
                EnsureDirExsit();
                if (GenerateCurrentFileSignAndSetFileInfos())
                {
                    UpdateManager updateManager = new UpdateManager(_remoteConfigPath, _localConfigPath, _srcPath, _sourceHost, _signCfgHost);

                    if (updateManager.HasNewFiles(_fileInfos))
                    {
                        updateManager.UpdateAsync();
                    }
                }
            }
            catch (Exception exp)
            {
                return (false, exp.Message);
            }

            return (true, "ok");
        }
        public void ClearOldModule()
        {
            try
            {
                // For each core prefix, the directories directly under _srcPath whose names start
                // with it are sorted by name, descending, and all but the first two are taken; for
                // example, Core_1, Core_2 and Core_3 keep Core_3 and Core_2 and delete Core_1.
                var core = from cm in _coreModules
                           let dirs =
                           (from p in Directory.GetDirectories(_srcPath)
                            select new DirectoryInfo(p)).Where(di=>(di.Name.StartsWith(cm, StringComparison.OrdinalIgnoreCase)))
                               .OrderByDescending(t => t.Name).Skip(2)
                           select dirs;

                core.Do(ds =>
                {
                    foreach (var deleteDi in ds)
                    {
                        Directory.Delete(deleteDi.FullName, true);
                    }
                });

                // After the continuation, the grouping runs over the directories of Module and
                // Plugin together, keyed on the text before the first underscore, so Foo_2 in
                // Module and Foo_3 in Plugin fall into one group.
                var modules = from m in _modules
                    from p in Directory.GetDirectories(Path.Combine(_srcPath, m))
                    select new DirectoryInfo(p) into di
                    group di by di.Name.Split('_')[0] into dg
                    let dirs = dg.OrderByDescending(t => t.Name).Skip(2)
                    select dirs;

                modules.Do(ds =>
                {
                    foreach (var deleteDi in ds)
                    {
                        Directory.Delete(deleteDi.FullName, true);
                    }
                });
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so the caller is not told that pruning
                // stopped partway.
                LogManager.Instance.Error(e.ToString());
            }
        }

        private bool GenerateXml(ConfigOptions options)
        {
            return new ConfiGenerator(options).GenerateConfig();
        }
        /// <summary>
        /// 为当前系统中所有文件生成校验值并添加到文件配置列表
        /// </summary>
        public bool GenerateCurrentFileSignAndSetFileInfos()
        {
            // This picks the highest-named directory for each core prefix; each prefix needs at
            // least one match, because a null di would fail on FullName.
            var coreOptions = from cm in _coreModules
                              let di = (from p in Directory.GetDirectories(_srcPath)
                                        select new DirectoryInfo(p)).Where(d => (d.Name.StartsWith(cm, StringComparison.OrdinalIgnoreCase)))
                                        .OrderByDescending(t => t.Name).FirstOrDefault()
                              select new ConfigOptions(di.FullName, _srcPath, _localConfigPath, new[] { "cache", "user" });

            // Module configs are generated only when every core config reported success.
            if (coreOptions.Do(op => _fileInfos.Add(op.TargetXmlName)).Select(GenerateXml).All(r => r))
            {
                // This uses the same grouping as ClearOldModule but keeps only the newest
                // directory per group, and passes a different name list to ConfigOptions.
                var moduleOptions = from m in _modules
                                    from p in Directory.GetDirectories(Path.Combine(_srcPath, m))
                                    select new DirectoryInfo(p) into d
                                    group d by d.Name.Split('_')[0] into dg
                                    let di = dg.OrderByDescending(t => t.Name).FirstOrDefault()
                                    select new ConfigOptions(di.FullName, _srcPath, _localConfigPath, new[] { "cache", "LocalStorage" });

                return moduleOptions.Do(op => _fileInfos.Add(op.TargetXmlName)).Select(GenerateXml).All(r => r);
            }
            else
            {
                return false;
            }
        }

        private void EnsureDirExsit()
        {
            // Each path is checked and created on its own, since either one may already exist.
            if (!Directory.Exists(_localConfigPath))
            {
                Directory.CreateDirectory(_localConfigPath);
            }

            if (!Directory.Exists(_remoteConfigPath))
            {
                Directory.CreateDirectory(_remoteConfigPath);
            }
        }
        
    }
}
