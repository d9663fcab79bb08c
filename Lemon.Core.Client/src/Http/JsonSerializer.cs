/*
 * Turns JSON text into typed models for HTTP clients; it is exported under the contract name
 * "Json", which JsonHttpClient resolves to read response bodies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Lemon.Core.Client.Http
{
    [Export("Json", typeof(IRemoteModelSerializer<string>))]
    public class JsonSerializer : IRemoteModelSerializer<string>
    {
        /// <summary>
        /// With the camel-case resolver, JSON names such as "accessToken" bind to AccessToken while
        /// reading.
        /// </summary>
        private JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public Task<T> DeSerializeAsync<T>(string obj)
        {
            return Task.FromResult(JsonConvert.DeserializeObject<T>(obj,_serializerSettings));
        }
    }
}
