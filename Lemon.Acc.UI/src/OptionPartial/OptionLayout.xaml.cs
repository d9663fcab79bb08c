using System.Windows;
using System.Windows.Controls;

namespace Lemon.Acc.UI.OptionPartial
{
    /// <summary>
    /// The dialog that hosts an option page (About, Settings).
    /// </summary>
    public partial class OptionLayout : Window
    {
        public OptionLayout(Page page, double width, double height)
        {
            InitializeComponent();
            Width = width;
            Height = height;
            Title = page.Title;
            PageFrame.Navigate(page);
        }
    }
}
