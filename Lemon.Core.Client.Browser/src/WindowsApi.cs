/*
 * user32 imports and message constants for acting on native windows, such as the handle
 * wkeGetWindowHandle returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Lemon.Core.Client.Browser
{
    /// <summary>
    /// The user32 calls the browser window needs.
    /// </summary>
    public static class WindowsApi
    {
        public const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// SC_MOVE plus HTCAPTION gives 0xF012, the WM_SYSCOMMAND wParam that starts a mouse-driven
        /// window move.
        /// </summary>
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
    }
}
