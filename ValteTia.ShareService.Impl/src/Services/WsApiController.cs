/*
 * Base for routed controllers. It maps action names to the subclass's own methods and invokes the
 * one a request names, passing the request data as arguments. Ok wraps reply data in a camel-cased
 * JSON WsResponse carrying the request's callback id.
 */
using Lemon.Core.Client.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using ValteTia.Updater;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ValteTia.ShareService.Impl.Services
{
    public abstract class WsApiController
    {
        private Dictionary<string, MethodInfo> _actions;
        protected WsContext Context { get; private set; } 
        public WsApiController()
        {
            // Only methods declared on the concrete type count, not Ok or Handle. Two methods
            // whose names differ only by case, or overloads, make this constructor throw.
            _actions = GetType().GetTypeInfo().DeclaredMethods.ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
        }

        public string Ok(string data)
        {         
            // Reads the current Context, so it answers with the callback id of whichever request
            // Handle is running.
            return JsonConvert.SerializeObject(new WsResponse(Context.Request.CallbackId) { Success = true, Data = data },
                             new JsonSerializerSettings
                             {
                                 ContractResolver = new CamelCasePropertyNamesContractResolver()
                             });            
        }

        /// <summary>
        /// One controller serves every session, so messages are handled one at a time: Context
        /// stays the current message's until its action returns.
        /// </summary>
        public void Handle(WsContext wsContext)
        {
            lock (_actions)
            {
                try
                {
                    Context = wsContext;
                    if (_actions.TryGetValue(Context.Request.Action, out MethodInfo info))
                    {
                        // A JSON array is spread into positional arguments, so ["n","m"] calls
                        // SendOne(n, m). Any other value is passed as the single argument, and
                        // null data throws into the catch.
                        if (Context.Request.Data.GetType().Name == "JArray")
                        {
                            info.Invoke(this, ((JArray)Context.Request.Data).ToObject<object[]>());
                        }
                        else
                        {
                            info.Invoke(this, new[] { Context.Request.Data });
                        }
                        return;
                    }

                    throw new KeyNotFoundException("action not found:" + wsContext.Request.Action);
                }
                catch (Exception ex)
                {
                    // Unknown actions, argument mismatches and exceptions from the action, which
                    // Invoke wraps, are only logged; the caller gets no reply.
                    LogManager.Instance.Error(ex.Message);
                }
            }
        }
    }
}
