// Stands in for System.Data.SqlClient.SqlConnection. Whatever server the connection string
// names, it opens the MariaDB on this machine given by the environment variable MILEVAN_MARIADB
// (a MySqlConnector connection string; default: local user milevan, database milevan).
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        const string DefaultMariaDb = "Server=127.0.0.1;Port=3306;User ID=milevan;Password=milevan;Database=milevan";

        internal readonly MySqlConnection Inner;

        // The SQL Server connection string is ignored on purpose: it names servers not reachable here.
        public SqlConnection(string connectionString)
        {
            string setting = Environment.GetEnvironmentVariable("MILEVAN_MARIADB");
            Inner = new MySqlConnection(string.IsNullOrEmpty(setting) ? DefaultMariaDb : setting);
        }

        public ConnectionState State => Inner.State;

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();
    }
}
