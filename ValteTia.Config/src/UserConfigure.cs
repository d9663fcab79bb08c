using Lemon.Core.Client;
using Lemon.Core.Client.Configure;
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace ValteTia.Config
{
    /// <summary>
    /// 用户配置
    /// </summary>
    [Export("UserConfig", typeof(IConfigure))]
    public class UserConfigure : ConfigureTemplate
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="configureLoader">配置加载器</param>
        [ImportingConstructor]
        public UserConfigure([Import]IConfigureLoader configureLoader) : base(configureLoader)
        {
        }

        /// <summary>
        /// 配置路径
        /// </summary>
        protected override string RootConfigPath
        {
            // Resolves under the user's Documents folder. The base constructor creates
            // Garvador\User if it is missing. Reads no instance state, since it runs from the base
            // constructor.
            get
            {
                //默认配置路径为 我的文档/Garvador/User
                return Path.Combine(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "Garvador"),
                    "User");
            }
        }
    }
}
