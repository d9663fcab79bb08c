/*
 * Declares GET, POST and file-upload POST calls, each taking request options and giving an
 * HttpResult typed by T.
 */
using System.Threading.Tasks;

namespace Lemon.Core.Client.Http
{
    public interface IHttpClient
    {
        Task<HttpResult<T>> GetAsync<T>(string url, HttpClientRequestOptions options);

        Task<HttpResult<T>> PostAsync<T>(string url, HttpClientRequestOptions options);

        Task<HttpResult<T>> PostFileAsync<T>(string url, byte[] file, HttpClientRequestOptions options);
    }
}
