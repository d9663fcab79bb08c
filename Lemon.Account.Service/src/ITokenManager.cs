/*
 * Contract to asynchronously refresh a token for a UserContext, returning a success bool.
 */
using Lemon.Core.Client.User;
using System.Threading.Tasks;

namespace Lemon.Account.Service
{
    public interface ITokenManager
    {
        Task<bool> RefreshTokenAsync(UserContext uct);
    }
    
}
