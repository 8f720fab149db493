/*
 * Loads vehicle records for the value passed to the constructor, shows them in a list view with a
 * remote or bundled image, and lets the user filter the list by vehicle number or by name. The
 * constructor calls GetsS, which first reads the current user's AUTHORITY into adm and then calls
 * AddSalesTransactiongetveh, which reads adm to pick its query flag, so these two steps must run
 * in that order. The adm value also gates the delete and browser buttons, while the comment button
 * is open to everyone. The row buttons find their record id through the list item's layout.
 */
using MILEVAN.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using System.IO;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MILEVAN
{
    public partial class VEH2NEWOUT : ContentPage
    {
        public class card
        {
            public string imgicon { get; set; }
            public string name { get; set; }
        }
        /// <summary>
        /// Holds the answer from the exit dialog. It is reset to false when the user picks No, so
        /// the next back press asks again.
        /// </summary>
        bool bExit;
        /// <summary>
        /// Holds the AUTHORITY value for App.UserName. Admin actions compare it case-insensitively
        /// with "yes". It stays empty when the query returns no rows or fails, which means admin
        /// actions are refused.
        /// </summary>
        string adm = "";
        DBConnection cn = new DBConnection();

        public VEH2NEWOUT(string ss)
        {
            InitializeComponent();
            // Binds the page to itself so that XAML bindings resolve against this page's members.
            this.BindingContext = this;
            GetsS(ss);
        }
        /// <summary>
        /// Filters the full studentList on every keystroke, not the last result, so deleting
        /// characters widens the list again. For example, typing "ab" keeps "KAB12". If any record
        /// has a null Vehicleno, or the search text is null, the lambda throws and the catch hides
        /// the list.
        /// </summary>
        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                listView.ItemsSource = studentList.Where(x => x.Vehicleno.ToLower().Contains(searchBar.Text.ToString().ToLower())).ToList();

            }
            catch (Exception ex)
            {
                listView.IsVisible = false;
            }
            listView.EndRefresh();
        }
        /// <summary>
        /// The first press returns true, which consumes the back action, and shows the dialog on
        /// the main thread. Answering Yes kills the whole process rather than popping the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            if (!bExit)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bExit = await this.DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                    if (bExit == true)
                    {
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

        /// <summary>
        /// Master list, filled once by GetsS. The search handlers only read from it to build
        /// filtered copies, so filtering never removes records from it.
        /// </summary>
        ObservableCollection<imagesconvert> studentList = new ObservableCollection<imagesconvert>();
        public void GetsS(string ss)
        {
            try
            {
                DataTable dt2 = new DataTable();
                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                {
                    SqlCommand cmd = new SqlCommand("SELECT AUTHORITY FROM newdeviceacess WHERE userid=@userid", con);
                    cmd.Parameters.AddWithValue("@userid", App.UserName ?? "");
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);

                    // Uses the invariant culture so that locale settings do not change how the
                    // table handles values.
                    dt2.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    cmd.CommandTimeout = 30;
                    try
                    {
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }

                        // If opening or filling fails, a toast shows the error and dt2 stays
                        // empty, so adm keeps its previous value.
                        sda.Fill(dt2);

                        con.Close();

                    }
                    catch (Exception ex)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                    }
                }//end using
                if (dt2.Rows.Count > 0)
                {
                    // Only the first column of the first row is used, even if the user has several
                    // access rows.
                    adm = dt2.Rows[0][0].ToString();
                }
                // Must run after adm is set, because the stored procedure flag depends on it.
                var dt = AddSalesTransactiongetveh(ss);
                if (dt.Rows.Count > 0)
                {


                    for (int ik = 0; ik < dt.Rows.Count; ik++)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // Columns are read by position (0 id, 1 contract, 2 vehicle number, 3
                            // image name, 4 date, 5 name) and IN_TIME by name, so the query must
                            // keep that column order. A non-empty image name is appended to the
                            // portal URL; an empty one falls back to the bundled blank image.
                            if (dt.Rows[ik][3].ToString() != "")
                            {
                                studentList.Add(new imagesconvert { Id = dt.Rows[ik][0].ToString(), ContractNumber = dt.Rows[ik][1].ToString(), Vehicleno = dt.Rows[ik][2].ToString(), image = Xamarin.Forms.ImageSource.FromUri(new System.Uri("HTTPS://portal.example/crmfollowup/" + dt.Rows[ik][3]?.ToString() + "")), dates = dt.Rows[ik][4].ToString(), Cname = dt.Rows[ik][5].ToString(), IN_TIME = dt.Rows[ik]["IN_TIME"].ToString() });
                            }
                            else
                            {
                                studentList.Add(new imagesconvert { Id = dt.Rows[ik][0].ToString(), ContractNumber = dt.Rows[ik][1].ToString(), Vehicleno = dt.Rows[ik][2].ToString(), image = Xamarin.Forms.ImageSource.FromFile("blankimage.jpg"), dates = dt.Rows[ik][4].ToString(), Cname = dt.Rows[ik][5].ToString(), IN_TIME = dt.Rows[ik]["IN_TIME"].ToString() });

                            }

                        }
                    }
                }
                // Assigns the collection itself, so the list shows every loaded record until a
                // search replaces it with a filtered copy.
                listView.ItemsSource = studentList;

            }
            catch (Exception ee)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, ee.Message, Android.Widget.ToastLength.Long).Show();
            }
        }
        public DataTable AddSalesTransactiongetveh(string ss)
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            if (adm.ToLower() == "yes")
            {
                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTALLTOP50");
            }
            else
            {
                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTTOP50");

            }
            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }

        private async void OnImageTapped(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The id comes from the first child of the button's parent StackLayout, so the item
        /// template must keep the id label first. Rows in customermaster are deleted before rows in
        /// commentstbl. A failure in the first delete returns before the second runs. The page is
        /// not refreshed in place: after both deletes succeed, MainPage is replaced with a new
        /// AppShell.
        /// </summary>
        public async void capsDELETE(object Sender, EventArgs args)
        {
            if (adm.ToLower() == "yes")
            {
                Label lblid = (Label)((StackLayout)((Button)Sender).Parent).Children[0];

                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                {
                    SqlCommand cmd = new SqlCommand("delete from customermaster WHERE CID = @cid", con);
                    cmd.Parameters.AddWithValue("@cid", lblid.Text ?? "");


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
                    catch (Exception ex)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        return;
                    }
                }//end using

                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                {
                    SqlCommand cmd = new SqlCommand("delete from commentstbl WHERE CID = @cid", con);
                    cmd.Parameters.AddWithValue("@cid", lblid.Text ?? "");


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
                    catch (Exception ex)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        return;
                    }
                }//end using
                Application.Current.MainPage = new AppShell(App.UserName);
            }
            else
            {
                await DisplayAlert("Message", "ONLY ADMIN CAN Delete !", "ok");
            }




        }
        /// <summary>
        /// Admin only. It opens the portal login page in the system browser, with the row's label
        /// text appended as the Name value as it stands.
        /// </summary>
        public async void cap(object Sender, EventArgs args)
        {
            if (adm.ToLower() == "yes")
            {

                Label lblid = (Label)((StackLayout)((Button)Sender).Parent).Children[0];



                await Browser.OpenAsync(new Uri("HTTPS://portal.example/LOGIN1.ASPX?Name=" + lblid.Text), BrowserLaunchMode.SystemPreferred);
            }
            else
            {
                await DisplayAlert("Message", "ONLY ADMIN CAN VIEW !", "ok");

            }
        }
        /// <summary>
        /// Has no admin check. It pushes the comment page for the record whose id is in the item's
        /// first label.
        /// </summary>
        public async void caps(object Sender, EventArgs args)
        {
            Label lblid = (Label)((StackLayout)((Button)Sender).Parent).Children[0];
            await Navigation.PushAsync(new MILEVAN.Views.vehicleCaptureworkComment(lblid.Text.ToString()));

        }
        /// <summary>
        /// Turns a byte array into an image source that creates a new MemoryStream each time the
        /// image is loaded. A null value gives null, and a value that is not a byte array makes the
        /// cast throw, which is caught and also gives null.
        /// </summary>
        public object Converter(object value, Type targetType, object parameter,
                                   System.Globalization.CultureInfo culture)
        {
            ImageSource result = null;
            try
            {
                if (value != null)
                    result = ImageSource.FromStream(() => new MemoryStream((byte[])value));
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Works like the vehicle number filter but matches on Cname. A null Cname anywhere hides
        /// the list through the catch.
        /// </summary>
        private void searchBarcn_TextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                listView.ItemsSource = studentList.Where(x => x.Cname.ToLower().Contains(searchBarcn.Text.ToString().ToLower())).ToList();

            }
            catch (Exception ex)
            {
                listView.IsVisible = false;
            }
            listView.EndRefresh();
        }
    }
}
