/*
 * Declares three sign-in routes (password, QR code, auth code). Each is asynchronous and returns a
 * status paired with a token.
 */
using Lemon.Core.Client.User;
using System.Threading.Tasks;

namespace Lemon.Account.Service
{
    /// <summary>
    /// Values start at 1, so default(LoginStatus) is 0 and matches no named member.
    /// </summary>
    public enum LoginStatus
    {
        Success = 1,
        NetworkError = 2,
        UserInvalid=4,
        AuthCodeInvalid=8
    }
    public interface ISignInManager
    {
        Task<(LoginStatus loginStatus, Token token)> PasswordSignInAsync(PasswordSignInContext signInContext);
     
        Task<(LoginStatus loginStatus, Token token)> QrCodeSignInAsync(QrCodeSignInContext signInContext);
      
        Task<(LoginStatus loginStatus, Token token)> AuthCodeSignInfAsync(string authCode);

    }
}
