/*
 * Lists account sets as a key-to-name dictionary read through a SQL helper provider.
 */
using System.Collections.Generic;

using System.Data.SqlClient;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    public interface IAccountSetManager
    {
        Dictionary<string,string> GetAccountSetList(BaseSqlHelperProvider sqlHelperProvider);
    }
}
