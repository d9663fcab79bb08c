using Lemon.Acc.UI.Controls;
using System.Drawing;
using System.Reactive.Subjects;
using System.Windows.Forms;

namespace Lemon.Acc.UI
{
    /// <summary>
    /// The tray icon; its menu pushes "show", "newvoucher" and "close" into the messager.
    /// </summary>
    public class AccNotifyIcon
    {
        private readonly NotifyIcon _notifyIcon;

        public AccNotifyIcon(Subject<string> messager)
        {
            var menu = new NotifyBarMenuContext();
            menu.Items.Add("显示主窗口", null, (s, e) => messager.OnNext("show"));
            menu.Items.Add("新增凭证", null, (s, e) => messager.OnNext("newvoucher"));
            menu.Items.Add("退出", null, (s, e) => messager.OnNext("close"));
            _notifyIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = "Lemon.Acc",
                ContextMenuStrip = menu,
                Visible = true
            };
            _notifyIcon.DoubleClick += (s, e) => messager.OnNext("show");
            // Disposed on exit so the icon does not stay in the tray.
            System.Windows.Application.Current.Exit += (s, e) => _notifyIcon.Dispose();
        }
    }
}
