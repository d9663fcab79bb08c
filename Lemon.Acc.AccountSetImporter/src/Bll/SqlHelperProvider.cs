/*
 * Builds SqlHelper objects from a SqlHelperModel holding server, database and credentials. The
 * abstract base keeps the model and its field checks, and lets callers switch the target database
 * with SetDataBase, which returns the provider so GetSqlHelper can be chained onto it. Each
 * subclass's GetSqlHelper runs its checks first and then turns the model into a connection string,
 * using either Windows integrated security or a user ID and password.
 */
using System;
using System.Data.SqlClient;
using Lemon.Acc.AccountSetImporter.Common;
using Lemon.Acc.AccountSetImporter.Models;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    public abstract class BaseSqlHelperProvider
    {
        protected SqlHelperModel _sqlHelperModel;

        public abstract SqlHelper GetSqlHelper();

        protected BaseSqlHelperProvider(SqlHelperModel sqlHelperModel)
        {
            _sqlHelperModel = sqlHelperModel;
        }

        /// <summary>
        /// Never returns false: a null or empty Server throws instead, so the result is always
        /// true.
        /// </summary>
        protected bool CheckServer()
        {
            if (!string.IsNullOrEmpty(_sqlHelperModel.Server))
            {
                return true;
            }
            else
            {
                throw new Exception("Server不能为空");
            }
        }

        protected bool CheckUidPwd()
        {
            if (!string.IsNullOrEmpty(_sqlHelperModel.Uid) && !string.IsNullOrEmpty(_sqlHelperModel.Pwd))
            {
                return true;
            }
            else
            {
                throw new Exception("用户名或密码不能为空");
            }
        }

        protected bool CheckDataBase()
        {
            if (!string.IsNullOrEmpty(_sqlHelperModel.DataBase))
            {
                return true;
            }
            else
            {
                throw new Exception("DataBase不能为空");
            }
        }

        public string DataBase
        {
            get { return _sqlHelperModel.DataBase; }
        }

        /// <summary>
        /// Overwrites the database on the model itself, so the change stays for every later
        /// GetSqlHelper call on this provider.
        /// </summary>
        public BaseSqlHelperProvider SetDataBase(string dataBase)
        {
            _sqlHelperModel.DataBase = dataBase;
            return this;
        }
    }

    public class WindowsSqlHelperProvider : BaseSqlHelperProvider
    {
        public WindowsSqlHelperProvider(SqlHelperModel sqlHelperModel)
            : base(sqlHelperModel)
        {
        }

        //init SqlHelper
        public override SqlHelper GetSqlHelper()
        {
            //check some
            CheckServer();
            CheckDataBase();
            // Integrated security uses the Windows identity of the running process, so Uid and Pwd
            // are neither checked nor sent.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = _sqlHelperModel.Server,
                InitialCatalog = _sqlHelperModel.DataBase,
                IntegratedSecurity = true
            };
            return
                new SqlHelper(builder.ConnectionString);
        }
    }

    public class UidPwdSqlHelperProvider : BaseSqlHelperProvider
    {
        public UidPwdSqlHelperProvider(SqlHelperModel sqlHelperModel)
            : base(sqlHelperModel)
        {
        }

        public override SqlHelper GetSqlHelper()
        {
            CheckServer();
            // Both user ID and password must be non-empty; the first failing check throws, so a
            // Server error is reported before a credential error.
            CheckUidPwd();
            CheckDataBase();
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = _sqlHelperModel.Server,
                InitialCatalog = _sqlHelperModel.DataBase,
                UserID = _sqlHelperModel.Uid,
                Password = _sqlHelperModel.Pwd
            };
            return
                new SqlHelper(builder.ConnectionString);
        }
    }
}
