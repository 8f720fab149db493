/*
 * Builds the app's main shell for a signed-in user, storing the user ID on App and then gating
 * which menu items and routes exist from a database lookup. The process is ended at once when
 * there is no network connection. It reads the user's AUTHORITY value from newdeviceacess, and
 * only a value of "yes" shows the cpatworkmanager and cpatwork items and registers their two
 * capture pages. The Back button asks for confirmation before killing the process.
 */
using MILEVAN.Views;
using System;
using System.Data;
using System.Data.SqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Android.Widget;
using Android.App;
using Xamarin.Essentials;
using System.Diagnostics;

namespace MILEVAN
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Set from the exit dialog's answer; while false, Back asks for confirmation instead of
        /// leaving.
        /// </summary>
        bool bExit = false;

        public AppShell(string ID)
        {
            App.UserName = ID;
            InitializeComponent();

            if (!CrossConnectivity.Current.IsConnected)
            {
                Toast.MakeText(Android.App.Application.Context, "NO INTERNET CONNECTION", ToastLength.Long).Show(); ;
                System.Diagnostics.Process.GetCurrentProcess().Kill();

            }

            string captureauth = "";
            DataTable dtauth = new DataTable();
            using (SqlConnection sqlCon = new SqlConnection(DBConnection.connectionString))
            {
                SqlCommand SqlCmd = new SqlCommand("SELECT AUTHORITY FROM newdeviceacess WHERE userid=@userid", sqlCon);
                // A null ID is sent as an empty string so the parameter always has a value.
                SqlCmd.Parameters.AddWithValue("@userid", ID ?? string.Empty);
                SqlDataAdapter SqlAdapter = new SqlDataAdapter(SqlCmd);
                dtauth.Locale = System.Globalization.CultureInfo.InvariantCulture;

                SqlCmd.CommandTimeout = 30;
                try
                {
                    if (sqlCon.State == ConnectionState.Closed)
                    {
                        sqlCon.Open();
                    }
                    // Any failure here only shows a toast, so the table stays empty and the user
                    // gets the restricted menu below.
                    SqlAdapter.Fill(dtauth);
                    sqlCon.Close();
                }
                catch (Exception ex)
                {
                    Toast.MakeText(Android.App.Application.Context, ex.Message, ToastLength.Long).Show();
                }

            }
            if (dtauth.Rows.Count > 0)
            {
                captureauth = dtauth.Rows[0][0].ToString();
            }
            // The comparison ignores case, so "YES" or "Yes" also grants access; no row or any
            // other value falls to the else branch.
            if (captureauth.ToLower() == "yes")
            {
                cpatworkmanager.IsVisible = true;
                cpatbank.IsVisible = false;
                cpat.IsVisible = false;
                cpatwork.IsVisible = true;
                allinoutg.IsVisible = false;

                Routing.RegisterRoute("vehicleCaptureworkmanager", typeof(vehicleCaptureworkmanager));
                Routing.RegisterRoute("vehicleCapturework", typeof(vehicleCapturework));
            }
            else
            {

                cpatworkmanager.IsVisible = false;
                cpat.IsVisible = false;
                cpatwork.IsVisible = false;
                cpatbank.IsVisible = false;
                allinoutg.IsVisible = false;

            }

            // Registered for every user, whatever the authority lookup returned.
            Routing.RegisterRoute("Page1", typeof(Views.Page1));
            Routing.RegisterRoute("LoginPage", typeof(REGISTERPAGE));
        }
        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("//newvehcapture");
        }


        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            if (!bExit)
            {
                // The alert is async, so the method returns true first and the Back press is
                // consumed; choosing No leaves bExit false, so the next press asks again.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                    if (bExit)
                    {
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }

                });

            }
            else
            {
                return false;
            }
            return true;
        }



    }
}
