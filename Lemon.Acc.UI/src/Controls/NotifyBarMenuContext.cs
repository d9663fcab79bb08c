/*
 * Context menu for the notification area that draws through NotifyMenuContextRenderer and shows no
 * image margin.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Forms;

namespace Lemon.Acc.UI.Controls
{
    public class NotifyBarMenuContext : ContextMenuStrip
    {
        public NotifyBarMenuContext() {
            this.Renderer = new NotifyMenuContextRenderer();
            this.ShowImageMargin = false;
        }
    }
}
