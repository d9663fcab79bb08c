/*
 * Fetches the menu from the configured acc.menuUrl and caches it in _menu. GetMenuAsync loads only
 * while nothing is cached, while LoadMenuAsync always sends the request and replaces the cache on
 * HTTP 200.
 */
using Lemon.Acc.Metadata;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Http;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Lemon.Acc.Service.Impl
{
    /// <summary>
    /// Acc.Metadata.LMMenu service(Http)
    /// </summary>
    [Export(typeof(IMenuService))]
    public class MenuService : IMenuService
    {
        IConfigure _configure;

        IHttpClient _jsonHttpClient;

        /// <summary>
        /// Stays null until a 200 response is stored; a failed load leaves it unchanged.
        /// </summary>
        LMMenu _menu;
        
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="configure">Configure to load service url configure items</param>
        /// <param name="jsonHttpClient">HttpClient for service call</param>
        [ImportingConstructor]
        public MenuService([Import("ServerConfig")] IConfigure configure, [Import("Http.JsonHttpClient")] IHttpClient jsonHttpClient)
        {
            _configure = configure;
            _jsonHttpClient = jsonHttpClient;
        }

        /// <summary>
        /// Get LMMenu Async
        /// </summary>
        public async Task<LMMenu> GetMenuAsync()
        {
            if(_menu == null)
            {
                await LoadMenuAsync();
            }

            // If the load failed and nothing was cached, this returns null rather than the empty
            // menu that LoadMenuAsync returned.
            return _menu;
        }

        public async Task<LMMenu> LoadMenuAsync()
        {
            var menuUrl = _configure.Get("acc.menuUrl");

            var menuResult = await _jsonHttpClient.GetAsync<LMMenu>(menuUrl, AccHttpClientOptions.Default);

            if(menuResult.Status == 200)
            {
                _menu = menuResult.Data;

                return _menu;
            }

            // A failed request returns a new empty menu without caching it, so the next
            // GetMenuAsync call tries again.
            return new LMMenu();
        }
    }
}
