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
    /// Opens the ledger main window on the start event (the sign-in window first while nobody is
    /// signed in), and brings it forward when the hub asks the running client to show itself.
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
                if (m == "Start://Acc" && ClientEnvironment.Get<UserContext>() == null)
                {
                    var signIn = Application.Current.Windows.OfType<SignInWindow>().FirstOrDefault() ?? new SignInWindow();
                    signIn.Show();
                    signIn.Activate();
                }
                else if (m == "Start://Acc" || m == "Show://Acc")
                {
                    var window = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault() ?? new MainWindow();
                    window.Show();
                    window.Activate();
                }
            });
            return Task.FromResult(0);
        }
    }
}
