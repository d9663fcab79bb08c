/*
 * Opens the given target through the operating system's shell via Process.Start.
 */
using Lemon.Core.Client.Http;
using System.ComponentModel.Composition;

namespace Lemon.Core.Client.Impl
{
    [Export(typeof(IBrowser))]
    public class DefaultBrowser : IBrowser
    {
        public void OpenWindow(string navigate)
        {
            System.Diagnostics.Process.Start(navigate);
        }
    }
}
