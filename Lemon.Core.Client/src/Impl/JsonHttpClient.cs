/*
 * Sends GET and POST requests and turns each response into an HttpResult<T> that carries the HTTP
 * status code, a message and, on 200 OK, the body deserialized by the container's "Json"
 * serializer. GetAsync and PostAsync share one HttpClient held by the instance, while
 * PostFileAsync creates and disposes its own client. The post methods merge DefaultHeaders with
 * the caller's headers to choose the body encoding and to decide whether to attach a bearer token
 * taken from the current UserContext. Every URL passes through GetUrlBy, which appends
 * options.AppendQueryString.
 */
using Lemon.Core.Client.Container;
using Lemon.Core.Client.Http;
using Lemon.Core.Client.Logger;
using Lemon.Core.Client.User;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Lemon.Core.Client.Impl
{
    [Export("Http.JsonHttpClient",typeof(IHttpClient))]
    public class JsonHttpClient:IHttpClient
    {
        private IRemoteModelSerializer<string> _modelSerializer;
        private ILogger _logger;
        private HttpClient _httpClient;
        /// <summary>
        /// Only PostAsync and PostFileAsync merge these under the caller's headers; GetAsync reads
        /// options.Headers alone.
        /// </summary>
        public Dictionary<string, string> DefaultHeaders = new Dictionary<string, string>
        {
            { "Content-Type", "application/x-www-form-urlencoded" },
            { "WithCredentials", "false" }
        };

        public JsonHttpClient()
        {
            // Both dependencies come from the LMContainer singleton, so it must already hold a
            // "Json" serializer and an ILogger when this client is constructed.
            _modelSerializer = LMContainer.Instance.Resolve<IRemoteModelSerializer<string>>("Json");
            _logger = LMContainer.Instance.Resolve<ILogger>();
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// Get请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public async Task<HttpResult<T>> GetAsync<T>(string url, HttpClientRequestOptions options)
        {
            options = options ?? HttpClientRequestOptions.Empty;
            HttpResult<T> result = new HttpResult<T>();
            try
            {
                _logger.Debug($"jsonhttpclient thread: {Environment.CurrentManagedThreadId}");

                // The value must parse as a true bool, such as "true" or "True"; anything else
                // leaves the Authorization header as it was.
                if (options.Headers.TryGetValue("WithCredentials", out var str) && bool.TryParse(str, out var withCredentials) && withCredentials)
                {
                    var uc = ClientEnvironment.Get<UserContext>();
                    // This sits on the shared client's default headers, so the token also goes out
                    // on later requests from this instance until it is replaced.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", uc.Token?.AccessToken);
                }

                var response = await _httpClient.GetAsync(GetUrlBy(url, options));

                result.Status = (int)response.StatusCode;
                //请求成功
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result.Data = await _modelSerializer.DeSerializeAsync<T>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    result.Message = "Get 方法请求出错";
                }
            }
            catch (Exception ex)
            {
                // Failures in the token lookup, the request or the deserialization all end up
                // here, and the full exception text becomes the message.
                result.Message = ex.ToString();
            }

            return result;
        }


        /// <summary>
        /// Post请求
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">请求的路径</param>
        /// <param name="options">请求的参数</param>
        /// <returns></returns>

        public async Task<HttpResult<T>> PostAsync<T>(string url, HttpClientRequestOptions options)
        {
            options = options ?? HttpClientRequestOptions.Empty;
            // No try/catch wraps this method, so transport and deserialization errors reach the
            // caller as exceptions instead of as a Message.
            HttpResult<T> result = new HttpResult<T>();

            HttpContent httpContent = null;
            // Caller values win, so a caller's Content-Type of "application/json" replaces the
            // form default while WithCredentials stays "false".
            var headers = DefaultHeaders.LeftMerge(options.Headers);

            // Matching is on the exact string, so a value such as "application/json;
            // charset=utf-8" falls through to the form-encoded branch.
            switch (headers["Content-Type"])
            {
                case "application/json":
                    //body传json的字符串
                    httpContent = new StringContent(JsonConvert.SerializeObject(options.Body), Encoding.UTF8, "application/json");
                    break;

                default:
                    //body传K-V格式的数据
                    httpContent = new FormUrlEncodedContent(options.Body);
                    break;
            }

            // Both keys are always present here, because the merge keeps every default key.
            if (bool.TryParse(headers["WithCredentials"], out var withCredentials) && withCredentials)
            {
                var uc = ClientEnvironment.Get<UserContext>();
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", uc.Token?.AccessToken);
            }

            // The header is added to the shared client once and is kept for every later request
            // from this instance.
            if (!_httpClient.DefaultRequestHeaders.Contains("user-agent"))
            {
                _httpClient.DefaultRequestHeaders.Add("user-agent", "valteTia");
            }
            var response = await _httpClient.PostAsync(this.GetUrlBy(url, options), httpContent);

            result.Status = (int)response.StatusCode;

            // The body is read before the status check so it can serve either as data or, on
            // failure, as the message.
            var str = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                result.Data = await _modelSerializer.DeSerializeAsync<T>(str);
                result.Message = "OK";
            }
            else
            {
                result.Message = str;
            }
            return result;
        }


        /// <summary>
        /// Post方法，上传文件的字节内容
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="file"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public async Task<HttpResult<T>> PostFileAsync<T>(string url, byte[] file, HttpClientRequestOptions options)
        {
            options = options ?? HttpClientRequestOptions.Empty;
            // This per-call client is disposed by the using block below, so headers set on the
            // shared client, such as the user-agent or an earlier token, are not sent with it.
            HttpClient httpClient = new HttpClient();
            HttpResult<T> result = new HttpResult<T>();


            HttpContent httpContent = null;

            var headers = DefaultHeaders.LeftMerge(options.Headers);

            switch (headers["Content-Type"])
            {
                case "application/json":
                    //body传json的字符串
                    httpContent = new StringContent(JsonConvert.SerializeObject(options.Body));
                    break;

                default:
                    //body传K-V格式的数据
                    httpContent = new FormUrlEncodedContent(options.Body);
                    break;
            }

            if (bool.TryParse(headers["WithCredentials"], out var withCredentials) && withCredentials)
            {
                var uc = ClientEnvironment.Get<UserContext>();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", uc.Token?.AccessToken);
            }

            using (httpClient)
            {
                httpClient.Timeout = new TimeSpan(0, 5, 0);  //设置超时时间为5分钟

                // The request body is the raw file bytes, and no content type is set on it here.
                var response = await httpClient.PostAsync(this.GetUrlBy(url, options), new ByteArrayContent(file));

                result.Status = (int)response.StatusCode;
                var str = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result.Data = await _modelSerializer.DeSerializeAsync<T>(str);
                    result.Message = "OK";
                }
                else
                {
                    result.Message = str;
                }

                return result;
            }
        }

        private string GetUrlBy(string url, HttpClientRequestOptions options)
        {
            string requestUrl = url;
            // Blank or whitespace AppendQueryString returns url exactly as given. The getter's
            // leading '?' is dropped, since the setter adds one, and '&' joins an existing query.
            if (!string.IsNullOrWhiteSpace(options.AppendQueryString))
            {
                UriBuilder builder = new UriBuilder(url);
                var query = builder.Query.TrimStart('?');
                builder.Query = query.Length > 0 ? query + "&" + options.AppendQueryString : options.AppendQueryString;
                requestUrl = builder.ToString();
            }
            return requestUrl;

        }
    }
}
