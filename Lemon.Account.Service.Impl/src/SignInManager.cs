/*
 * Signs users in against a token endpoint and maps each HTTP status to a LoginStatus and token
 * pair. Password sign-in posts a password grant straight to the URL configured as
 * "account.signInUrl". QR-code sign-in first posts the scanned verification details to
 * "account.verifyCodeSignInUrl". If the server accepts them, it exchanges the returned auth code
 * through AuthCodeSignInfAsync at that same token URL. Every request goes through one injected
 * JSON HTTP client, with URLs read from the injected server configuration on each call.
 */
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Http;
using Lemon.Core.Client.User;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Lemon.Account.Service.Impl
{
    /// <summary>
    /// Exported under ISignInManager so composition can hand this implementation to whoever imports
    /// that contract.
    /// </summary>
    [Export(typeof(ISignInManager))]
    public class SignInManager : ISignInManager
    {
        private IHttpClient _jsonHttpClient;
        private IConfigure _siginConfig;
        /// <summary>
        /// The contract names "ServerConfig" and "Http.JsonHttpClient" must match the names the
        /// exports were registered under, or composition fails.
        /// </summary>
        [ImportingConstructor]
        public SignInManager([Import("ServerConfig")]IConfigure configure,[Import("Http.JsonHttpClient")]IHttpClient jsonHttpClient)
        {
            _jsonHttpClient = jsonHttpClient;
            _siginConfig = configure;
        }
        /// <summary>
        /// 使用用户名和密码登录
        /// </summary>
        /// <param name="signInContext"></param>
        /// <returns></returns>
        public async Task<(LoginStatus, Token)> PasswordSignInAsync(PasswordSignInContext signInContext)
        {
            var tokenValue = await _jsonHttpClient.PostAsync<Token>(_siginConfig.Get<string>("account.signInUrl"), CreateOptions(signInContext));
            // Only 200 yields a token. For example, 401 gives (UserInvalid, null), and 500 or any
            // other status gives (NetworkError, null).
            if (tokenValue.Status == 200)
            {
                return (LoginStatus.Success, tokenValue.Data);
            }
            else if (tokenValue.Status == 401 || tokenValue.Status == 400)
            {

                return (LoginStatus.UserInvalid, null);
            }
            else
            {
                return (LoginStatus.NetworkError, null);
            }
        }
        /// <summary>
        /// 返回登录请求对象
        /// </summary>
        /// <param name="signInContext"></param>
        /// <returns></returns>
        private HttpClientRequestOptions CreateOptions(PasswordSignInContext signInContext)
        {
            var options = HttpClientRequestOptions.Empty;
            // Mobile is sent as its ToString text in the username field of the password grant.
            options.Body = new Dictionary<string, string>
            {
                {"grant_type","password" },
                {"username",signInContext.Mobile.ToString()},
                {"password",signInContext.Password},
                {"client_id" ,"123456" },
                {"client_secret","abcdef" }
            };
            return options;
        }
        /// <summary>
        /// 扫码登录
        /// </summary>
        /// <param name="signInContext"></param>
        /// <returns></returns>
        public async Task<(LoginStatus, Token)> QrCodeSignInAsync(QrCodeSignInContext signInContext)
        {
            var options = HttpClientRequestOptions.Empty;
            options.Body = new Dictionary<string, string>
            {
                {"Mobile" ,signInContext.Mobile.ToString()},
                {"ClientId" ,signInContext.ClientId },
                {"ClientSecret",signInContext.ClientSecret},
                {"VerifyCode",signInContext.VerifyCode},
                {"TimeStamp",signInContext.TimeStamp},
                {"Stamp",signInContext.Stamp },
                {"RedirectUrl" ,signInContext.RedirectUrl}
            };
            // The response is read as dynamic, so Result and AuthCode are bound only at runtime.
            var response = await _jsonHttpClient.PostAsync<dynamic>(_siginConfig.Get<string>("account.verifyCodeSignInUrl"), options);
            if (response.Status == 200)
            {
                // A 200 whose Result is false stops here with AuthCodeInvalid and no token request
                // is made.
                if (Convert.ToBoolean(response.Data.Result))
                {
                    // On success the flow ends with the token exchange below, and its status
                    // becomes the result of this sign-in.
                    return await AuthCodeSignInfAsync(response.Data.AuthCode.ToString());
                }
                else
                {
                    return (LoginStatus.AuthCodeInvalid, null);
                }

            }
            else
            {
                return (LoginStatus.NetworkError, null);
            }
        }

        /// <summary>
        /// Exchanges an auth code for a token. A 400 or 401 here is reported as AuthCodeInvalid
        /// rather than UserInvalid.
        /// </summary>
        public async Task<(LoginStatus, Token)> AuthCodeSignInfAsync(string authCode)
        {
            var options = HttpClientRequestOptions.Empty;
            options.Body = new Dictionary<string, string>
            {
                {"grant_type","authorization_code" },
                {"code",authCode},
                {"client_id" ,"123456" },
                {"client_secret","abcdef" },
                {"redirect_uri","" }
            };
            var tokenValue = await _jsonHttpClient.PostAsync<Token>(_siginConfig.Get<string>("account.signInUrl"), options);
            if (tokenValue.Status == 200)
            {
                return (LoginStatus.Success, tokenValue.Data);
            }
            else if (tokenValue.Status == 401 || tokenValue.Status == 400)
            {
                return (LoginStatus.AuthCodeInvalid, null);

            }
            else
            {
                return (LoginStatus.NetworkError, null);
            }

        }
    }
}
