/*
 * Reads hub message text as JSON into a WsResponse.
 */
using Newtonsoft.Json;

namespace Lemon.Core.Client.Http
{
    /// <summary>
    /// The hub's reply to a WsRequest, or a message it pushes.
    /// </summary>
    public class WsResponse
    {
        /// <summary>
        /// Json.NET fills CallbackId through this parameter, matched by name, because the
        /// property's setter is private.
        /// </summary>
        public WsResponse(string callbackId)
        {
            CallbackId = callbackId;
        }

        public bool Success { get; set; }

        public string Data { get; set; }

        public string CallbackId { get; private set; }

        public static bool TryParse(string text, out WsResponse response)
        {
            try
            {
                // Empty text or the JSON null gives null without an exception, so TryParse still
                // returns false.
                response = JsonConvert.DeserializeObject<WsResponse>(text);
            }
            catch (JsonException)
            {
                response = null;
            }
            return response != null;
        }
    }
}
