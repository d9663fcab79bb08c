/*
 * Requests an SMS registration verification code by posting the mobile number, client id, client
 * type and an IsVms flag to the URL configured under "account.registerVerifyCodeUrl". The JSON
 * reply is read into UniversalResponse and returned as a tuple of success flag, Verify data and
 * message.
 */
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Http;
using Lemon.Core.Client.Sms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Lemon.Core.Client.Impl
{
    [Export(typeof(ISmsSender))]
    public class SmsSender : ISmsSender
    {
        private readonly IConfigure _configure;
        private readonly IHttpClient _jsonHttpClient;

        /// <summary>
        /// MEF fills these through the contract names "ServerConfig" and "Http.JsonHttpClient", the
        /// latter being JsonHttpClient's export.
        /// </summary>
        [ImportingConstructor]
        public SmsSender([Import("ServerConfig")] IConfigure configure, [Import("Http.JsonHttpClient")] IHttpClient jsonHttpClient)
        {
            _configure = configure;
            _jsonHttpClient = jsonHttpClient;
        }

        private class UniversalResponse
        {
            public bool Result { get; set; }

            public Verify Data { get; set; }

            public string Msg { get; set; }
        }

        public async Task<(bool, Verify, string)> SendRegisterVerifyCodeAsync(string mobile, string clientId, string clientType, bool isVms)
        {
            HttpClientRequestOptions options = HttpClientRequestOptions.Empty;
            // No Content-Type header is given, so JsonHttpClient's default sends these as
            // form-urlencoded fields, with IsVms sent as lowercase "true" or "false".
            options.Body = new Dictionary<string, string>
            {
                { "Mobile", mobile.ToString() },
                { "ClientId", clientId },
                { "ClientType", clientType },
                { "IsVms", isVms?"true":"false" }
            };
            var result = await _jsonHttpClient.PostAsync<UniversalResponse>(_configure.Get<string>("account.registerVerifyCodeUrl"), options);

            // On 200 the server's own Result and Msg are passed back, and the Verify data only
            // when Result is true.
            if (result.Status == 200)
            {

                if (result.Data.Result)
                {
                    return (true, result.Data.Data, result.Data.Msg);
                }
                else
                {
                    return (false, null, result.Data.Msg);
                }
            }
            // Any other status ends here with a fixed failure message, and the server text that
            // PostAsync put into Message is discarded.
            return (false, null, "短信发送失败");
        }
    }
}
