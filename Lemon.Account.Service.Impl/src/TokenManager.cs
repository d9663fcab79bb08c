/*
 * Renews the access token held in a UserContext by posting a refresh_token grant to the configured
 * "account.signInUrl". On a 200 the new values are written into the existing Token object, so
 * everything that holds that context sees them. Any other status is logged and reported as false,
 * and the old token is left unchanged.
 */
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.Http;
using Lemon.Core.Client.Logger;
using Lemon.Core.Client.User;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Lemon.Account.Service.Impl
{
    [Export(typeof(ITokenManager))]
    public class TokenManager : ITokenManager
    {
        private IHttpClient _jsonHttpClient;
        private IConfigure _config;
        [ImportingConstructor]
        public TokenManager([Import("ServerConfig")]IConfigure configure, [Import("Http.JsonHttpClient")]IHttpClient jsonHttpClient)
        {
            _jsonHttpClient = jsonHttpClient;
            _config = configure;
        }
        /// <summary>
        /// 刷新token
        /// </summary>
        /// <param name="uct"></param>
        /// <returns></returns>
        public async Task<bool> RefreshTokenAsync(UserContext uct)
        {
            var options = HttpClientRequestOptions.Empty;
            options.Body = new Dictionary<string, string>
            {
                {"grant_type","refresh_token" },
                {"refresh_token" ,uct.Token.RefreshToken},
                {"client_id","123456" }
            };
           var response= await _jsonHttpClient.PostAsync<Token>(_config.Get<string>("account.signInUrl"), options);
            if (response.Status==200)
            {
                // The returned refresh token replaces the old one, so the next refresh sends the
                // new value.
                uct.Token.ExpireIn = response.Data.ExpireIn;
                uct.Token.AccessToken = response.Data.AccessToken;
                uct.Token.RefreshToken = response.Data.RefreshToken;
                return true;
            }
            else
            {
                // The logger is resolved from the container at failure time and given the server's
                // message.
                LMContainer.Instance.Resolve<ILogger>(null).Error(response.Message, new Exception("刷新token失败"));
            }
            return false;
            
        }
    }
}
