/*
 * Builds request options for the account HTTP calls: each instance carries a WithCredentials
 * header set to true and an empty body.
 */
using Lemon.Acc.Metadata;
using Lemon.Core.Client;
using Lemon.Core.Client.Http;
using System.Collections.Generic;

namespace Lemon.Acc.Service.Impl
{
    public class AccHttpClientOptions : HttpClientRequestOptions
    {
        /// <summary>
        /// The default Http client options
        /// </summary>
        public static HttpClientRequestOptions Default
        {
            get
            {
                var accContext = ClientEnvironment.Get<LMAccContext>();
                // A fresh instance is built on every read; for a new account set the query string
                // is empty, otherwise it is appasid= followed by the context's EncryptAsid.
                return new AccHttpClientOptions
                {
                    AppendQueryString = accContext.IsNewAccountSet ? "" : "appasid=" + accContext.EncryptAsid
                };
            }
        }

        /// <summary>
        /// Default construtor
        /// </summary>
        public AccHttpClientOptions()
        {
            Headers = new Dictionary<string, string> {{"WithCredentials", "true"}};
            Body = new Dictionary<string, string>();
        }
    }
}
