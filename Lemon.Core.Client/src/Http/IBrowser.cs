/*
 * Declares one call that opens a window at the given navigation target.
 */
namespace Lemon.Core.Client.Http
{
    public interface IBrowser
    {
        void OpenWindow(string navigate);
    }
}
