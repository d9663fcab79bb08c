/*
 * Reads the Kingdee account sets listed in the AcctCtl control database, mapping each database
 * name (FDBName) to its account-set name (FAcctName); MEF exports it under contract "KisJZW" as an
 * IAccountSetManager.
 */
using Lemon.Acc.AccountSetImporter.Bll;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Data;
using System.Data.SqlClient;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    [Export("KisJZW", typeof(IAccountSetManager))]
    public class KingdeeAccountSetManager: IAccountSetManager
    {

        /// <summary>
        /// 获取金蝶记帐王所有账套，返回key-Value  <数据库名，账套名>
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAccountSetList(BaseSqlHelperProvider sqlHelperProvider)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            var sql = $"select FDBName,FAcctName from t_ad_kdAccount_gl";
            // SetDataBase changes the provider's model, so later GetSqlHelper calls on this
            // provider also target AcctCtl.
            using (SqlDataReader dr = sqlHelperProvider.SetDataBase("AcctCtl").GetSqlHelper().ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    // Add throws on a repeated FDBName.
                    result.Add(dr.GetString(0), dr.GetString(1));
                }
            }
            return result;
        }
    }
}
