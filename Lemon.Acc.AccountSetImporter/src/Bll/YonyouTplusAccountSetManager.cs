/*
 * Lists T+ account sets from the EAP_Account table of the UFTSystem database, using DsName
 * directly as the key and cAcc_Name as the value; MEF exports it under "TPlus".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SqlClient;

using System.ComponentModel.Composition;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    [Export("TPlus", typeof(IAccountSetManager))]
    public class YonyouTplusAccountSetManager : IAccountSetManager
    {
        public Dictionary<string, string> GetAccountSetList(BaseSqlHelperProvider sqlHelperProvider)
        {
            var result = new Dictionary<string, string>();

            string sql = "select DsName,cAcc_Name from EAP_Account";

            using (var reader = sqlHelperProvider.SetDataBase("UFTSystem").GetSqlHelper().ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    // Add throws on a repeated DsName, and GetString throws if either column is
                    // NULL.
                    result.Add(reader.GetString(0), reader.GetString(1));
                }
            }

            return result;
        }
    }
}
