/*
 * Reads the T3 account registry from the UA_Account table of the UFSystem database and maps a
 * built database name to each account's name; MEF exports it under the "T3" contract name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SqlClient;

using System.ComponentModel.Composition;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    [Export("T3", typeof(IAccountSetManager))]
    public class YonyouT3AccountSetManager : IAccountSetManager
    {
        public Dictionary<string,string> GetAccountSetList(BaseSqlHelperProvider sqlHelperProvider)
        {
            var result = new Dictionary<string, string>();

            string sql = "select cAcc_Id,cAcc_Name,iYear from UA_Account";

            using (var reader = sqlHelperProvider.SetDataBase("UFSystem").GetSqlHelper().ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    // The key is UFDATA_{id}_{year}, so id 001 with iYear 12 gives UFDATA_001_12;
                    // iYear is read as a 16-bit integer, and a repeated id-year pair makes Add
                    // throw.
                    result.Add(string.Format("UFDATA_{0}_{1}", reader.GetString(0), reader.GetInt16(2)), reader.GetString(1));
                }
            }

            return result;
        }
    }
}
