using Lemon.Acc.Metadata;
using Lemon.Acc.UI.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Lemon.Acc.UI
{
    /// <summary>
    /// The ledger main window, driven by MainWindowViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel = new MainWindowViewModel();
            Loaded += async (s, e) => await _viewModel.MenuViewModel.LoadMenu(MenuPanel);
        }

        /// <summary>
        /// Each page's script reaches the client through JsFuntionsModel.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            ((WebBrowser)sender).ObjectForScripting = JsFuntionsModel.Instance;
        }

        /// <summary>
        /// A ledger the user picks is switched to, then the bar reloads.
        /// </summary>
        private async void OnAccountSetChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AccountSets.IsDropDownOpen && AccountSets.SelectedItem is LMAccountSet set
                && await _viewModel.AccountSetBarViewModel.AccountSetSwitching(set.AsId))
            {
                _viewModel.AccountSetBarViewModel.LoadAccountSetInfo();
            }
        }
    }
}
