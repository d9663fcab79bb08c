// Stand-in for the accounting web service that the client calls (sign-in, user, ledgers, menu,
// SMS codes, statistics, the news switch and page, update settings, manifests and files), served on http://localhost:8780/
// from the small data files in data/ and, for updates, from the release tree that WEBSTUB_RELEASE
// names (a folder shaped like the installed App folder).
// It is not the real service: SMS codes are "sent" by writing them to this program's output.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace WebStub
{
    class Program
    {
        static string _dataDir;
        static JArray _users;
        static readonly ConcurrentDictionary<string, JObject> _accessTokens = new ConcurrentDictionary<string, JObject>();
        static readonly ConcurrentDictionary<string, JObject> _refreshTokens = new ConcurrentDictionary<string, JObject>();
        static readonly ConcurrentDictionary<string, JObject> _authCodes = new ConcurrentDictionary<string, JObject>();
        static readonly ConcurrentDictionary<string, (string Code, string TimeStamp, string Stamp)> _smsCodes = new ConcurrentDictionary<string, (string, string, string)>();
        static readonly List<JObject> _statistics = new List<JObject>();
        static string _updateSettings;
        static string _newsSwitch = "1";

        static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:8780/";
            _dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            _users = JArray.Parse(File.ReadAllText(Path.Combine(_dataDir, "users.json")));
            _updateSettings = File.ReadAllText(Path.Combine(_dataDir, "update-settings.txt")).Trim();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Log("listening on " + prefix);
            while (true)
            {
                var ctx = listener.GetContext();
                Task.Run(() => Serve(ctx));
            }
        }

        static void Log(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
        }

        static void Serve(HttpListenerContext ctx)
        {
            var request = ctx.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            Log(request.HttpMethod + " " + request.Url.PathAndQuery);
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var form = HttpUtility.ParseQueryString(body);
                var (status, reply) = Route(path, request, body, form);
                Reply(ctx, status, reply);
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                Reply(ctx, 500, ex.Message);
            }
        }

        static (int, object) Route(string path, HttpListenerRequest request, string body, System.Collections.Specialized.NameValueCollection form)
        {
            switch (path)
            {
                case "/account/token": return Token(form);
                case "/account/sms": return SendSms(form);
                case "/account/codesignin": return CodeSignIn(form);
                case "/news/switch":
                    // POST replaces the reply; one holding "0" keeps the news closed.
                    if (request.HttpMethod == "POST") _newsSwitch = body.Trim();
                    return (200, _newsSwitch);
                case "/news/page":
                    return (200, File.ReadAllText(Path.Combine(_dataDir, "news.html")));
                case "/update/settings":
                    // POST replaces the settings string, so a run can switch updates off.
                    if (request.HttpMethod == "POST") _updateSettings = body.Trim();
                    return (200, _updateSettings);
            }
            if (path.StartsWith("/update/")) return Update(request.Url.AbsolutePath);
            var user = BearerUser(request);
            switch (path)
            {
                case "/statistic":
                    return Statistic(request, form);
                case "/account/user":
                    if (user == null) return (401, "");
                    return (200, new JObject { ["userName"] = user["userName"], ["extraData"] = new JObject { ["HeadImg"] = user["headImg"] } });
                case "/acc/init":
                    if (user == null) return (401, "");
                    var current = Ledger(user, (int)user["currentAsId"]);
                    return current == null
                        ? (200, new JObject { ["R"] = 1, ["SubSc"] = 0, ["Msg"] = "no ledger" })
                        : (200, new JObject { ["R"] = 0, ["SubSc"] = 0, ["Msg"] = current["encrypted"] });
                case "/acc/sets":
                    if (user == null) return (401, "");
                    return (200, new JObject
                    {
                        ["AccountList"] = new JArray(user["ledgers"].Select(l => new JObject { ["AsId"] = l["asId"], ["ASName"] = l["asName"], ["AccountStandard"] = l["accountStandard"] })),
                        ["CurrentASID"] = user["currentAsId"],
                        ["CurrentYear"] = user["currentYear"],
                        ["CurrentMonth"] = user["currentMonth"],
                        ["CurrentEncriyAS"] = Ledger(user, (int)user["currentAsId"])?["encrypted"] ?? ""
                    });
                case "/acc/switch":
                    if (user == null) return (401, "");
                    int.TryParse(form["AS_ID"], out var asid);
                    var target = Ledger(user, asid);
                    if (target == null) return (200, new JObject { ["Result"] = false, ["Url"] = "" });
                    lock (_users) user["currentAsId"] = asid;
                    return (200, new JObject { ["Result"] = true, ["Url"] = "/acc/default?appasid=" + target["encrypted"] });
                case "/acc/menu":
                    if (user == null) return (401, "");
                    return (200, JObject.Parse(File.ReadAllText(Path.Combine(_dataDir, "menu.json"))));
            }
            return (404, "not found");
        }

        static JObject Ledger(JObject user, int asid)
        {
            return user["ledgers"].OfType<JObject>().FirstOrDefault(l => (int)l["asId"] == asid);
        }

        static JObject UserByMobile(string mobile)
        {
            return _users.OfType<JObject>().FirstOrDefault(u => (string)u["mobile"] == mobile);
        }

        static JObject BearerUser(HttpListenerRequest request)
        {
            var auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ")) return null;
            return _accessTokens.TryGetValue(auth.Substring(7).Trim(), out var user) ? user : null;
        }

        static byte[] RandomBytes(int count)
        {
            var data = new byte[count];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(data);
            return data;
        }

        static string Random(int bytes)
        {
            return string.Concat(RandomBytes(bytes).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The token endpoint: password, authorization_code and refresh_token grants.
        /// </summary>
        static (int, object) Token(System.Collections.Specialized.NameValueCollection form)
        {
            JObject user = null;
            switch (form["grant_type"])
            {
                case "password":
                    var candidate = UserByMobile(form["username"]);
                    if (candidate != null && (string)candidate["password"] == form["password"]) user = candidate;
                    break;
                case "authorization_code":
                    _authCodes.TryRemove(form["code"] ?? "", out user);
                    break;
                case "refresh_token":
                    _refreshTokens.TryRemove(form["refresh_token"] ?? "", out user);
                    break;
                default:
                    return (400, new JObject { ["error"] = "unsupported_grant_type" });
            }
            if (user == null) return (400, new JObject { ["error"] = "invalid_grant" });
            var access = Random(16);
            var refresh = Random(16);
            _accessTokens[access] = user;
            _refreshTokens[refresh] = user;
            return (200, new JObject { ["accessToken"] = access, ["refreshToken"] = refresh, ["expireIn"] = 7200 });
        }

        static (int, object) SendSms(System.Collections.Specialized.NameValueCollection form)
        {
            var mobile = form["Mobile"];
            if (UserByMobile(mobile) == null) return (200, new JObject { ["Result"] = false, ["Data"] = null, ["Msg"] = "手机号未注册" });
            var code = (BitConverter.ToUInt32(RandomBytes(4), 0) % 1000000).ToString("D6");
            var sent = (Code: code, TimeStamp: DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), Stamp: Random(8));
            _smsCodes[mobile] = sent;
            Log($"SMS to {mobile}: code {code}");
            return (200, new JObject { ["Result"] = true, ["Data"] = new JObject { ["TimeStamp"] = sent.TimeStamp, ["Stamp"] = sent.Stamp }, ["Msg"] = "发送成功" });
        }

        static (int, object) CodeSignIn(System.Collections.Specialized.NameValueCollection form)
        {
            var mobile = form["Mobile"] ?? "";
            if (_smsCodes.TryGetValue(mobile, out var sent) && sent.Code == form["VerifyCode"] && sent.TimeStamp == form["TimeStamp"] && sent.Stamp == form["Stamp"])
            {
                _smsCodes.TryRemove(mobile, out _);
                var authCode = Random(12);
                _authCodes[authCode] = UserByMobile(mobile);
                return (200, new JObject { ["Result"] = true, ["AuthCode"] = authCode });
            }
            return (200, new JObject { ["Result"] = false, ["AuthCode"] = "" });
        }

        /// <summary>
        /// POST stores one use record; GET lists the stored records.
        /// </summary>
        static (int, object) Statistic(HttpListenerRequest request, System.Collections.Specialized.NameValueCollection form)
        {
            lock (_statistics)
            {
                if (request.HttpMethod == "GET") return (200, new JArray(_statistics));
                var record = new JObject();
                foreach (string key in form) record[key] = form[key];
                _statistics.Add(record);
                Log("statistic " + record.ToString(Formatting.None));
                return (200, new JObject { ["Result"] = true });
            }
        }

        /// <summary>
        /// The release's folder for a module path such as "Module/AccService": at each level the
        /// highest folder whose name before '_' matches, as the installed tree is read.
        /// </summary>
        static string ReleaseDir(string release, IEnumerable<string> modulePath)
        {
            var dir = release;
            foreach (var part in modulePath)
            {
                dir = Directory.GetDirectories(dir).Where(d => Path.GetFileName(d).Split('_')[0].Equals(part, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => Path.GetFileName(d)).FirstOrDefault();
                if (dir == null) return null;
            }
            return dir;
        }

        /// <summary>
        /// /update/manifests/NAME.xml: the release module's manifest as ConfiGenerator writes it;
        /// /update/files/PATH: the file at that manifest path.
        /// </summary>
        static (int, object) Update(string path)
        {
            var release = Environment.GetEnvironmentVariable("WEBSTUB_RELEASE");
            if (string.IsNullOrEmpty(release) || !Directory.Exists(release)) return (404, "no release");
            release = Path.GetFullPath(release).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var parts = Uri.UnescapeDataString(path).Split('/').Skip(3).ToArray();
            if (path.StartsWith("/update/manifests/") && parts.Length == 1)
            {
                var module = Path.GetFileNameWithoutExtension(parts[0]).Split('_');
                var dir = ReleaseDir(release, module);
                if (dir == null) return (404, "no module " + parts[0]);
                var target = Path.Combine(Path.GetTempPath(), "webstub-manifests-" + Guid.NewGuid().ToString("n"));
                Directory.CreateDirectory(target);
                var ignore = module[0] == "Module" || module[0] == "Plugin" ? new[] { "cache", "LocalStorage" } : new[] { "cache", "user" };
                var options = new ValteTia.Updater.ConfigOptions(dir, release, target, ignore);
                new ValteTia.Updater.ConfiGenerator(options).GenerateConfig();
                var xml = File.ReadAllBytes(Path.Combine(target, options.TargetXmlName));
                Directory.Delete(target, true);
                return (200, xml);
            }
            if (path.StartsWith("/update/files/") && parts.Length > 1)
            {
                var dir = ReleaseDir(release, parts.Take(parts.Length - 1));
                var file = dir == null ? null : Path.Combine(dir, parts.Last());
                return file != null && File.Exists(file) ? (200, File.ReadAllBytes(file)) : (404, "no file");
            }
            return (404, "not found");
        }

        static void Reply(HttpListenerContext ctx, int status, object reply)
        {
            var bytes = reply as byte[] ?? Encoding.UTF8.GetBytes(reply as string ?? JsonConvert.SerializeObject(reply));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = reply is byte[] ? "application/octet-stream" : reply is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
