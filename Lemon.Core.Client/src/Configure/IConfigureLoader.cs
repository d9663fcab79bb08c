using System.Collections.Generic;

namespace Lemon.Core.Client.Configure
{
    /// <summary>
    /// Reads one settings file into its key-value pairs.
    /// </summary>
    public interface IConfigureLoader
    {
        IDictionary<string, object> Load(string configureName);
    }
}
