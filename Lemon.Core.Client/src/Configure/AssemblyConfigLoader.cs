using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Lemon.Core.Client.Configure
{
    public static class AssemblyConfigLoader
    {
        /// <summary>
        /// Opens "&lt;assembly&gt;.dll.config" beside the calling assembly, so each plug-in keeps
        /// its own settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Configuration LoadSelfConfig()
        {
            return ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location);
        }
    }
}
