// Example: the sign-in, user and ledger services composed from the install tree (out/App) as
// StartupClient composes them, called as the client's sign-in part would call them. The ledger window
// module (Module/AccUI_*) is left out: it is WPF, which Mono cannot load.
using CommandFlag;
using Lemon.Acc.Metadata;
using Lemon.Acc.Service;
using Lemon.Account.Service;
using Lemon.Core.Client;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.Logger;
using Lemon.Core.Client.Sms;
using Lemon.Core.Client.User;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ServicesExample
{
    /// <summary>
    /// Sends each log level to the console with a prefix; the error overloads print only the
    /// exception's message, not its stack.
    /// </summary>
    class ConsoleLogger : ILogger
    {
        public void Debug(string message) => Console.WriteLine("debug: " + message);
        public void Info(string message) => Console.WriteLine("info: " + message);
        public void Warnning(string message) => Console.WriteLine("warn: " + message);
        public void Error(Exception exception) => Console.WriteLine("error: " + exception.Message);
        public void Error(string message, Exception exception) => Console.WriteLine("error: " + message + " " + exception.Message);
    }

    class Program
    {
        const string Usage = "usage: /sms=MOBILE | /mobile=MOBILE(/password=P | /code=C/timestamp=T/stamp=S) [/user] [/refreshuser] [/refreshtoken] [/sets] [/switch=ASID] [/menu]";

        /// <summary>
        /// Exit codes are 2 for bad flags, 1 when Run fails and 0 when it succeeds.
        /// </summary>
        static int Main(string[] args)
        {
            // Modules reference each other's assemblies, which only their catalogs have loaded.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == e.Name);
            // Without /sms, the mobile must be a number.
            if (!Flag.TryParse(string.Join(" ", args), out var flag)
                || !flag.Exsit("sms") && !(flag.TryGet<string>("mobile", out var mobile) && long.TryParse(mobile, out _)))
            {
                Console.WriteLine(Usage);
                return 2;
            }
            // Compose must run first, because Run reads LMContainer.Instance, which Build sets.
            // Without /configpath the settings folder name is "server".
            Compose(flag.TryGet<string>("configpath", out var configPath) ? configPath : "server");
            // Result blocks the main thread until the async run ends; an exception inside Run
            // reaches here wrapped in an AggregateException.
            return Run(flag).Result ? 0 : 1;
        }

        /// <summary>
        /// Returns the folder under root whose name starts with prefix, ignoring case. It takes the
        /// first in descending name order, so Core_2 wins over Core_1, and First throws when
        /// nothing matches.
        /// </summary>
        static string Highest(string root, string prefix)
        {
            return Directory.GetDirectories(root).Where(d => Path.GetFileName(d).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => Path.GetFileName(d)).First();
        }

        static void Compose(string configPath)
        {
            var app = AppDomain.CurrentDomain.BaseDirectory;
            ClientEnvironment.ConfigPath = configPath;
            var builder = new LMContainerBuilder();
            builder.UseLogger(new ConsoleLogger());
            builder.UseCatalog(new DirectoryCatalog(Highest(app, "Core")));
            builder.UseCatalog(new DirectoryCatalog(Highest(app, "config")));
            // Module folders are grouped by the name before '_', so AccService_1 and AccService_2
            // fall under AccService. The AccUI group is skipped, and each other group loads only
            // its highest folder.
            foreach (var module in Directory.GetDirectories(Path.Combine(app, "Module")).GroupBy(d => Path.GetFileName(d).Split('_')[0]).Where(g => g.Key != "AccUI"))
            {
                builder.UseCatalog(new DirectoryCatalog(module.OrderByDescending(d => Path.GetFileName(d)).First()));
            }
            builder.Build();
        }

        static async Task<bool> Run(Flag flag)
        {
            var container = LMContainer.Instance;
            // With /sms, only a code is sent and Run ends, and its flag decides the exit code. The
            // printed timestamp and stamp are what a later /code run passes back.
            if (flag.TryGet<string>("sms", out var smsMobile))
            {
                var (sent, verify, msg) = await container.Resolve<ISmsSender>().SendRegisterVerifyCodeAsync(smsMobile, "123456", "PcClient", false);
                Console.WriteLine($"sms: {sent} {msg} timestamp={verify?.TimeStamp} stamp={verify?.Stamp}");
                return sent;
            }

            // When /sms is absent, Main has already checked that mobile parses as a number, so the
            // long.Parse calls below succeed.
            flag.TryGet<string>("mobile", out var mobile);
            var signIn = container.Resolve<ISignInManager>();
            (LoginStatus status, Token token) result;
            if (flag.TryGet<string>("password", out var password))
            {
                result = await signIn.PasswordSignInAsync(new PasswordSignInContext { Mobile = long.Parse(mobile), Password = password });
            }
            else
            {
                flag.TryGet<string>("code", out var code);
                flag.TryGet<string>("timestamp", out var timeStamp);
                flag.TryGet<string>("stamp", out var stamp);
                // The code, timestamp and stamp are the ones an earlier /sms run printed; the
                // client id and secret are fixed values.
                result = await signIn.QrCodeSignInAsync(new QrCodeSignInContext { Mobile = long.Parse(mobile), ClientId = "123456", ClientSecret = "abcdef", VerifyCode = code, TimeStamp = timeStamp, Stamp = stamp, RedirectUrl = "" });
            }
            Console.WriteLine($"sign in: {result.status}");
            // Any status other than Success stops here, so none of the optional steps run and the
            // exit code is 1.
            if (result.status != LoginStatus.Success) return false;

            // What the sign-in part keeps for every later call.
            var userContext = new UserContext { Token = result.token };
            // User is left null here; only the token from sign-in is stored.
            ClientEnvironment.Set(userContext);
            var accContext = await container.Resolve<IAccountSetService>().InitUserAccountSet();
            // Set keys the stored value by its compile-time type, so a later value of that type
            // overwrites it.
            ClientEnvironment.Set(accContext);
            Console.WriteLine($"init ledger: new={accContext.IsNewAccountSet} asid={accContext.EncryptAsid}");

            if (flag.Exsit("user"))
            {
                var user = await container.Resolve<IUserManager>().GetCurrentUserAsync();
                Console.WriteLine($"user: {user?.UserName} head image {user?.ExtraData?["HeadImg"].Length} chars");
            }
            if (flag.Exsit("refreshuser"))
            {
                var ok = await container.Resolve<IUserManager>().RefreshUserAsync();
                // The name is read back from the stored UserContext, so it shows what the refresh
                // left there rather than the call's result.
                Console.WriteLine($"refresh user: {ok} {ClientEnvironment.Get<UserContext>().User?.UserName}");
            }
            if (flag.Exsit("refreshtoken"))
            {
                // The old access token is kept for comparison after the call. changed is true only
                // if the call gave this same UserContext a different access token.
                var old = userContext.Token.AccessToken;
                var ok = await container.Resolve<ITokenManager>().RefreshTokenAsync(userContext);
                Console.WriteLine($"refresh token: {ok} changed={old != userContext.Token.AccessToken}");
            }
            if (flag.Exsit("sets"))
            {
                var sets = await container.Resolve<IAccountSetService>().GetUserAllAccountSetsAsync();
                Console.WriteLine($"ledgers: current={sets.CurrentASID} period={sets.CurrentYear}-{sets.CurrentMonth}");
                foreach (var set in sets.AccountList) Console.WriteLine($"  {set.AsId} {set.ASName} standard={set.AccountStandard}");
            }
            if (flag.TryGet<string>("switch", out var asid))
            {
                // A non-numeric /switch value throws here; Run has no catch, so the exception
                // reaches Main through Result.
                var switched = await container.Resolve<IAccountSetService>().AccountSetSwitchingAsync(int.Parse(asid));
                // Replaces the value stored under this value's compile-time type. The returned
                // flag, which is false when nothing was stored before, is ignored here.
                ClientEnvironment.Refresh(switched);
                Console.WriteLine($"switch ledger: new={switched.IsNewAccountSet} asid={switched.EncryptAsid}");
            }
            if (flag.Exsit("menu"))
            {
                var menu = await container.Resolve<IMenuService>().GetMenuAsync();
                Print(menu, 0);
            }
            return true;
        }

        /// <summary>
        /// Prints the children of menu depth-first, indented two spaces per level, so the root's
        /// own node is never printed; a grandchild of the root gets two spaces.
        /// </summary>
        static void Print(LMMenu menu, int depth)
        {
            foreach (var child in menu.Children)
            {
                Console.WriteLine($"{new string(' ', depth * 2)}- {child.Node.FunctionName} ({child.Node.Url})");
                Print(child, depth + 1);
            }
        }
    }
}
