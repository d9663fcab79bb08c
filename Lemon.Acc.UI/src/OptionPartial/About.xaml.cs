/*
 * Backs the About page: the page binds to itself and offers one command that closes whichever
 * window is hosting it.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lemon.Acc.UI.OptionPartial
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Page
    {
        public ICommand CloseWindow { get; private set; }

        public About()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach CloseWindow.
            this.DataContext = this;

            CloseWindow = new RelayCommand(() => {
                Window win = Window.GetWindow(this);
                win.Close();
            });
        }
    }
}
