// Stands in for System.Data.SqlClient.SqlCommand, running on MariaDB through MySqlConnector.
// - StoredProcedure "[X]" becomes CALL X(...) with X's parameters in declared order (read from
//   information_schema.PARAMETERS once per procedure). Declared parameter p_NAME takes
//   the app's @NAME; one not sent, or sent as C# null, is passed as NULL.
// - Text runs as given after rewriting the T-SQL forms the app uses that MariaDB lacks:
//   isnull( -> ifnull(, CONVERT(BIGINT,x) -> cast(x as signed), getdate()+'hh:mm:ss' ->
//   addtime(now(),'hh:mm:ss'), getdate() -> now().
// ExecuteNonQuery returns rows matched, as SQL Server counts them (MySqlConnector's default,
// UseAffectedRows=false); for CALL it is the count of the procedure's last statement.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        static readonly ConcurrentDictionary<string, string[]> ProcedureParameters =
            new ConcurrentDictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public int CommandTimeout { get; set; } = 30;

        public SqlConnection Connection { get; set; }

        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery()
        {
            using (MySqlCommand command = ToMySql())
                return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
        }

        // The MySqlConnector command for this one; the connection must be open.
        internal MySqlCommand ToMySql()
        {
            var command = new MySqlCommand { Connection = Connection.Inner, CommandTimeout = CommandTimeout };
            List<SqlParameter> sent = Parameters.Items.Where(p => p.Value != null).ToList();
            if (CommandType == CommandType.StoredProcedure)
            {
                string name = CommandText.Trim().TrimStart('[').TrimEnd(']');
                string[] declaredNames = ProcedureParameters.GetOrAdd(name, ReadParameters);
                var arguments = new List<string>();
                foreach (string declared in declaredNames)
                {
                    SqlParameter given = sent.FirstOrDefault(p => Matches(p.ParameterName, declared));
                    arguments.Add(given == null ? "NULL" : "@" + declared);
                    if (given != null)
                        command.Parameters.AddWithValue("@" + declared, given.Value);
                }
                SqlParameter unknown = sent.FirstOrDefault(p => !declaredNames.Any(d => Matches(p.ParameterName, d)));
                if (unknown != null)
                    throw new InvalidOperationException(unknown.ParameterName + " is not a parameter for procedure " + name + ".");
                command.CommandText = "CALL " + name + "(" + string.Join(", ", arguments) + ")";
            }
            else
            {
                command.CommandText = Rewrite(CommandText);
                foreach (SqlParameter p in sent)
                    command.Parameters.AddWithValue(p.ParameterName, p.Value);
            }
            return command;
        }

        static bool Matches(string appName, string declared)
        {
            return string.Equals("p_" + appName.TrimStart('@'), declared, StringComparison.OrdinalIgnoreCase);
        }

        string[] ReadParameters(string procedure)
        {
            using (var lookup = new MySqlCommand(
                "SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
                "AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", Connection.Inner))
            {
                lookup.Parameters.AddWithValue("@name", procedure);
                var names = new List<string>();
                using (MySqlDataReader reader = lookup.ExecuteReader())
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                return names.ToArray();
            }
        }

        static string Rewrite(string sql)
        {
            const RegexOptions I = RegexOptions.IgnoreCase;
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)\s*\+\s*'(\d{1,2}:\d{2}:\d{2})'", "addtime(now(),'$1')", I);
            sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "now()", I);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", I);
            for (Match m = Regex.Match(sql, @"\bconvert\s*\(\s*bigint\s*,", I); m.Success; m = Regex.Match(sql, @"\bconvert\s*\(\s*bigint\s*,", I))
            {
                int start = m.Index + m.Length, end = start, depth = 1;
                for (; ; end++)
                {
                    if (sql[end] == '(')
                        depth++;
                    else if (sql[end] == ')' && --depth == 0)
                        break;
                }
                sql = sql.Substring(0, m.Index) + "cast(" + sql.Substring(start, end - start) + " as signed)" + sql.Substring(end + 1);
            }
            return sql;
        }
    }
}
