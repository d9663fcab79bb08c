/*
 * Asynchronously packs an account set from the given provider, wrapping the result in
 * ResponseData.
 */
using System.Threading.Tasks;
using Lemon.Acc.AccountSetImporter.Models;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    public interface IExportHandler
    {
        Task<ResponseData<AccountSet>> StartPack(BaseSqlHelperProvider sqlHelperProvider);
    }
}
