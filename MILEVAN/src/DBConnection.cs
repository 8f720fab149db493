/*
 * Runs SQL commands through a single SqlConnection field and returns a DataTable, an affected-row
 * count or a DataSet. Each method sets a 30-second timeout, closes the connection if it is open,
 * reopens it, runs the command and closes it again in finally. Errors are swallowed, with null or
 * 0 returned. The command is not bound to con here, so it runs on whatever connection the caller
 * gave it.
 */
using System;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;

namespace MILEVAN
{
    public class DBConnection
    {
        public const string connectionString = "Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>";
        /// <summary>
        /// One connection per instance, reused by every call on that instance.
        /// </summary>
        public SqlConnection con = new SqlConnection(connectionString);

        public DataTable GetData(SqlCommand FnCmd)
        {
            SqlDataAdapter da;
            DataTable dt;
            try
            {
                da = new SqlDataAdapter(FnCmd);
                dt = new DataTable
                {
                    Locale = System.Globalization.CultureInfo.InvariantCulture
                };
                // A query that takes longer than 30 seconds fails.
                FnCmd.CommandTimeout = 30;
                // Closing first keeps the Open below from throwing on an already-open connection.
                if (con.State == ConnectionState.Open)
                {
                    con.Close();
                }
                con.Open();
                da.Fill(dt);
                return dt;
            }
            catch (Exception)
            {
                // Any failure, a timeout included, gives null instead of an exception.
                return null;
            }
            finally
            {
                con.Close();
            }
        }

        public int SetData(SqlCommand FnCmd)
        {
            try
            {
                FnCmd.CommandTimeout = 30;
                if (con.State == ConnectionState.Open)
                {
                    con.Close();
                }
                con.Open();
                // Gives rows affected, or -1 for statements that report none.
                return FnCmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // On failure this is indistinguishable from a command that changed no rows.
                return 0;
            }
            finally
            {
                con.Close();
            }
        }
        public DataSet GetDatadataset(SqlCommand FnCmd)
        {
            SqlDataAdapter da;
            DataSet ds;
            try
            {
                da = new SqlDataAdapter(FnCmd);
                ds = new DataSet
                {
                    Locale = System.Globalization.CultureInfo.InvariantCulture
                };
                FnCmd.CommandTimeout = 30;
                if (con.State == ConnectionState.Open)
                {
                    con.Close();
                }
                con.Open();
                // Fill adds one table for each result set the command returns.
                da.Fill(ds);
                return ds;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                con.Close();
            }
        }
    }
}
