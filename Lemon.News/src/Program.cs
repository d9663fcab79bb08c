/*
 * Checks a remote switch URL from the config and quits if the reply body contains "0". Otherwise
 * it opens a Blink browser window, sized from the config, and loads a configured page. Requests
 * from that page for a new http or https view go to the system's default handler instead of
 * opening in the window. Closing the window ends the message loop, and the exit event then shuts
 * down the browser.
 */
using Lemon.Core.Client.Browser;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;

namespace Lemon.News
{
    class Program
    {
        private static BlinkBrowserWindow _bw;

        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            HttpClient httpClient = new HttpClient();
            // This blocks on Result. A non-OK status skips the check and startup continues.
            var result = httpClient.GetAsync(ConfigurationManager.AppSettings["toutiaoSwtich"]).Result;
            if (result.StatusCode == HttpStatusCode.OK)
            {
                var content = result.Content.ReadAsStringAsync().Result;
                // A "0" anywhere in the body stops startup, so a body such as "10" does too.
                if (content.IndexOf("0") >= 0)
                {
                    Application.Exit();
                    return;
                }

            }

            var configUrl = ConfigurationManager.AppSettings["toutiaoUrl"];
            // Read as four comma-separated integers, x,y,width,height, for example "0,0,800,600".
            var rectangleByStr = ConfigurationManager.AppSettings["windowRect"].Split(',');

            var userAgents = ConfigurationManager.AppSettings["appendUserAgent"].Split('|');
            Func<int, int> getRectangle = (index) => int.Parse(rectangleByStr[index]);

            _bw = new BlinkBrowserWindow(new BLinkBrowserOptions
            {
                HostWinHandle = WindowsApi.GetForegroundWindow(),
                WinTitle = "会计头条",
                CookiePath = AppDomain.CurrentDomain.BaseDirectory,
                AppendUserAgent = userAgents,
                OnCloseWindow = () =>
                {
                    Application.Exit();
                },
                WindowRect = new Rectangle(getRectangle(0), getRectangle(1), getRectangle(2), getRectangle(3)),
                OnCreateViewCallback = (t, url) =>
                {
                    Uri target;
                    if (Uri.TryCreate(url, UriKind.Absolute, out target) &&
                        (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(target.AbsoluteUri);
                    }
                }
            });

            _bw.LoadUrl(configUrl);

            Application.ApplicationExit += (s, e) =>
            {
                _bw.Exit();
            };

            // With no form, the loop runs until Application.Exit is called.
            Application.Run();
        }
    }
}
