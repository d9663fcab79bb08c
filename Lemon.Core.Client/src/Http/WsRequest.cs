using Newtonsoft.Json;

namespace Lemon.Core.Client.Http
{
    /// <summary>
    /// A call to the local hub: controller, action, data (a value, or an array of the action's
    /// arguments) and the id the reply carries back.
    /// </summary>
    public class WsRequest
    {
        public WsRequest(string controller)
        {
            Controller = controller;
        }

        public string Controller { get; private set; }

        public string Action { get; set; }

        public object Data { get; set; }

        public string CallbackId { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
