/*
 * Wraps one Blink web window. The constructor initialises the engine and creates a transparent
 * window over the host handle at the configured rectangle. It then sets the title, cookie jar and
 * user agent, exposes closeWindow and moveWindow to page scripts, and registers load-finish and
 * new-view callbacks. The window stays hidden until the first successful load, when it is shown
 * and centred once. A failed load replaces the page with the failure reason. Url, HTML, LoadUrl
 * and InvokeJSW all act on the same window handle, and Exit finalizes the engine.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;

namespace Lemon.Core.Client.Browser
{
    /// <summary>
    /// 浏览器窗体
    /// </summary>
    public class BlinkBrowserWindow
    {
        //浏览器配置
        private BLinkBrowserOptions _options;
        /// <summary>
        /// Handle from wkeCreateWebWindow, passed to every later engine call; HTML and Url skip
        /// their work while it is zero.
        /// </summary>
        private IntPtr _currentBWindow;
        /// <summary>
        /// Set by the first ShowWindow call, so later successful loads do not show and re-centre
        /// the window again.
        /// </summary>
        private bool _isActive = false;
        /// <summary>
        /// The callback delegates live in fields so the garbage collector cannot reclaim them while
        /// native code still holds pointers to them.
        /// </summary>
        private wkeLoadingFinishCallback _wkeLoadingFinishCallback;
        private wkeCreateViewCallback _wkeCreateViewCallback;

        //注入js事件
        private wkeJsNativeFunction _closeApp;

        /// <summary>
        /// Kept in a field for the same reason as the other callback delegates: the engine calls it
        /// long after Init returns.
        /// </summary>
        private wkeJsNativeFunction _moveWindow;


        /// <summary>
        /// Init dereferences options, CookiePath and AppendUserAgent, so all three must be non-null
        /// before construction.
        /// </summary>
        public BlinkBrowserWindow(BLinkBrowserOptions options)
        {
            _options = options;
            Init();
        }

        private void Init()
        {
            // 初始化 Blink 环境
            BlinkBrowserPInvoke.wkeInitialize();

            // 创建窗口,真正的窗口位置
            _currentBWindow = BlinkBrowserPInvoke.wkeCreateWebWindow(
                wkeWindowType.WKE_WINDOW_TYPE_TRANSPARENT,
                _options.HostWinHandle,
                _options.WindowRect.Left,
                _options.WindowRect.Top,
                _options.WindowRect.Width,
                _options.WindowRect.Height);

            //设置窗口标题
            BlinkBrowserPInvoke.wkeSetWindowTitleW(_currentBWindow, _options.WinTitle);

            // 启用cookie
            BlinkBrowserPInvoke.wkeSetCookieEnabled(_currentBWindow, true);

            // cookie 目录创建
            var cookiePath = Path.Combine(_options.CookiePath, "cookie");
            // For example, a CookiePath of C:\data gives the jar folder C:\data\cookie, created on
            // first run if absent.
            if (!Directory.Exists(cookiePath))
            {
                Directory.CreateDirectory(cookiePath);
            }
            BlinkBrowserPInvoke.wkeSetCookieJarPath(_currentBWindow, cookiePath);

            // 设置 User-Agent
            var userAgent = Marshal.PtrToStringAnsi(BlinkBrowserPInvoke.wkeGetUserAgent(_currentBWindow));
            // AppendUserAgent must be non-null. Each part follows a space, so {"A","B"} adds " A B"
            // to the engine's default string.
            userAgent += string.Concat(_options.AppendUserAgent.Select(part => " " + part));
            // The combined string is written back with the wide-string setter.
            BlinkBrowserPInvoke.wkeSetUserAgentW(_currentBWindow, userAgent);

            //初始化默认的JS事件
            _closeApp = new wkeJsNativeFunction(delegate (IntPtr es, IntPtr param)
            {
                // A page calling closeWindow() triggers ClearMemory and then the configured
                // OnCloseWindow, and the script gets JS null back.
                BlinkBrowserPInvoke.ClearMemory();
                _options.OnCloseWindow.Invoke();
                return BlinkBrowserPInvoke.jsNull(es);
            });

            _moveWindow = new wkeJsNativeFunction(delegate (IntPtr es, IntPtr param)
            {
                // Releasing mouse capture and sending WM_SYSCOMMAND with SC_MOVE | HTCAPTION makes
                // Windows start dragging the window as if its title bar were grabbed. This lets a
                // page without a native frame be moved, and the script receives false.
                IntPtr hwnd = BlinkBrowserPInvoke.wkeGetWindowHandle(_currentBWindow);
                WindowsApi.ReleaseCapture();
                WindowsApi.SendMessage(hwnd, WindowsApi.WM_SYSCOMMAND, WindowsApi.SC_MOVE | WindowsApi.HTCAPTION, 0);
                return BlinkBrowserPInvoke.jsBoolean(es, false);
            });

            //封装成供页面使用的api
            BlinkBrowserPInvoke.wkeJsBindFunction("closeWindow", _closeApp, IntPtr.Zero, 1);
            // The first argument is the name page scripts call. Both bindings pass IntPtr.Zero as
            // the parameter and declare an argument count of 1.
            BlinkBrowserPInvoke.wkeJsBindFunction("moveWindow", _moveWindow, IntPtr.Zero, 1);

            // 页面加载完成回调
            _wkeLoadingFinishCallback = new wkeLoadingFinishCallback(OnwkeLoadingFinishCallback);
            // Fires for every load, successful or failed; see OnwkeLoadingFinishCallback.
            BlinkBrowserPInvoke.wkeOnLoadingFinish(_currentBWindow, _wkeLoadingFinishCallback, IntPtr.Zero);

            //截获 window.open 打开新窗口
            _wkeCreateViewCallback = new wkeCreateViewCallback(OnwkeCreateViewCallback);
            // The window handle is passed as the user parameter that comes back as param in
            // OnwkeCreateViewCallback.
            BlinkBrowserPInvoke.wkeOnCreateView(_currentBWindow, _wkeCreateViewCallback, _currentBWindow);
        }

        /// <summary>
        ///  执行js返回结果
        /// </summary>
        /// <param name="js"></param>
        /// <returns></returns>
        public JsValue InvokeJSW(string js)
        {
            // Pairs the script result with the window's global exec state, so that JsValue can
            // convert it, for example with ToString.
            return new JsValue(BlinkBrowserPInvoke.wkeRunJSW(_currentBWindow, js), BlinkBrowserPInvoke.wkeGlobalExec(_currentBWindow));
        }

        /// <summary>
        /// webview的html内容
        /// 先设置html内容再展示窗口，不然会有闪缩效果
        /// </summary>
        public string HTML
        {
            get
            {
                if (_currentBWindow != IntPtr.Zero)
                {
                    // Reads the live markup by running script in the page rather than returning
                    // the HTML last assigned.
                    return InvokeJSW("return document.documentElement.outerHTML").ToString();
                }
                return string.Empty;
            }
            set
            {
                // Assigning while the handle is zero is silently ignored.
                if (_currentBWindow != IntPtr.Zero)
                    BlinkBrowserPInvoke.wkeLoadHTMLW(_currentBWindow, value);
            }
        }

        private string _url;
        /// <summary>
        /// url地址
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                // The stored value is replaced by the loaded address on each successful load, so
                // after a redirect the getter returns the final URL.
                _url = value;
                if (_currentBWindow != IntPtr.Zero)
                    BlinkBrowserPInvoke.wkeLoadURLW(_currentBWindow, this._url);
            }
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        private void ShowWindow()
        {
            if (_isActive) return;
            _isActive = true;

            //显示窗口
            BlinkBrowserPInvoke.wkeShowWindow(_currentBWindow, true);
            //窗口居中
            BlinkBrowserPInvoke.wkeMoveToCenter(_currentBWindow);
        }

        /// <summary>
        /// 页面加载完成
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="param"></param>
        /// <param name="url"></param>
        /// <param name="result"></param>
        /// <param name="failedReason"></param>
        private void OnwkeLoadingFinishCallback(IntPtr webView, IntPtr param, IntPtr url, wkeLoadingResult result, IntPtr failedReason)
        {
            // 页面加载失败
            if (result == wkeLoadingResult.WKE_LOADING_FAILED)
            {
                // The failure reason is logged to the console and also loaded into the same window
                // as an h1 heading.
                System.Console.WriteLine("call OnwkeLoadingFinishCallback 加载失败 failedReason:" + BlinkBrowserPInvoke.Utf8IntptrToString(BlinkBrowserPInvoke.wkeGetString(failedReason)));
                HTML = "<h1>" + BlinkBrowserPInvoke.Utf8IntptrToString(BlinkBrowserPInvoke.wkeGetString(failedReason)) + "</h1>";
            }
            else
            {
                // Only a successful load updates _url and can make the window visible.
                _url = BlinkBrowserPInvoke.Utf8IntptrToString(BlinkBrowserPInvoke.wkeGetString(url));
                this.ShowWindow();
            }
        }

        /// <summary>
        /// 创建新窗口回调
        /// 未设置回调时在当前webview中打开
        /// </summary>
        /// <param name="webView"></param>
        /// <param name="param"></param>
        /// <param name="navigationType"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private IntPtr OnwkeCreateViewCallback(IntPtr webView, IntPtr param, wkeNavigationType navigationType, IntPtr url)
        {
            // With a callback set (the default), the URL is handed to it and IntPtr.Zero goes back
            // to the engine. With none, the request is logged and the current webView is returned.
            if(_options.OnCreateViewCallback != null)
            {
                _options.OnCreateViewCallback(navigationType,BlinkBrowserPInvoke.Utf8IntptrToString(BlinkBrowserPInvoke.wkeGetString(url)));
                return IntPtr.Zero;
            }
            else
            {
                System.Console.WriteLine("OnwkeCreateViewCallback url:" + BlinkBrowserPInvoke.Utf8IntptrToString(BlinkBrowserPInvoke.wkeGetString(url)));
                System.Console.WriteLine("OnwkeCreateViewCallback navigationType:" + navigationType);
                return webView;//过滤掉所有弹出的窗体
            }

        }

        /// <summary>
        /// 加载url
        /// </summary>
        /// <param name="url"></param>
        public void LoadUrl(string url)
        {
            // Unlike the Url setter, this does not update _url; _url only catches up when the load
            // finishes successfully.
            BlinkBrowserPInvoke.wkeLoadURLW(_currentBWindow, url);
        }

        /// <summary>
        /// 释放浏览器资源
        /// </summary>
        public void Exit()
        {
            // Only finalizes the engine; it does not call OnCloseWindow or clear the window
            // handle.
            BlinkBrowserPInvoke.wkeFinalize();
        }
    }
}
