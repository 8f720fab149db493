/*
 * Builds the main tabbed screen for the signed-in user. When there is no connectivity it ends the
 * process. Otherwise it looks up the user's AUTHORITY value and adds four tabs whose titles carry
 * row counts. The constructor starts GETD without awaiting it, so the tabs arrive after
 * construction returns. GETD stores AUTHORITY in adm, and each list query then picks an ALL flag
 * or a per-company stored-procedure flag depending on whether adm equals "yes" in any letter case.
 */
using System;
using Xamarin.Forms;
using System.Net.NetworkInformation;
using System.Diagnostics;
using Plugin.Connectivity;
using System.Data;
using System.Data.SqlClient;
using Acr.UserDialogs;
using MILEVAN.ViewModels;

namespace MILEVAN.Views
{
    public partial class AboutPage : TabbedPage
    {
        DBConnection cn = new DBConnection();
        /// <summary>
        /// Empty until GETD reads an AUTHORITY value; an empty value, or any value other than
        /// "yes", selects the per-company query flags.
        /// </summary>
        String adm = "";

        public AboutPage()
        {
            var clientload = App.UserName;

            
            InitializeComponent();

            if (CrossConnectivity.Current.IsConnected)
            {

               
                // The ping is sent synchronously on the constructing thread and its reply is
                // discarded.
                using (Ping networkTest = new Ping())
                {
                    networkTest.Send(Service.CommonClass.pinghost);
                }
            }
            else
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "NO INTERNET CONNECTION..YOU CANNOT USE OFFLINE", Android.Widget.ToastLength.Long).Show();

                // Killing the current process ends the app outright, so GETD is never reached when
                // offline.
                Process.GetCurrentProcess().Kill();
            }

            // GETD is async void, so the constructor returns before the authority lookup and the
            // tab build finish.
            GETD(clientload);
        }

        /// <summary>
        /// Not called within this class. It asks Plugin.LatestVersion whether the installed build
        /// is current and, if the user agrees, opens the store listing; every exception is caught
        /// and dropped.
        /// </summary>
        public async void getversion()
        {

            try
            {

                var isLatest = await Plugin.LatestVersion.CrossLatestVersion.Current.IsUsingLatestVersion();
                if (!isLatest)
                {
                    var update =
                        await DisplayAlert("New Version", "There is a new version of this app available. Would you like to update now?", "Yes",
                            "No");

                    if (update)
                        await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                }
            }
            catch (Exception)
            {

            }
        }

        public async void GETD(string a)
        {
            DataTable allDetails = new DataTable();
            // This lookup uses its own SqlConnection rather than cn, and the connection is
            // disposed when the using block ends.
            using (var memberconnection =
                new SqlConnection(
                    "Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
            {
                var memberquery = "SELECT AUTHORITY FROM newdeviceacess WHERE userid=@userid";

                var membercmd = new SqlCommand(memberquery, memberconnection);
                // A null user name is sent as DBNull so the parameter still carries a value.
                membercmd.Parameters.AddWithValue("@userid", (object)a ?? DBNull.Value);
                var membersda = new SqlDataAdapter(membercmd);
                allDetails.Locale = System.Globalization.CultureInfo.InvariantCulture;
                membercmd.CommandTimeout = 30;
                try
                {

                    if (memberconnection.State == System.Data.ConnectionState.Closed)
                        memberconnection.Open();
                    membersda.Fill(allDetails);
                    memberconnection.Close();
                }
                catch (Exception ex)
                {
                    // On failure the error text is shown as a toast and execution goes on with an
                    // empty table, so adm keeps its previous value and the per-company flags
                    // follow.
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                }
            }

            // Only the first cell of the first row is read; any extra rows are ignored.
            if (allDetails.Rows.Count > 0)
                adm = allDetails.Rows[0][0].ToString();

         
            UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....", Acr.UserDialogs.MaskType.None);
            // The loading dialog stays up through the whole tab build; if Getsdatata throws,
            // HideLoading and the welcome toast are skipped.
            await Getsdatata(a, adm);
            UserDialogs.Instance.HideLoading();
            Android.Widget.Toast.MakeText(Android.App.Application.Context, "Welcome To MILEVAN " + a,
                Android.Widget.ToastLength.Long).Show();

        }

        public async System.Threading.Tasks.Task Getsdatata(String a,String adm)
        {
            // Control returns to the caller's context once before the queries, which then run
            // synchronously for the rest of the method.
            await System.Threading.Tasks.Task.Yield();
            DataTable dt = getclient(a);
            // With no client row no tabs are added, though GETD still hides the loader and shows
            // the welcome toast.
            if (dt == null || dt.Rows.Count == 0)
                return;

            // All four tables are fetched only for their row counts in the tab titles; each child
            // page receives just the client name.
            DataTable dtIn = AddSalesTransactiongetvehinn(dt.Rows[0][0].ToString(), adm);
            DataTable dtOut = AddSalesTransactiongetvehOUT(dt.Rows[0][0].ToString(), adm);
            DataTable dtHold = AddSalesTransactiongetvehinnHOLD(dt.Rows[0][0].ToString(), adm);
            DataTable dtHoldManager = AddSalesTransactiongetvehinnHOLDMANAGER(dt.Rows[0][0].ToString(), adm);

                // Tabs appear in insertion order: manager hold, hold, open, closed. For example, 3
                // manager-hold rows give the title "MNGR (3)".
                Children.Add(new MANAGERHOLDVEH2NEWOUT(dt.Rows[0][0].ToString())
                {
                        Title = "MNGR (" +   dtHoldManager.Rows.Count.ToString() + ")",
                        BackgroundImageSource = "imagesBC.jpeg",
                        IconImageSource = "iconNEW.png"
                });

               
                Children.Add(new HOLDVEH2NEWOUT(dt.Rows[0][0].ToString())
                    {
                        Title = "HOLD (" + dtHold.Rows.Count.ToString() + ")",
                        BackgroundImageSource = "imagesBC.jpeg",
                        IconImageSource = "iconNEW.png"
                });



              

                Children.Add(new VEH2NEW(dt.Rows[0][0].ToString())
                    {
                        Title = "OPN (" + dtIn.Rows.Count.ToString() + ")",
                        BackgroundImageSource = "imagesBC.jpeg",
                        IconImageSource = "iconNEW.png"
                    });

                Children.Add(new VEH2NEWOUT(dt.Rows[0][0].ToString())
                    {
                        Title = "CLO"+ "(" + dtOut.Rows.Count.ToString() + ")",
                        BackgroundImageSource = "imagesBC.jpeg",
                        IconImageSource = "iconNEW.png"
                });


            
        }

        public DataTable AddSalesTransactiongetvehinn(String ss, String adm)
        {
            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            // ToLower makes the check case-insensitive, so "YES" or "Yes" selects
            // getcompwisevehALL.
            if (adm.ToLower() == "yes")
            {
                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehALL");
            }
            else
            {

                cmd.Parameters.AddWithValue("@qryflg", "getcompwiseveh");
            }

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }

        public DataTable AddSalesTransactiongetvehinnHOLD(String ss, String adm)
        {
            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;

            if (adm.ToLower() == "yes")
            {
                cmd.Parameters.AddWithValue("@qryflg", "HOLDgetcompwisevehALL");
            }
            else
            {

                cmd.Parameters.AddWithValue("@qryflg", "HOLDgetcompwiseveh");
            }

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }

        public DataTable AddSalesTransactiongetvehinnHOLDMANAGER(String ss, String adm)
        {
            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;

            if (adm.ToLower() == "yes")
            {
                cmd.Parameters.AddWithValue("@qryflg", "HOLDgetcompwisevehALLMANAGER");
            }
            else
            {

                cmd.Parameters.AddWithValue("@qryflg", "HOLDgetcompwisevehMANAGER");
            }

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }




        public DataTable AddSalesTransactiongetvehOUT(String ss, String adm)
        {

            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            if (adm.ToLower() == "yes")
            {
                // Only the closed-vehicle query uses the TOP50 flag variants; the other three do
                // not.
                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTALLTOP50");
            }
            else
            {

                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTTOP50");
            }

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }

        public DataTable getclient(String ss)
        {
            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            // Same client lookup as the entry page; the first cell of its result becomes the
            // company name for all four queries.
            cmd.Parameters.AddWithValue("@qryflg", "getClient");

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }
    }
}
