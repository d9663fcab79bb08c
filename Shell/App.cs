using System;
using System.Linq;
using System.Windows;
using ValteTia.Startup.Core;

namespace Lemon.Client
{
    /// <summary>
    /// The client shell: drives StartupClient through the application's life.
    /// </summary>
    public class App : Application
    {
        private readonly IStartup _startup = new StartupClient();

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _startup.InitApp(this);
            _startup.OnStartup(string.Join(" ", e.Args));
            // A Closing event quits only once no window is left open.
            _startup.Startup(() => Windows.OfType<Window>().All(w => !w.IsVisible), Shutdown, ex =>
            {
                MessageBox.Show(ex.Message, "Lemon");
                Shutdown(1);
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _startup.Exit();
            base.OnExit(e);
        }
    }
}
