/*
 * Holds the settings a BlinkBrowserWindow reads while it initialises its window, plus two
 * callbacks it reads again each time they fire. By default, closing does nothing, and a page
 * asking for a new window gets it in a separate popup.
 */
using System;
using System.Drawing;

namespace Lemon.Core.Client.Browser
{
    /// <summary>
    /// 浏览器配置
    /// </summary>
    public class BLinkBrowserOptions
    {
        /// <summary>
        /// 窗体句柄
        /// </summary>
        public IntPtr HostWinHandle { get; set; } = IntPtr.Zero;

        /// <summary>
        /// 窗口标题
        /// </summary>
        public string WinTitle { get; set; } = "示例客户端";

        /// <summary>
        /// cookie保存路径
        /// </summary>
        public String CookiePath { get; set; }

        /// <summary>
        /// 附加的UserAgent
        /// </summary>
        public String[] AppendUserAgent { get; set; }

        /// <summary>
        /// 窗体位置尺寸
        /// </summary>
        public Rectangle WindowRect { get; set; }

        /// <summary>
        /// 点击关闭窗口的回调
        /// </summary>
        public Action OnCloseWindow { get; set; } = () => { return; };

        /// <summary>
        /// 创建新窗口的回调，默认创建一个新窗口加载url
        /// </summary>
        public Action<wkeNavigationType, string> OnCreateViewCallback { get; set; } = (t, url) =>
        {
            // The default popup has no parent window and a fixed 1366 by 768 size. It is then
            // loaded with the requested url, shown and centred on screen.
            IntPtr popupWindow = BlinkBrowserPInvoke.wkeCreateWebWindow(wkeWindowType.WKE_WINDOW_TYPE_POPUP, IntPtr.Zero, 0, 0, 1366, 768);
            BlinkBrowserPInvoke.wkeLoadURLW(popupWindow, url);
            BlinkBrowserPInvoke.wkeShowWindow(popupWindow, true);
            BlinkBrowserPInvoke.wkeMoveToCenter(popupWindow);
        };
    }
}
