using System.Windows.Forms;

namespace Lemon.Acc.UI.Controls
{
    /// <summary>
    /// Draws the tray menu.
    /// </summary>
    public class NotifyMenuContextRenderer : ToolStripProfessionalRenderer
    {
    }
}
