/*
 * Picks the first page when the app starts. If there is no connection, it shows a toast and ends
 * the process. Otherwise it looks up this Android device ID in a remote SQL table of devices whose
 * AUTHORITY is 'Yes'. A match opens AppShell with that row's user ID, and no match opens
 * REGISTERPAGE. For a matched device it also fetches the latest version text and hands it to
 * CHKVER, which can offer a download.
 */
using System;
using MILEVAN.Services;
using MILEVAN.Views;
using Xamarin.Forms;
using Plugin.Connectivity;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Provider;
using System.Data.SqlClient;
using System.Data;
using Xamarin.Essentials;

namespace MILEVAN
{
    public partial class App : Application
    {

        public static string UserName { get; set; }
        public App()
        {
            InitializeComponent();

            // Registered before anything else so later DependencyService lookups can resolve the
            // data store.
            DependencyService.Register<MockDataStore>();

            // Killing the process here means none of the network steps below run while offline.
            if (!CrossConnectivity.Current.IsConnected)
            {
                Android.Widget.Toast.MakeText(
         Android.App.Application.Context,
         "NO INTERNET CONNECTION..YOU CANNOT USE OFFLINE",
         Android.Widget.ToastLength.Long).Show();
                System.Diagnostics.Process.GetCurrentProcess().Kill();


            }
            // A null ID is sent as an empty string on the next lines, so the query parameter
            // always has a value.
            string androidID = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);

            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                SqlCommand cmd = new SqlCommand("SELECT userid,AUTHORITY FROM newdeviceacess WHERE deviceid=@deviceid AND AUTHORITY='Yes'", conn);
                cmd.Parameters.AddWithValue("@deviceid", androidID ?? string.Empty);
                SqlDataAdapter ad = new SqlDataAdapter(cmd);

                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                cmd.CommandTimeout = 30;
                // Any failure to open or fill is swallowed, which leaves dt empty and leads to
                // REGISTERPAGE.
                try
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    ad.Fill(dt);
                    conn.Close();

                }
                catch (Exception)
                {
                }
            }

            string ver= DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
            // Any row means an authorized device. Rows[0][0] is userid, the first column in the
            // SELECT.
            if (dt.Rows.Count > 0)
            {
                try
                {
                    Uri url = new Uri(Service.CommonClass.versionurl);
                    HttpClient client = new HttpClient();
                   
                    string latest =  client.GetStringAsync(url).Result;
                    CHKVER(ver, latest);
                    Application.Current.MainPage = new AppShell(dt.Rows[0][0].ToString());

                }

                catch (Exception)
                {
                    Application.Current.MainPage = new AppShell(dt.Rows[0][0].ToString());
                }
            }
            else
            {

                MainPage = new REGISTERPAGE();
            }
        }
            /// <summary>
            /// Repeats the offline check from the constructor with a shorter message.
            /// </summary>
            private void checkconnectivity()
        {
          

            if (!CrossConnectivity.Current.IsConnected)
            {
                Android.Widget.Toast.MakeText(
         Android.App.Application.Context,
         "NO INTERNET CONNECTION",
         Android.Widget.ToastLength.Long).Show();
                System.Diagnostics.Process.GetCurrentProcess().Kill();


            }
        }

        public async Task CHKVER(string ver, string latest)
        {
            try
            {
                // Only exact string equality counts as current, so any textual difference between
                // the two versions triggers the update prompt.
                if (ver != latest)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "New Update Available.After download pls install from Browser", Android.Widget.ToastLength.Long).Show();
                    await Browser.OpenAsync("https://MILEVAN.example/com.companyname.MILEVAN.apk");
                }


            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// These lifecycle hooks do nothing; all startup work happens in the constructor.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
