/*
 * Reads the named file as JSON and returns its top-level members as a string-keyed dictionary; it
 * is exported through MEF as the IConfigureLoader.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;

namespace Lemon.Core.Client.Configure
{
    [Export(typeof(IConfigureLoader))]
    public class ConfigureLoader:IConfigureLoader
    {
        public IDictionary<string, object> Load(string configureName)
        {
            using (var reader=new StreamReader(File.OpenRead(configureName)))
            {
                // Nested JSON objects and arrays stay as Json.NET token objects inside the
                // returned values.
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(reader.ReadToEnd());
            }
        }
    }
}
