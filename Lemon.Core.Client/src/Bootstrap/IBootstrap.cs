using System.Threading.Tasks;

namespace Lemon.Core.Client.Bootstrap
{
    /// <summary>
    /// A module or plug-in start; it subscribes to the bus for the events it acts on.
    /// </summary>
    public interface IBootstrap
    {
        Task RunAsync(AppLifeEventBus bus);
    }
}
