// Stands in for System.Data.SqlClient.SqlDataAdapter: runs SelectCommand on MariaDB (see
// SqlCommand) and fills the first result set into a DataTable, or every result set into a DataSet.
// Like SqlClient, it opens a closed connection for the fill and closes it again.
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlDataAdapter : IDisposable
    {
        public SqlDataAdapter(SqlCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
            : this(new SqlCommand(selectCommandText, selectConnection))
        {
        }

        public SqlCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable) => Run(adapter => adapter.Fill(dataTable));

        public int Fill(DataSet dataSet) => Run(adapter => adapter.Fill(dataSet));

        int Run(Func<MySqlDataAdapter, int> fill)
        {
            SqlConnection connection = SelectCommand.Connection;
            bool wasClosed = connection.State != ConnectionState.Open;
            if (wasClosed)
                connection.Open();
            try
            {
                using (MySqlCommand command = SelectCommand.ToMySql())
                using (var adapter = new MySqlDataAdapter(command))
                    return fill(adapter);
            }
            finally
            {
                if (wasClosed)
                    connection.Close();
            }
        }

        public void Dispose()
        {
        }
    }
}
