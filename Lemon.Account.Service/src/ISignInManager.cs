using Lemon.Core.Client.User;
using System.Threading.Tasks;

namespace Lemon.Account.Service
{
    /// <summary>
    /// Values are powers of two, and no member is zero, so default(LoginStatus) matches no named
    /// status.
    /// </summary>
    public enum LoginStatus
    {
        Ok = 1,
        Error = 2,
        PasswordOrUserName=4,
        VerifyCode=8,
        // The names SignInManager returns.
        Success = Ok,
        NetworkError = Error,
        UserInvalid = PasswordOrUserName,
        AuthCodeInvalid = VerifyCode
    }
    public interface ISignInManager
    {
        Task<(LoginStatus loginStatus, Token token)> PasswordSignInAsync(PasswordSignInContext signInContext);
     
        Task<(LoginStatus loginStatus, Token token)> QrCodeSignInAsync(QrCodeSignInContext signInContext);
      
        Task<(LoginStatus loginStatus, Token token)> AuthCodeSignInfAsync(string authCode);

    }
}
