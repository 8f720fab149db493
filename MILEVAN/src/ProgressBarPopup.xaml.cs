/*
 * Popup that assigns an employee to a vehicle id. The constructor fills the PICK list from the
 * first column of a stored-procedure query. The update handler first calls the same procedure to
 * store the chosen name against the vehicle id. It then writes that name onto the newest open
 * comment row for the vehicle and sends an HTTP request to an allocation page. Both buttons close
 * the popup and replace the main page with a fresh AppShell for the current user.
 */
#pragma warning disable 1591

using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using Acr.UserDialogs;
using Android.Widget;
using MILEVAN.Models;
using Rg.Plugins.Popup.Extensions;

namespace MILEVAN {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ProgressBarPopup : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        /// <summary>
        /// Runs the customer-master procedure with the "getalllist" flag through the shared cn
        /// helper; the constructor treats column 0 of each returned row as an employee name.
        /// </summary>
        public System.Data.DataTable AddSalesTransaction()
        {

            SqlCommand SqlCmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            SqlCmd.CommandType = CommandType.StoredProcedure;

            SqlCmd.Parameters.AddWithValue("@qryflg", "getalllist");

            return cn.GetData(SqlCmd);
        }
        /// <summary>
        /// Leaves without saving: closes the popup and rebuilds the shell, the same exit the update
        /// path takes on success.
        /// </summary>
        private void Button_Clicked_CLOSE(object sender, EventArgs e)
        {
            Navigation.PopPopupAsync();
            global::Xamarin.Forms.Application.Current.MainPage = new AppShell(App.UserName);
        }
        /// <summary>
        /// Every early return after ShowLoading also calls HideLoading, so a new exit path must do
        /// the same or the spinner stays up.
        /// </summary>
        private void Button_Clicked_UPDATE(object sender, EventArgs e)
        {
            if (PICK.SelectedItem == null)
            {
                Toast.MakeText(global::Android.App.Application.Context, "PICK atleast one EMPLOYEE", ToastLength.Long).Show();
                return;
            }
            UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....");

            SqlCommand SqlCmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            SqlCmd.CommandType = CommandType.StoredProcedure;
            SqlCmd.Parameters.AddWithValue("@qryflg", "UPDATESINGLEMP");
            SqlCmd.Parameters.AddWithValue("@cid", vehicleid.Text);
            // The cast relies on the picker items being cnames, as the constructor sets them.
            SqlCmd.Parameters.AddWithValue("@Release_by_yardperson", ((cnames)PICK.SelectedItem).Cname);
            // A zero result from SetData is read as nothing saved; the rest of the update is
            // skipped.
            if (cn.SetData(SqlCmd) == 0)
            {
                Toast.MakeText(global::Android.App.Application.Context, "Not saved. Try again", ToastLength.Long).Show();
                UserDialogs.Instance.HideLoading();
                return;
            }

            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                // An aggregate without GROUP BY yields one row even when no comment matches;
                // ISNULL then makes the value 0. So the row-count check below passes after any
                // successful fill, and with no open comments the update matches only a row with id
                // 0.
                string sql = "SELECT isnull(max(CONVERT(BIGINT,ID)),'0') FROM commentstbl WHERE CID=@cid AND STATUS = 'N'";
                SqlCommand cmd = new SqlCommand(sql, con);
                cmd.CommandTimeout = 30;
                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(sql, con);
                    da.SelectCommand.Parameters.AddWithValue("@cid", vehicleid.Text ?? string.Empty);
                    dt.Locale = CultureInfo.InvariantCulture;
                    cmd.CommandTimeout = 30;
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                    con.Open();
                    da.Fill(dt);

                }
                catch (Exception exp)
                {
                    // A failed lookup hides the loading indicator and stays in the popup, but the
                    // stored-procedure update above has already been applied.
                    Toast.MakeText(global::Android.App.Application.Context, exp.Message, ToastLength.Long).Show();
                    UserDialogs.Instance.HideLoading();
                    return;
                }

            }

            if (dt.Rows.Count > 0)
            {
                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                {

                    SqlCommand cmd = new SqlCommand("update  commentstbl set employeename = @employeename where CID=@cid and id=@id", con);
                    cmd.Parameters.AddWithValue("@employeename", ((cnames)PICK.SelectedItem)?.Cname ?? string.Empty);
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text ?? string.Empty);
                    // Column 0 of the single aggregate row holds the newest open comment id for
                    // this vehicle, passed as text.
                    cmd.Parameters.AddWithValue("@id", dt.Rows[0][0].ToString());
                    cmd.CommandTimeout = 30;
                    try
                    {
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }
                        cmd.ExecuteNonQuery();
                        con.Close();

                    }
                    catch (Exception exp)
                    {
                        Toast.MakeText(global::Android.App.Application.Context, exp.Message, ToastLength.Long).Show();
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                }
            }
            // The spinner is hidden before the web call, so that call runs with no indicator.
            UserDialogs.Instance.HideLoading();
            // The response body is read and discarded. Any exception is swallowed so the popup
            // still closes even if this notification fails.
            try {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("HTTPS://portal.example/MILEVANNO/ALLOCATION.aspx?Name=" + vehicleid.Text + "");
                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    streamReader.ReadToEnd();
                    streamReader.Close();
                    httpResponse.Close();

                }
            } catch(Exception ex) {

            }
            // PopPopupAsync is not awaited; the main page is swapped right after.
            Navigation.PopPopupAsync();

            global::Xamarin.Forms.Application.Current.MainPage = new AppShell(App.UserName);
        }
        private DataTable ds = new DataTable();
        private DBConnection cn = new DBConnection();
        /// <summary>
        /// InitializeComponent must run before vehicleid and PICK are used. Any failure here is
        /// only toasted, so the popup can still open with an empty or partial list.
        /// </summary>
        public ProgressBarPopup(string vehicleidd)
        {
            try
            {
                 this.InitializeComponent();
                vehicleid.Text = vehicleidd;
                ObservableCollection<cnames> studlist = new ObservableCollection<cnames>();

                DataTable dt = AddSalesTransaction();
                if (dt.Rows.Count > 0)
                {

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        studlist.Add(new cnames { Cname = dt.Rows[i][0].ToString() });

                    }
                }
                PICK.ItemsSource = studlist;
            }
            catch (Exception exc)
            {
                Toast.MakeText(global::Android.App.Application.Context, exc.Message, ToastLength.Long).Show();
            }
        }
        /// <summary>
        /// Shows an alert when the device reports no connection; when it is online, nothing
        /// happens.
        /// </summary>
        private async void checkconnectivity()
        {
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                await DisplayAlert("Message", "NO INTERNET CONNECTION RESTART THE APP", "ok");
                return;
            }
        }
    }
}
