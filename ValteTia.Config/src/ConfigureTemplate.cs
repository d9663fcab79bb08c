/*
 * Loads every file directly under a root directory into one case-insensitive cache at
 * construction, keyed as "file name without extension.key", and serves typed reads from that
 * cache. The constructor creates the root directory if needed and then loads it, so subclasses
 * only supply RootConfigPath. Save writes one key to a JSON file under the root and updates the
 * cache.
 */
using Lemon.Core.Client.Configure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValteTia.Config
{
    /// <summary>
    /// 配置模板
    /// </summary>
    public class ConfigureTemplate : IConfigure
    {
        /// <summary>
        /// Parses each file into a key/value dictionary; it is used again in Save to reread a
        /// target file.
        /// </summary>
        private IConfigureLoader _configureLoader;
        //在启动时候一次性缓存, 提高读取速度
        private IDictionary<string, object> _confiures;


        public ConfigureTemplate(IConfigureLoader configureLoader)
        {
            _configureLoader = configureLoader;
            // Because the comparer ignores case, "App.Port" and "app.port" address the same entry.
            _confiures = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // RootConfigPath is read here from the base constructor, so an override must not
            // depend on fields set in a subclass constructor.
            TryCreateDirectory();
            Load();
        }

        /// <summary>
        /// 配置根路径
        /// </summary>
        protected virtual string RootConfigPath { get; }


        private void TryCreateDirectory()
        {
            if (!Directory.Exists(RootConfigPath))
            {
                Directory.CreateDirectory(RootConfigPath);
            }
        }

        private void Load()
        {
            //searchPath不包含子目录
            var files = Directory
                .GetFiles(RootConfigPath)
                .Select(c => new { Name = c, Variables = _configureLoader.Load(c) });

            foreach (var file in files)
            {
                foreach (var item in file.Variables)
                {
                    // For example, key "Port" in "app.json" is cached as "app.Port". Add throws if
                    // two files with the same base name (in any case) yield the same key.
                    _confiures.Add(Path.GetFileNameWithoutExtension(file.Name) + "." + item.Key, item.Value);
                }
            }
        }

        public string Get(string path)
        {
            return Get<string>(path);
        }

        public T Get<T>(string path)
        {
            if (_confiures.ContainsKey(path))
            {
                // The stored object is cast directly, so a value of another type throws
                // InvalidCastException.
                return (T)_confiures[path];
            }

            throw new KeyNotFoundException(path);
        }

        public bool TryGet<T>(string path, out T value)
        {
            value = default(T);
            if (_confiures.ContainsKey(path))
            {
                value = (T)_confiures[path];
                return true;
            }
            return false;
        }

        public bool Save<T>(string path, T value)
        {
            // The greedy first group splits at the last dot: "app.db.Port" gives file
            // "app.db.json" and key "Port". A path without a dot does not match, so nothing is
            // written.
            var matched = Regex.Match(path, @"(.*)\.(.*)");
            if (matched.Success)
            {
                var fileName = matched.Groups[1].Value + @".json";
                var key = matched.Groups[2].Value;

                var targetFile = Path.Combine(RootConfigPath, fileName);
                IDictionary<string, object> variables = new Dictionary<string, object>();
                if (File.Exists(targetFile))
                {
                    variables = _configureLoader.Load(targetFile);
                }

                if (variables.ContainsKey(key))
                {
                    variables[key] = value;

                    _confiures[path] = value;
                }
                else
                {
                    variables.Add(key, value);

                    // The cache may already hold the path, in other case or from a non-json file.
                    _confiures[path] = value;
                }

                // Rewrites the whole file from the merged dictionary.
                File.WriteAllText(targetFile, JsonConvert.SerializeObject(variables));

                return true;
            }

            return false;
        }
    }
}
