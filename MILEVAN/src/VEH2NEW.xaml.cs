/*
 * Shows a searchable list of vehicle records for the name passed to the constructor, plus per-row
 * actions. GetsS first reads the current user's AUTHORITY value into adm, then calls
 * AddSalesTransactiongetveh, which uses adm to pick the stored-procedure flag, and turns each row
 * into an imagesconvert item held in studentList. Both search bars filter studentList in memory,
 * so the database is queried only once. Row buttons read the record id from the first child label
 * of the button's parent StackLayout, and the delete and reallocate actions run only when adm is
 * "yes".
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Data;
using ImageCircle.Forms.Plugin.Abstractions;
using MILEVAN.Models;
using System.Globalization;
using System.Diagnostics;
using MILEVAN.Views;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;

namespace MILEVAN
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VEH2NEW : ContentPage
    {
        // Variables for back button pressed
        bool bExit;

        public class card
        {

            public string imgicon { get; set; }
            public string name { get; set; }
        }
        /// <summary>
        /// Only AddSalesTransactiongetveh uses this shared connection; GetsS and capsDELETE open
        /// their own.
        /// </summary>
        DBConnection cn = new DBConnection();
        /// <summary>
        /// Keeps every loaded row, so each keystroke filters the full set again rather than an
        /// earlier filtered result.
        /// </summary>
        ObservableCollection<imagesconvert> studentList = new ObservableCollection<imagesconvert>();
        /// <summary>
        /// Stays "" until GetsS reads AUTHORITY. Admin checks compare its lowercase form with
        /// "yes", so a missing row or a failed query leaves the user non-admin.
        /// </summary>
        String adm = "";

        public VEH2NEW(string ss)
        {
            InitializeComponent();
            BindingContext = this;
            // The passed name becomes the @cname parameter of the vehicle query.
            GetsS(ss);
        }

        private void SearchBar_OnTextChanged(Object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();

            try
            {
                // Case-insensitive substring match on Vehicleno: typing "ab" keeps "XAB12". If
                // this throws, for example on a null Vehicleno or null search text, the catch
                // hides the list.
                listView.ItemsSource = studentList.Where(x => x.Vehicleno.ToLower().Contains(searchBar.Text.ToString().ToLower())).ToList();
            }
            catch (Exception)
            {
                listView.IsVisible = false;
            }
            listView.EndRefresh();

        }
        public void GetsS(string ss)
        {
            try
            {
                DataTable dt = new DataTable();
                using (SqlConnection con = new SqlConnection(DBConnection.connectionString))
                {
                    using (SqlCommand command = new SqlCommand("SELECT AUTHORITY FROM newdeviceacess WHERE userid=@userid", con))
                    {
                        // A null user name is sent as an empty string.
                        command.Parameters.AddWithValue("@userid", App.UserName ?? "");
                        SqlDataAdapter dataadapter = new SqlDataAdapter(command);
                        dt.Locale = CultureInfo.InvariantCulture;
                        command.CommandTimeout = 30;
                        try
                        {
                            if (con.State == ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            dataadapter.Fill(dt);
                            con.Close();
                        }
                        catch (Exception ex)
                        {
                            // On a query error the toast shows the message, dt stays empty and adm
                            // keeps its earlier value.
                            Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        }

                    }
                }
                //If data got downloaded from Server then this code will be executed.
                if (dt.Rows.Count > 0)
                {
                    // Only the first column of the first row is used.
                    adm = dt.Rows[0][0].ToString();
                }

                // dt is reused for the vehicle rows. This call must come after adm is set, because
                // adm selects the query flag.
                dt = AddSalesTransactiongetveh(ss);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string s = "";
                        // Column 3 holds an image file name. If it is empty, the row gets the
                        // local blank image instead of a remote one.
                        if (dt.Rows[i][3].ToString() != "")
                        {
                            s = dt.Rows[i][3].ToString();
                        }
                        // The loop already guarantees rows exist, so this check always passes.
                        if (dt.Rows.Count > 0)
                        {
                            if (dt.Rows[i][3].ToString() != "")
                            {
                                // Columns 0–5 are read by position and IN_TIME by name, so the
                                // procedure's result must keep this column order and include
                                // IN_TIME.
                                studentList.Add(new imagesconvert
                                {

                                    Id = dt.Rows[i][0].ToString(),
                                    ContractNumber = dt.Rows[i][1].ToString(),
                                    Vehicleno = dt.Rows[i][2].ToString(),
                                    image = Xamarin.Forms.ImageSource.FromUri(new Uri("HTTPS://vehicleportal.example/crmfollowup/" + s)),
                                    dates = dt.Rows[i][4].ToString(),
                                    Cname = dt.Rows[i][5].ToString(),
                                    IN_TIME = dt.Rows[i]["IN_TIME"].ToString()
                                });
                            }
                            else
                            {
                                studentList.Add(new imagesconvert
                                {

                                    Id = dt.Rows[i][0].ToString(),
                                    ContractNumber = dt.Rows[i][1].ToString(),
                                    Vehicleno = dt.Rows[i][2].ToString(),
                                    image = Xamarin.Forms.ImageSource.FromFile("blankimage.jpg"),
                                    dates = dt.Rows[i][4].ToString(),
                                    Cname = dt.Rows[i][5].ToString(),
                                    IN_TIME = dt.Rows[i]["IN_TIME"].ToString()
                                });
                            }
                        }
                    }
                }

                // With no rows, ItemsSource is never assigned and the list stays empty.
                if (dt.Rows.Count > 0)
                {
                    listView.ItemsSource = studentList;
                }
            }
            catch (Exception ex)
            {
                // Catches errors while building items, such as a missing IN_TIME column, and shows
                // them as a toast.
                Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
            }
        }

        public DataTable AddSalesTransactiongetveh(string ss)
        {


            SqlCommand command = new SqlCommand("[CustomerMaster_SP]", cn.con);
            command.CommandType = CommandType.StoredProcedure;
            if (adm.ToLower() == "yes")
            {
                command.Parameters.AddWithValue("@qryflg", "getcompwisevehALL");

            }
            else
            {
                command.Parameters.AddWithValue("@qryflg", "getcompwiseveh");

            }
            
            command.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(command);
        }

        async void OnImageTapped(object sender, EventArgs e)
        {

        }

        public async void caps(object Sender, EventArgs args)
        {
            // The Label cast assumes the button's parent StackLayout has a Label holding the
            // record id as its first child. Any other layout makes the cast throw.
            Label Id = (Label)((StackLayout)((Button)Sender).Parent).Children[0];
            await Navigation.PushAsync(new vehicleCaptureworkComment(Id.Text.ToString()));
        }
        public async void capsDELETE(object Sender, EventArgs args)
        {
            // Non-admins only see an alert, and nothing is written.
            if (adm.ToLower() == "yes")
            {
                Label Id = (Label)((StackLayout)((Button)Sender).Parent).Children[0];


                using (SqlConnection con = new SqlConnection(DBConnection.connectionString))
                {
                    // Marks the record with this CID as OUTWARD.
                    SqlCommand command = new SqlCommand("UPDATE customermaster SET inward_outward ='OUTWARD' WHERE CID = @cid", con);
                    command.Parameters.AddWithValue("@cid", Id.Text ?? "");
                    command.CommandTimeout = 30;
                    try
                    {
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }
                        command.ExecuteNonQuery();
                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        // Returning here keeps the current page, so a failed update does not reset
                        // the app.
                        return;
                    }
                }
                // Replacing MainPage with a new AppShell builds the navigation again, which drops
                // this page and its loaded list.
                Application.Current.MainPage = new AppShell( App.UserName);
            }
            else
            {
                await DisplayAlert("Message", "ONLY ADMIN CAN VIEW !", "ok");
            }
        }
        public async void capsreallocate(object Sender, EventArgs args)
        {
            if (adm.ToLower() == "yes")
            {
                Label Id = (Label)((StackLayout)((Button)Sender).Parent).Children[0];

                // Opens the reallocation popup over the page, passing the record id.
                await Navigation.PushPopupAsync(new ProgressBarPopup(Id.Text));
            }
            else
            {
                await DisplayAlert("Message", "ONLY ADMIN CAN Reallocate !", "ok");
            }
        }
        public async void cap(object Sender, EventArgs args)
        {
            Label Id = (Label)((StackLayout)((Button)Sender).Parent).Children[0];
            // The label's id is appended directly as the Name query value.
            await Browser.OpenAsync("HTTPS://vehicleportal.example/LOGIN1.ASPX?Name="+ Id.Text);
        }
        public object Converter(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields a null ImageSource.
            ImageSource retVal = null;
            try
            {
                if (value != null)
                    retVal = ImageSource.FromStream(() => new System.IO.MemoryStream((Byte[])value));
            }
            catch (Exception ex)
            {
            }
            return retVal;
        }

        private void searchBarcn_TextChanged(object sender, TextChangedEventArgs e)
        {

            listView.IsVisible = true;
            listView.BeginRefresh();

            try
            {
                // Same filtering as the vehicle search bar, but on Cname and driven by
                // searchBarcn.
                listView.ItemsSource = studentList.Where(x => x.Cname.ToLower().Contains(searchBarcn.Text.ToString().ToLower())).ToList();
            }
            catch (Exception)
            {
                listView.IsVisible = false;
            }
            listView.EndRefresh();
        }

        protected override bool OnBackButtonPressed()
        {
            // The base result is ignored; this method's own return value decides whether the press
            // is handled.
            base.OnBackButtonPressed();

            if (!bExit)
            {
                // The dialog is awaited on the main thread because this override has to return at
                // once. Returning true below swallows the press while the dialog is open.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                    if (bExit)
                    {
                        // Choosing Yes ends the whole process instead of only closing the page.
                        Process.GetCurrentProcess().Kill();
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
