/*
 * Supplies ConfigureTemplate with a root directory under the application's base folder, exported
 * for composition under the contract name "ServerConfig". The root is ClientEnvironment.ConfigPath
 * combined with the newest "config" subfolder of the base directory.
 */
using Lemon.Core.Client;
using Lemon.Core.Client.Configure;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace ValteTia.Config
{
    /// <summary>
    /// 服务端配置
    /// </summary>
    [Export("ServerConfig",typeof(IConfigure))]
    public class ServerConfigure : ConfigureTemplate
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="configureLoader">配置加载器</param>
        [ImportingConstructor]
        public ServerConfigure([Import]IConfigureLoader configureLoader) : base(configureLoader)
        {
        }

        /// <summary>
        /// 配置目录
        /// </summary>
        protected override string RootConfigPath
        {
            get
            {
                return Path.Combine(
                    GetConfigPath(),
                    ClientEnvironment.ConfigPath);
            }
        }

        /// <summary>
        /// 获取真正的配置文件所在目录
        /// 因为用户的环境可能会多于一个, 这样配置文件所在目录也会不一样
        /// 需要寻找最新的进行返回
        /// </summary>
        /// <returns></returns>
        private string GetConfigPath()
        {
            // Subfolders whose names start with "config" in any case are sorted by name in
            // descending string order, so "config2" is chosen over "config10". First throws
            // InvalidOperationException if no such folder exists.
            return Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory)
                            .Select(p => new DirectoryInfo(p))
                            .Where(di => di.Name.StartsWith("config", StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(di => di.Name)
                            .First()
                            .FullName;
        }
    }
}
