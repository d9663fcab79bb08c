using System.Collections.Generic;

namespace Lemon.Core.Client.Http
{
    /// <summary>
    /// Headers (with the pseudo header "WithCredentials"), the form or JSON body and a query
    /// string appended to the URL.
    /// </summary>
    public class HttpClientRequestOptions
    {
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> Body { get; set; } = new Dictionary<string, string>();

        public string AppendQueryString { get; set; }

        /// <summary>
        /// A fresh instance on every read, so callers may fill its body.
        /// </summary>
        public static HttpClientRequestOptions Empty
        {
            get { return new HttpClientRequestOptions(); }
        }

        /// <summary>
        /// A fresh instance that sends the signed-in user's bearer token.
        /// </summary>
        public static HttpClientRequestOptions WithCredOptions
        {
            get
            {
                var options = new HttpClientRequestOptions();
                options.Headers.Add("WithCredentials", "true");
                return options;
            }
        }
    }
}
