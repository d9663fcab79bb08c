/*
 * Server, login and database of a SQL Server source; the password is held as an ordinary string.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// SQL Server 连接信息
    /// </summary>
    public class SqlHelperModel
    {
        public string Server { get; set; }

        public string Uid { get; set; }

        public string Pwd { get; set; }

        public string DataBase { get; set; }
    }
}
