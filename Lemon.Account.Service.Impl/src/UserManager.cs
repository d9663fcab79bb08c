/*
 * Fetches the signed-in user's profile from "account.userInfoUrl", sending credentials through
 * WithCredOptions. GetCurrentUserAsync only returns the profile. RefreshUserAsync stores it in the
 * shared UserContext so the rest of the client sees the update.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Lemon.Core.Client;
using Lemon.Core.Client.Http;
using Lemon.Core.Client.User;
using Lemon.Core.Client.Configure;

namespace Lemon.Account.Service.Impl
{
    /// <summary>
    /// 用户信息管理类
    /// </summary>
    [Export(typeof(IUserManager))]
    public class UserManager : IUserManager
    {
        private IHttpClient _jsonHttpClient;
        private IConfigure _configure;
        [ImportingConstructor]
        public UserManager([Import("ServerConfig") ] IConfigure configure, [Import("Http.JsonHttpClient")]IHttpClient jsonHttpClient)
        {
            _configure = configure;
            _jsonHttpClient = jsonHttpClient;
        }
        /// <summary>
        /// 获取当前用户实体
        /// </summary>
        /// <returns></returns>
        public async Task<User> GetCurrentUserAsync()
        {
            // Any status other than 200 returns null, so callers cannot tell an auth failure from
            // a server error.
            var data =await _jsonHttpClient.GetAsync<User>(_configure.Get("account.userInfoUrl"), HttpClientRequestOptions.WithCredOptions);
            if (data.Status==200)
            {
                return data.Data;
            }
            else
            {
                return null;
            }         
        }
        /// <summary>
        /// 刷新并保持当前用户信息
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RefreshUserAsync()
        {
           var data= await _jsonHttpClient.GetAsync<User>(_configure.Get("account.userInfoUrl"), HttpClientRequestOptions.WithCredOptions);
            if (data.Status==200)
            {
                // Needs a UserContext registered in ClientEnvironment. On failure the previously
                // stored user is kept.
                ClientEnvironment.Get<UserContext>().User = data.Data;
                return true;
            }
            return false;
        }
    }
}
