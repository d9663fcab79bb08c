using System;
using System.Windows;

namespace ValteTia.Startup.Core
{
    /// <summary>
    /// The client's start-up as the shell drives it: InitApp, OnStartup, Startup, and Exit when the
    /// application exits.
    /// </summary>
    public interface IStartup
    {
        void InitApp(Application app);

        void OnStartup(string commandLine);

        void Startup(Func<bool> isAppQuiting, Action quitApp, Action<Exception> onError);

        void Exit();
    }
}
