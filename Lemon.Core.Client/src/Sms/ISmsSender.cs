/*
 * Sends a register verify code and returns success, the Verify stamps and a message.
 */
using System.Threading.Tasks;

namespace Lemon.Core.Client.Sms
{
    public interface ISmsSender
    {
        Task<(bool, Verify, string)> SendRegisterVerifyCodeAsync(string mobile, string clientId, string clientType, bool isVms);
    }
}
