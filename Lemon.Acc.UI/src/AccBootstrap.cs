using Lemon.Core.Client;
using Lemon.Core.Client.Bootstrap;
using Lemon.Core.Client.User;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lemon.Acc.UI
{
    /// <summary>
    /// Opens the ledger main window on the start or show event (the sign-in window instead while
    /// nobody is signed in), and brings it forward when the hub asks the running client to show itself.
    /// </summary>
    [Export(typeof(IBootstrap))]
    [ExportMetadata("Order", 1000)]
    [ExportMetadata("Name", "AccMainWindow")]
    public class AccBootstrap : IBootstrap
    {
        public Task RunAsync(AppLifeEventBus bus)
        {
            bus.ObserveOnDispatcher().Subscribe((AppLifeEventBusUri m) =>
            {
                if (m == "Start://Acc" || m == "Show://Acc")
                {
                    if (ClientEnvironment.Get<UserContext>() == null)
                    {
                        ShowWindow<SignInWindow>();
                    }
                    else
                    {
                        ShowWindow<MainWindow>();
                    }
                }
            });
            return Task.FromResult(0);
        }

        /// <summary>
        /// Shows the open window of type T, or a new one, and brings it to the front.
        /// </summary>
        internal static void ShowWindow<T>() where T : Window, new()
        {
            var window = Application.Current.Windows.OfType<T>().FirstOrDefault() ?? new T();
            window.Show();
            window.Activate();
        }
    }
}
