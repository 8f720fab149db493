/*
 * Handles two actions on a content page: cap removes this device's row from the device-access
 * table and the current user's row from the user table, then ends the app process, while cap2 only
 * ends the process. The two deletes run one after the other, each on its own connection inside a
 * using block. If either delete throws, its message is shown as a long Android toast and the
 * handler returns, so the process keeps running; when the first delete fails, the user row is left
 * in place.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Android.Provider;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class outpage : ContentPage
    {

        public outpage()
        {
            InitializeComponent();
        }

        public async void cap(object Sender, System.EventArgs args)
        {

            var user = App.UserName;
            // The Android ID from secure settings identifies this device; a null ID is bound as an
            // empty string, so the delete then matches only rows whose deviceid is empty.
            string deviceid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            using (SqlConnection conn = new SqlConnection(@"Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                SqlCommand comm = new SqlCommand("DELETE FROM newdeviceacess WHERE deviceid=@deviceid", conn);
                comm.Parameters.AddWithValue("@deviceid", deviceid ?? string.Empty);
                comm.CommandTimeout = 30;
                try
                {
                    // A newly created connection starts closed, so this opens it once before the
                    // command runs.
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }

                    comm.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                    return;
                }
            }
            using (SqlConnection conn = new SqlConnection(@"Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                SqlCommand comm = new SqlCommand("DELETE FROM usermaster WHERE userid=@userid", conn);
                // As with the device ID, a null user name is bound as an empty string rather than
                // left unset.
                comm.Parameters.AddWithValue("@userid", user ?? string.Empty);
                comm.CommandTimeout = 30;
                try
                {
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }

                    comm.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                    return;
                }
            }
            // Reached only when both deletes succeed; killing the process closes the app outright
            // instead of navigating away.
            System.Diagnostics.Process.GetCurrentProcess().Kill();


        }

        public async void cap2(object Sender, System.EventArgs args)
        {

            System.Diagnostics.Process.GetCurrentProcess().Kill();

        }


    }
}
