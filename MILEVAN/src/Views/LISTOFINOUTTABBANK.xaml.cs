/*
 * Builds a two-tab page for one passed-in value. It runs the same stored procedure twice on the
 * shared connection, once with an inbound flag and once with an outbound flag, and puts each
 * result's row count in a tab title. Both child pages receive the same value.
 */
using System.Data;
using System.Data.SqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MILEVAN;
namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LISTOFINOUTTABBANK : TabbedPage
    {
        /// <summary>
        /// Shared by every query method here; each command is built on its con property and run
        /// through GetData.
        /// </summary>
        DBConnection cn = new DBConnection();
        public LISTOFINOUTTABBANK(string datas)
		{
			InitializeComponent ();
            DataTable dt = AddSalesTransactiongetvehinn(datas);
            DataTable dtOut = AddSalesTransactiongetvehOUT(datas);

            // If a query returns null, the null-conditional yields null and the title becomes
            // "in()"; with 3 rows it reads "in(3)".
            Children.Add(new BanklistNew(datas) { Title = "in(" + dt?.Rows.Count + ")", BackgroundColor = Color.White });
            Children.Add(new Bankfilterout(datas) { Title = "OUT(" + dtOut?.Rows.Count + ")", BackgroundColor = Color.White });
        }
        public DataTable AddSalesTransactiongetvehinn(string ss)
        {
            SqlCommand com = new SqlCommand("[CustomerMaster_SP]", cn.con);
            com.CommandType = CommandType.StoredProcedure;

            // qryflg selects which query the stored procedure runs, and cname passes the caller's
            // value unchanged.
            com.Parameters.AddWithValue("@qryflg", "getcompwisevehBANK");
            com.Parameters.AddWithValue("@cname", ss);

            return cn.GetData(com);
        }

        public DataTable AddSalesTransactiongetvehOUT(string ss)
        {
            SqlCommand com = new SqlCommand("[CustomerMaster_SP]", cn.con);
            com.CommandType = CommandType.StoredProcedure;

            com.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTBANK");
            com.Parameters.AddWithValue("@cname", ss);

            return cn.GetData(com);
        }

        /// <summary>
        /// Same pattern as the two count queries, with the getClient flag.
        /// </summary>
        public DataTable getclient(string ss)
        {
            SqlCommand com = new SqlCommand("[CustomerMaster_SP]", cn.con);
            com.CommandType = CommandType.StoredProcedure;

            com.Parameters.AddWithValue("@qryflg", "getClient");
            com.Parameters.AddWithValue("@cname", ss);

            return cn.GetData(com);
        }
    }
}
