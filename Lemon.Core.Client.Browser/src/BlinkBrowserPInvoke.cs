/*
 * The managed side of the node.dll browser engine's C API. The enums and cdecl delegates mirror
 * its types and callbacks, JsValue turns a script result into text, and the P/Invoke declarations
 * cover windows, loading, cookies, user agent and script calls. W-suffixed imports pass strings as
 * UTF-16 and wkeJsBindFunction passes its name as ANSI; engine char* results come back as IntPtr
 * for Utf8IntptrToString. A delegate handed over as a callback is not kept alive by the
 * marshaller, so the caller must hold a reference for as long as the engine may invoke it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lemon.Core.Client.Browser
{
    /// <summary>
    /// The numeric values cross the boundary as int and must equal the engine's own.
    /// </summary>
    public enum wkeWindowType
    {
        WKE_WINDOW_TYPE_POPUP = 0,
        WKE_WINDOW_TYPE_TRANSPARENT = 1,
        WKE_WINDOW_TYPE_CONTROL = 2
    }

    /// <summary>
    /// Given to wkeCreateViewCallback as the reason a new view is requested.
    /// </summary>
    public enum wkeNavigationType
    {
        WKE_NAVIGATION_TYPE_LINKCLICK = 0,
        WKE_NAVIGATION_TYPE_FORMSUBMITTE = 1,
        WKE_NAVIGATION_TYPE_BACKFORWARD = 2,
        WKE_NAVIGATION_TYPE_RELOAD = 3,
        WKE_NAVIGATION_TYPE_FORMRESUBMITT = 4,
        WKE_NAVIGATION_TYPE_OTHER = 5
    }

    /// <summary>
    /// Given to wkeLoadingFinishCallback as the outcome of a load.
    /// </summary>
    public enum wkeLoadingResult
    {
        WKE_LOADING_SUCCEEDED = 0,
        WKE_LOADING_FAILED = 1,
        WKE_LOADING_CANCELED = 2
    }

    /// <summary>
    /// url and failedReason arrive as raw pointers, not managed strings.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void wkeLoadingFinishCallback(IntPtr webView, IntPtr param, IntPtr url, wkeLoadingResult result, IntPtr failedReason);

    /// <summary>
    /// The returned pointer goes back to the engine as the view to use.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr wkeCreateViewCallback(IntPtr webView, IntPtr param, wkeNavigationType navigationType, IntPtr url);

    /// <summary>
    /// A function bound into the page's script; returns a jsValue.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long wkeJsNativeFunction(IntPtr es, IntPtr param);

    /// <summary>
    /// A script result (jsValue) with the exec state it belongs to.
    /// </summary>
    public class JsValue
    {
        /// <summary>
        /// A raw 64-bit jsValue handle, readable only together with the exec state it came from.
        /// </summary>
        private readonly long _value;
        private readonly IntPtr _es;

        public JsValue(long value, IntPtr es)
        {
            _value = value;
            _es = es;
        }

        public override string ToString()
        {
            // PtrToStringUni copies the UTF-16 text up to its NUL into a new managed string; a
            // zero pointer gives null.
            return Marshal.PtrToStringUni(BlinkBrowserPInvoke.jsToTempStringW(_es, _value));
        }
    }

    /// <summary>
    /// The browser engine's C API (node.dll, cdecl; W functions take UTF-16 strings).
    /// </summary>
    public static class BlinkBrowserPInvoke
    {
        /// <summary>
        /// node.dll is found through the normal DLL search, for example beside the executable.
        /// </summary>
        const string Dll = "node.dll";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void wkeInitialize();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void wkeFinalize();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr wkeCreateWebWindow(wkeWindowType type, IntPtr parent, int x, int y, int width, int height);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void wkeSetWindowTitleW(IntPtr webWindow, string title);

        /// <summary>
        /// MarshalAs I1 sends the bool as one byte, matching a C++ bool; the default four-byte
        /// Win32 BOOL marshalling would not fit this parameter.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void wkeSetCookieEnabled(IntPtr webView, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void wkeSetCookieJarPath(IntPtr webView, string path);

        /// <summary>
        /// The engine's UTF-8 user agent.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr wkeGetUserAgent(IntPtr webView);

        /// <summary>
        /// The setter takes UTF-16, while wkeGetUserAgent returns UTF-8 to be read with
        /// Utf8IntptrToString.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void wkeSetUserAgentW(IntPtr webView, string userAgent);

        /// <summary>
        /// The ANSI conversion uses the system code page, so ASCII names pass unchanged; fn must
        /// stay referenced while pages can call the function.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void wkeJsBindFunction(string name, wkeJsNativeFunction fn, IntPtr param, uint argCount);

        /// <summary>
        /// The callback delegate must stay referenced, for example in a field, while the view can
        /// still finish loads.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void wkeOnLoadingFinish(IntPtr webView, wkeLoadingFinishCallback callback, IntPtr param);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void wkeOnCreateView(IntPtr webView, wkeCreateViewCallback callback, IntPtr param);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void wkeLoadURLW(IntPtr webView, string url);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void wkeLoadHTMLW(IntPtr webView, string html);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void wkeShowWindow(IntPtr webWindow, [MarshalAs(UnmanagedType.I1)] bool show);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void wkeMoveToCenter(IntPtr webWindow);

        /// <summary>
        /// The native HWND of the web window, usable with the user32 calls in WindowsApi such as
        /// SendMessage.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr wkeGetWindowHandle(IntPtr webWindow);

        /// <summary>
        /// The long result is a jsValue handle of the same kind that JsValue wraps.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern long wkeRunJSW(IntPtr webView, string script);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr wkeGlobalExec(IntPtr webView);

        /// <summary>
        /// The UTF-8 text of a wkeString.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr wkeGetString(IntPtr str);

        /// <summary>
        /// Used by JsValue.ToString; the W form returns UTF-16, which PtrToStringUni reads.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr jsToTempStringW(IntPtr es, long value);

        /// <summary>
        /// jsNull and jsBoolean build jsValue results, for example as the return value of a
        /// wkeJsNativeFunction.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern long jsNull(IntPtr es);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern long jsBoolean(IntPtr es, [MarshalAs(UnmanagedType.I1)] bool value);

        /// <summary>
        /// Reads a NUL-terminated UTF-8 string.
        /// </summary>
        public static string Utf8IntptrToString(IntPtr ptr)
        {
            // A zero pointer gives empty text rather than null, so callers need no null check.
            if (ptr == IntPtr.Zero) return string.Empty;
            // Scans byte by byte to the NUL terminator; for example, the bytes E4 B8 AD 00 give
            // length 3 and decode to one character.
            var length = 0;
            while (Marshal.ReadByte(ptr, length) != 0) length++;
            var bytes = new byte[length];
            // Exactly length bytes are copied, leaving out the NUL, so the text has no trailing
            // '\0'.
            Marshal.Copy(ptr, bytes, 0, length);
            // Invalid UTF-8 sequences decode to U+FFFD replacement characters instead of throwing.
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Frees what the managed side no longer holds before the window goes away.
        /// </summary>
        public static void ClearMemory()
        {
            // Collect queues unreachable finalizable objects, and WaitForPendingFinalizers blocks
            // until their finalizers have run, so resources those finalizers release are gone when
            // this returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
