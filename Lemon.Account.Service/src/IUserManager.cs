/*
 * Asynchronous access to the signed-in user and to reloading it.
 */
using Lemon.Core.Client.User;
using System.Threading.Tasks;

namespace Lemon.Account.Service
{
    public interface IUserManager
    {
        Task<User> GetCurrentUserAsync();

        Task<bool> RefreshUserAsync();
    }
}
