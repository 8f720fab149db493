// Stands in for System.Data.SqlClient.SqlParameter and SqlParameterCollection: a name and a
// value, added with AddWithValue. A null value is kept here but never sent (SQL Server semantics).
using System.Collections.Generic;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> Items = new List<SqlParameter>();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlParameter(parameterName, value);
            Items.Add(parameter);
            return parameter;
        }
    }
}
