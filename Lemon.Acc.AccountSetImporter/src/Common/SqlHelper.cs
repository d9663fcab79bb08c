using System.Data;
using System.Data.SqlClient;

namespace Lemon.Acc.AccountSetImporter.Common
{
    /// <summary>
    /// Runs SQL on one connection string; each call opens a connection of its own.
    /// </summary>
    public class SqlHelper
    {
        private readonly string _connectionString;

        public SqlHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The reader closes its connection when it is disposed.
        /// </summary>
        public SqlDataReader ExecuteReader(string sql, params SqlParameter[] parameters)
        {
            var connection = new SqlConnection(_connectionString);
            try
            {
                var command = new SqlCommand(sql, connection);
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The first column of the first row, or null when there is no row.
        /// </summary>
        public object ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(_connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
