/*
 * Calls the account-set endpoints whose URLs come from the server configuration: initializing the
 * user's set after sign-in, listing all sets, and switching to another set by id. Initializing and
 * switching both return an LMAccContext whose EncryptAsid is "0" on failure, while a failed
 * listing returns an empty list.
 */
using Lemon.Acc.Metadata;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Http;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Lemon.Acc.Service.Impl
{
    /// <summary>
    /// Service(Http) for the Lemon.Acc.Metadata.LMAccountSet.
    /// </summary>
    [Export(typeof(IAccountSetService))]
    public class AccountSetService : IAccountSetService
    {
        IConfigure _configure;
        
        IHttpClient _jsonHttpClient;


        [ImportingConstructor]
        public AccountSetService([Import("ServerConfig")] IConfigure configure, [Import("Http.JsonHttpClient")]IHttpClient jsonHttpClient)
        {
            _configure = configure;
            _jsonHttpClient = jsonHttpClient;
        }
        
        /// <summary>
        /// Initial a new uer account set right after signin
        /// </summary>
        public async Task<LMAccContext> InitUserAccountSet()
        {
            var initUrl = _configure.Get("acc.accountSetInitUrl");
            var initRes = await _jsonHttpClient.GetAsync<LMResponse>(initUrl, HttpClientRequestOptions.WithCredOptions);

            // Success needs HTTP 200 with both R and SubSc equal to zero; the response's Msg then
            // becomes the encrypted id.
            if (initRes.Status != 200 || initRes.Data.R != 0 || initRes.Data.SubSc != 0)
            {
                return new LMAccContext { EncryptAsid = "0" };
            }
            else
            {
                return new LMAccContext { EncryptAsid = initRes.Data.Msg };
            }
        }

        public async Task<LMAccountSetList> GetUserAllAccountSetsAsync()
        {
            var setsUrl = _configure.Get("acc.accountSetsUrl");
            // Uses AccHttpClientOptions.Default, so the current context's appasid is appended
            // unless it is a new account set.
            var setsRes = await _jsonHttpClient.PostAsync<LMAccountSetList>(setsUrl, AccHttpClientOptions.Default);
            if (setsRes.Status == 200)
            {
                return setsRes.Data;
            }

            return new LMAccountSetList
            {
                AccountList = new System.Collections.Generic.List<LMAccountSet>()
            };
        }

        public async Task<LMAccContext> AccountSetSwitchingAsync(int asid)
        {
            var switchUrl = _configure.Get("acc.accountSetSwitchUrl");
            // Replaces the constructor's empty body with AS_ID; the WithCredentials header from
            // the constructor stays.
            var asSwitchOption = new AccHttpClientOptions
            {
                Body = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"AS_ID", asid.ToString()}
                }
            };

            // Any exception from the request or the parsing ends in the same "0" context as a
            // failed response.
            try
            {
                var switchRes = await _jsonHttpClient.PostAsync<object>(switchUrl, asSwitchOption);
                if (switchRes.Status == 200)
                {
                    // The new encrypted id is taken from the response text, ignoring case: for
                    // data containing appasid=abc123, group 1 yields abc123.
                    var match = Regex.Match(switchRes.Data.ToString(), @"appasid=(\w+)", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        return new LMAccContext { EncryptAsid = match.Groups[1].Value };
                    }
                }
                return new LMAccContext { EncryptAsid = "0" };
            }
            catch
            {
                return new LMAccContext { EncryptAsid = "0" };
            }
        }
    }
}
