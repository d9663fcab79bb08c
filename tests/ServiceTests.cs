/*
 * Exercises the client's sign-in, user, token, ledger and menu services end to end against the
 * HTTP service on localhost:8780. xunit builds a new instance for each test, so the constructor
 * composes the container before every test. Tests that call the server first run SignIn, which
 * stores the returned UserContext in ClientEnvironment so later service calls carry its token.
 * Ledger and menu tests also put an LMAccContext into ClientEnvironment, and the last test shows
 * that its EncryptAsid decides the query string the ledger requests append.
 */
using Lemon.Acc.Metadata;
using Lemon.Acc.Service;
using Lemon.Acc.Service.Impl;
using Lemon.Account.Service;
using Lemon.Account.Service.Impl;
using Lemon.Core.Client;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.Sms;
using Lemon.Core.Client.User;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The account and ledger services composed as the client composes them (core, config and
    /// module catalogs), against the web stand-in that test.sh starts on localhost:8780.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Holds the LMContainer.Instance singleton that Client.Compose has just filled.
        /// </summary>
        private readonly LMContainer _container;

        public ServiceTests()
        {
            ClientEnvironment.ConfigPath = "server";
            // Runs after ConfigPath is set and before any Resolve below, passing the ledger and
            // account service types along with the logger.
            Client.Compose(new TestLogger(), typeof(AccountSetService), typeof(SignInManager));
            _container = LMContainer.Instance;
        }

        /// <summary>
        /// Signs in with the default seeded account, asserts success and installs the token as the
        /// current UserContext. Because the mobile string goes through long.Parse, a non-numeric
        /// value throws before any request is made.
        /// </summary>
        private async Task<UserContext> SignIn(string mobile = "13800000001", string password = "lemon123")
        {
            var (status, token) = await _container.Resolve<ISignInManager>().PasswordSignInAsync(new PasswordSignInContext { Mobile = long.Parse(mobile), Password = password });
            Assert.Equal(LoginStatus.Success, status);
            var context = new UserContext { Token = token };
            // The services called later read the signed-in user from ClientEnvironment, so this
            // has to happen before they are used.
            ClientEnvironment.Set(context);
            return context;
        }

        [Fact]
        public async Task PasswordSignInGrantsTokenAndRefusesWrongPassword()
        {
            var context = await SignIn();
            Assert.False(string.IsNullOrEmpty(context.Token.AccessToken));
            // A wrong password gives UserInvalid and a null token rather than an exception.
            var (status, token) = await _container.Resolve<ISignInManager>().PasswordSignInAsync(new PasswordSignInContext { Mobile = 13800000001, Password = "wrong" });
            Assert.Equal(LoginStatus.UserInvalid, status);
            Assert.Null(token);
        }

        [Fact]
        public async Task SmsCodeSignInChecksTheCode()
        {
            var sms = _container.Resolve<ISmsSender>();
            // The server refuses an unregistered number without sending a code, and its message
            // comes back as the third tuple item.
            var (unknownSent, _, unknownMsg) = await sms.SendRegisterVerifyCodeAsync("13900000000", "123456", "PcClient", false);
            Assert.False(unknownSent);
            Assert.Equal("手机号未注册", unknownMsg);

            var signIn = _container.Resolve<ISignInManager>();
            // The returned verify object carries the TimeStamp and Stamp that the code sign-in has
            // to echo back.
            var (sent, verify, _) = await sms.SendRegisterVerifyCodeAsync("13800000001", "123456", "PcClient", false);
            Assert.True(sent);
            var context = new QrCodeSignInContext { Mobile = 13800000001, ClientId = "123456", ClientSecret = "abcdef", VerifyCode = "x", TimeStamp = verify.TimeStamp, Stamp = verify.Stamp, RedirectUrl = "" };
            // A code of "x" cannot match, so the sign-in fails with AuthCodeInvalid and the same
            // context can be reused with the real code.
            Assert.Equal(LoginStatus.AuthCodeInvalid, (await signIn.QrCodeSignInAsync(context)).loginStatus);

            // The stand-in "sends" the code by writing it to its log.
            var log = File.ReadAllText(Environment.GetEnvironmentVariable("WEBSTUB_LOG"));
            // Takes the last code logged for this number, because earlier runs may have logged
            // older codes for it to the same file.
            context.VerifyCode = Regex.Matches(log, @"SMS to 13800000001: code (\d+)").Cast<Match>().Last().Groups[1].Value;
            var (status, token) = await signIn.QrCodeSignInAsync(context);
            Assert.Equal(LoginStatus.Success, status);
            Assert.False(string.IsNullOrEmpty(token.AccessToken));
            // An auth code that was never issued, or was already used, is refused the same way.
            Assert.Equal(LoginStatus.AuthCodeInvalid, (await signIn.AuthCodeSignInfAsync("used-or-wrong")).loginStatus);
        }

        [Fact]
        public async Task UserManagerReadsAndKeepsTheSignedInUser()
        {
            var context = await SignIn();
            var users = _container.Resolve<IUserManager>();
            // The user is fetched for the token that SignIn set, and RefreshUserAsync stores it on
            // that same context object, which is why context.User is checked afterwards.
            Assert.Equal("张会计", (await users.GetCurrentUserAsync()).UserName);
            Assert.True(await users.RefreshUserAsync());
            Assert.Equal("张会计", context.User.UserName);
            // The head image arrives as base64 in ExtraData, and FromBase64String throws on
            // malformed data, so this also checks the encoding.
            Assert.NotEmpty(Convert.FromBase64String(context.User.ExtraData["HeadImg"]));
        }

        [Fact]
        public async Task TokenRefreshReplacesTokenAndARefusedOneKeepsIt()
        {
            var context = await SignIn();
            var tokens = _container.Resolve<ITokenManager>();
            var first = context.Token.AccessToken;
            // A successful refresh swaps the access token on the context in place.
            Assert.True(await tokens.RefreshTokenAsync(context));
            Assert.NotEqual(first, context.Token.AccessToken);

            var kept = context.Token.AccessToken;
            // When the server refuses the refresh token, RefreshTokenAsync returns false and
            // leaves both tokens as they were.
            context.Token.RefreshToken = "revoked";
            Assert.False(await tokens.RefreshTokenAsync(context));
            Assert.Equal(kept, context.Token.AccessToken);
            Assert.Equal("revoked", context.Token.RefreshToken);
        }

        [Fact]
        public async Task LedgersInitListAndSwitch()
        {
            await SignIn();
            var ledgers = _container.Resolve<IAccountSetService>();
            // Returns the user's first ledger with its encrypted id; setting it into
            // ClientEnvironment makes later ledger calls carry that id.
            var init = await ledgers.InitUserAccountSet();
            Assert.Equal("a1f09c", init.EncryptAsid);
            ClientEnvironment.Set(init);

            var list = await ledgers.GetUserAllAccountSetsAsync();
            Assert.Equal(101, list.CurrentASID);
            Assert.Equal(new[] { 101, 102 }, list.AccountList.Select(a => a.AsId));

            Assert.Equal("b27e4d", (await ledgers.AccountSetSwitchingAsync(102)).EncryptAsid);
            // Switching to an id the user has no ledger for reports a new ledger instead of
            // failing.
            Assert.True((await ledgers.AccountSetSwitchingAsync(999)).IsNewAccountSet);
            Assert.Equal("a1f09c", (await ledgers.AccountSetSwitchingAsync(101)).EncryptAsid);
        }

        [Fact]
        public async Task LedgerInitOfAUserWithoutLedgerIsNew()
        {
            // The second seeded account has no ledger at all.
            await SignIn("13800000002", "orange456");
            Assert.True((await _container.Resolve<IAccountSetService>().InitUserAccountSet()).IsNewAccountSet);
        }

        [Fact]
        public async Task MenuIsCachedUntilLoadedAgain()
        {
            await SignIn();
            // Sets a ledger context directly instead of going through InitUserAccountSet.
            ClientEnvironment.Set(new LMAccContext { EncryptAsid = "a1f09c" });
            var menus = _container.Resolve<IMenuService>();
            var menu = await menus.GetMenuAsync();
            // GetMenuAsync hands back the cached tree object. LoadMenuAsync fetches a new tree and
            // replaces the cache, which later GetMenuAsync calls then return.
            Assert.Same(menu, await menus.GetMenuAsync());
            Assert.Contains(menu.Children.SelectMany(c => c.Children), m => m.Node.FunctionName == "新增凭证");
            var reloaded = await menus.LoadMenuAsync();
            Assert.NotSame(menu, reloaded);
            Assert.Same(reloaded, await menus.GetMenuAsync());
        }

        [Fact]
        public void DefaultOptionsCarryTheLedgerOnlyWhenItIsNotNew()
        {
            // An EncryptAsid of "0" marks a new ledger, for which Default appends nothing. Default
            // is read again after each Set, so it reflects the current context.
            ClientEnvironment.Set(new LMAccContext { EncryptAsid = "0" });
            Assert.Equal("", AccHttpClientOptions.Default.AppendQueryString);
            ClientEnvironment.Set(new LMAccContext { EncryptAsid = "a1f09c" });
            Assert.Equal("appasid=a1f09c", AccHttpClientOptions.Default.AppendQueryString);
            Assert.Equal("true", AccHttpClientOptions.Default.Headers["WithCredentials"]);
        }
    }
}
