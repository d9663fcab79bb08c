using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Lemon.Core.Client.Common
{
    public static class LocationHelper
    {
        /// <summary>
        /// The folder of the calling plug-in's assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetModulePath()
        {
            return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }
    }
}
