/*
 * Asynchronous ledger access for the client; setting up or switching a ledger yields an
 * LMAccContext.
 */
using Lemon.Acc.Metadata;
using System.Threading.Tasks;

namespace Lemon.Acc.Service
{
    public interface IAccountSetService
    {
        Task<LMAccContext> InitUserAccountSet();

        Task<LMAccountSetList> GetUserAllAccountSetsAsync();

        Task<LMAccContext> AccountSetSwitchingAsync(int asid);
    }
}
