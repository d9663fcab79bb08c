using Lemon.Acc.Service;
using Lemon.Account.Service;
using Lemon.Core.Client;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.User;
using System.Windows;

namespace Lemon.Acc.UI
{
    /// <summary>
    /// Signs in with mobile and password and keeps the user and ledger that MainWindow reads,
    /// then opens MainWindow in its place.
    /// </summary>
    public partial class SignInWindow : Window
    {
        public SignInWindow()
        {
            InitializeComponent();
        }

        private async void OnSignIn(object sender, RoutedEventArgs e)
        {
            if (!long.TryParse(Mobile.Text, out var mobile))
            {
                Message.Text = "请输入正确的手机号";
                return;
            }
            SignInButton.IsEnabled = false;
            var (status, token) = await LMContainer.Instance.Resolve<ISignInManager>()
                .PasswordSignInAsync(new PasswordSignInContext { Mobile = mobile, Password = Password.Password });
            if (status != LoginStatus.Success)
            {
                Message.Text = status.ToString();
                SignInButton.IsEnabled = true;
                return;
            }
            ClientEnvironment.Set(new UserContext { Token = token });
            await LMContainer.Instance.Resolve<IUserManager>().RefreshUserAsync();
            ClientEnvironment.Set(await LMContainer.Instance.Resolve<IAccountSetService>().InitUserAccountSet());
            // MainWindow opens before this one closes, so the application never runs out of windows.
            AccBootstrap.ShowWindow<MainWindow>();
            Close();
        }
    }
}
