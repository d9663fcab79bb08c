/*
 * Drives Lemon.News and BlinkBrowserWindow against an engine library that logs each call to the
 * file named by WKE_STUB_LOG and takes commands appended to the file named by WKE_STUB_CONTROL.
 * StartNews launches the built program under xvfb-run and mono with both variables set. WaitFor
 * polls the log until a given text appears, and SetSwitch posts the reply that a local server on
 * port 8780 will give for the news switch. The tests check the window the program opens, that a
 * switch reply containing 0 ends the program before any engine call, and how the window shows a
 * failed load and reports new views.
 */
using Lemon.Core.Client.Browser;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Lemon.News and its browser window on the engine stand-in, which test.sh puts on the library
    /// path (news_env); the engine writes each call to the file WKE_STUB_LOG names.
    /// </summary>
    public class NewsTests
    {
        /// <summary>
        /// Polls every 100 ms, so the loop makes seconds*10 tries; on timeout it returns the log as
        /// it stands, so the later Contains asserts show what was actually written.
        /// </summary>
        private static string WaitFor(string log, string text, int seconds = 20)
        {
            for (var i = 0; i < seconds * 10; i++)
            {
                var content = File.Exists(log) ? File.ReadAllText(log) : "";
                if (content.Contains(text)) return content;
                Thread.Sleep(100);
            }
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        private static Process StartNews(string log, string control)
        {
            // xvfb-run -a picks a free display; the working directory is the news plugin folder of
            // the built app under out.
            var start = new ProcessStartInfo("xvfb-run", "-a mono Lemon.News.exe")
            {
                WorkingDirectory = Path.Combine(Repo.Root, "out", "App", "Plugin", "NewsStarter_1"),
                UseShellExecute = false
            };
            // These two variables connect the child process's engine to this test's log and
            // control files.
            start.EnvironmentVariables["WKE_STUB_LOG"] = log;
            start.EnvironmentVariables["WKE_STUB_CONTROL"] = control;
            return Process.Start(start);
        }

        private static void SetSwitch(string reply)
        {
            using (var client = new HttpClient())
            {
                // Result blocks; EnsureSuccessStatusCode throws on any non-success status and
                // fails the test.
                client.PostAsync("http://localhost:8780/news/switch", new StringContent(reply)).Result.EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public void ProgramShowsThePageAndEndsOnCloseWindow()
        {
            var log = Path.GetTempFileName();
            var control = Path.GetTempFileName();
            using (var news = StartNews(log, control))
            {
                // Waits until wkeMoveToCenter is logged, then checks the earlier calls in the
                // returned text.
                var calls = WaitFor(log, "wkeMoveToCenter");
                Assert.Contains("wkeCreateWebWindow type=1 parent=(nil) x=100 y=50 width=1024 height=768", calls);
                Assert.Contains("wkeSetWindowTitleW 会计头条", calls);
                Assert.Contains("Safari/537.36 LemonClient/1.0 News/1.0", calls);
                // The newline between the two lines requires the show call to come right after the
                // successful load.
                Assert.Contains("loading http://localhost:8780/news/page succeeded\nwkeShowWindow 1", calls);

                // Asks the engine to call closeWindow; the process must then exit within 20 s and
                // finalize the engine.
                File.AppendAllText(control, "call closeWindow\n");
                Assert.True(news.WaitForExit(20000));
                Assert.Contains("wkeFinalize", File.ReadAllText(log));
            }
        }

        [Fact]
        public void ProgramEndsAtOnceWhenTheSwitchIsOff()
        {
            try
            {
                // A "0" anywhere in the reply, its first character included, turns the news off.
                foreach (var reply in new[] { "{\"open\":0}", "0" })
                {
                    var log = Path.GetTempFileName();
                    SetSwitch(reply);
                    using (var news = StartNews(log, Path.GetTempFileName()))
                    {
                        Assert.True(news.WaitForExit(20000));
                    }
                    // An empty log shows that the program ended before making any engine call.
                    Assert.Equal("", File.ReadAllText(log));
                }
            }
            finally
            {
                // Turns the switch back on so later tests find the news enabled.
                SetSwitch("1");
            }
        }

        [Fact]
        public void WindowShowsTheFailureAndHandsOnNewViews()
        {
            // Here the engine runs inside the test process, so the log and control files come from
            // this process's own environment.
            var log = Environment.GetEnvironmentVariable("WKE_STUB_LOG");
            var control = Environment.GetEnvironmentVariable("WKE_STUB_CONTROL");
            var opened = new System.Collections.Concurrent.BlockingCollection<(wkeNavigationType, string)>();
            var window = new BlinkBrowserWindow(new BLinkBrowserOptions
            {
                CookiePath = Path.GetTempPath(),
                AppendUserAgent = new[] { "Test" },
                WindowRect = new Rectangle(0, 0, 800, 600),
                OnCreateViewCallback = (type, url) => opened.Add((type, url))
            });
            // Remembers the log's current length so later checks read only the calls made by this
            // test.
            var start = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            try
            {
                window.LoadUrl("http://localhost:8780/news/missing");
                var calls = File.ReadAllText(log).Substring(start);
                // A 404 load puts an HTML error page into the view instead of showing the window.
                Assert.Contains("wkeLoadHTMLW <h1>HTTP 404</h1>", calls);
                Assert.DoesNotContain("wkeShowWindow", calls);
                Assert.Equal("<h1>HTTP 404</h1>", window.HTML);

                // Setting Url loads the page, and a successful load now shows the window.
                window.Url = "http://localhost:8780/news/page";
                Assert.Equal("http://localhost:8780/news/page", window.Url);
                Assert.Contains("wkeShowWindow 1", File.ReadAllText(log).Substring(start));

                // The engine opens this URL as a link click, which reaches OnCreateViewCallback
                // and lands in the opened queue.
                File.AppendAllText(control, "open http://localhost:8780/news/other\n");
                Assert.True(opened.TryTake(out var view, 5000));
                Assert.Equal((wkeNavigationType.WKE_NAVIGATION_TYPE_LINKCLICK, "http://localhost:8780/news/other"), view);
            }
            finally
            {
                // Ends the engine, and with it the thread that follows the control file.
                window.Exit();
            }
        }
    }
}
