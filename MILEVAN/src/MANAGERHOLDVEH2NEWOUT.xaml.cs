/*
 * Shows a manager the held vehicles for the company name passed to the constructor, with search,
 * navigation and check-out actions for each vehicle. The constructor calls GetsS, which first
 * reads the current user's AUTHORITY into adm and only then runs the vehicle query, because
 * AddSalesTransactiongetveh picks its stored-procedure flag from adm. Each returned row becomes an
 * imagesconvert item in studentList, which the list view shows and the two search bars filter by
 * vehicle number or customer name. Row buttons find the vehicle id in the first Label of their
 * parent StackLayout, then navigate, open a browser page, or mark the record OUTWARD.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Acr.UserDialogs;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MANAGERHOLDVEH2NEWOUT : ContentPage
    {
        /// <summary>
        /// Holds the answer from the exit dialog; the back-button handler only returns false once
        /// it is already true.
        /// </summary>
        bool bExit;
        DBConnection cn = new DBConnection();
        /// <summary>
        /// The full, unfiltered list built once in GetsS; the search handlers filter it into a new
        /// list and never remove items from it.
        /// </summary>
        private readonly ObservableCollection<Models.imagesconvert> studentList = new ObservableCollection<Models.imagesconvert>();
        public class card
        {
            public string imgicon { get; set; }
            public string name { get; set; }
        }
        /// <summary>
        /// AUTHORITY value for the current user, compared case-insensitively with "yes"; it stays
        /// empty when no row is found or the lookup fails, and then the non-admin paths are used.
        /// </summary>
        string adm = "";
        public MANAGERHOLDVEH2NEWOUT(string ss)
        {
            InitializeComponent();
            BindingContext = this;
            GetsS(ss);
        }


        /// <summary>
        /// Keeps items whose vehicle number contains the typed text, ignoring case; for example
        /// "ka01" matches "KA01AB1234". If the filter throws, such as on a null Vehicleno, the list
        /// is hidden.
        /// </summary>
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                listView.ItemsSource = studentList.Where(x => (x.Vehicleno.ToLower().Contains(searchBar.Text.ToString().ToLower()))).ToList();

            }
            catch (Exception)
            {
                listView.IsVisible = false;
            }
            listView.EndRefresh();
        }
        /// <summary>
        /// The first press returns true at once, which consumes the back action; the dialog result
        /// arrives later. Yes kills the process. No leaves bExit false, so the next press asks
        /// again.
        /// </summary>
        protected override bool OnBackButtonPressed()
                {
                    base.OnBackButtonPressed();
                    if (!bExit)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                            if (bExit)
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
                 public void GetsS(string ss)
                   {
                    try
                    {
                        DataTable dt = new DataTable();


                        using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                        {
                            SqlCommand cmd = new SqlCommand("SELECT AUTHORITY FROM newdeviceacess WHERE userid=@userid", con);
                            // A null user name is sent as an empty string, so the query finds no
                            // row and adm keeps its empty value.
                            cmd.Parameters.AddWithValue("@userid", App.UserName ?? "");
                            SqlDataAdapter sda = new SqlDataAdapter(cmd);
                            dt.Locale = CultureInfo.InvariantCulture;
                            cmd.CommandTimeout = 30;
                            try
                            {
                                if (con.State == ConnectionState.Closed)
                                {
                                    con.Open();
                                }
                                sda.Fill(dt);
                                con.Close();
                            }
                            catch (Exception ex)
                            {
                                // On failure dt stays empty, so the vehicle query below still runs
                                // with the non-admin flag.
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                            }
                        }
                        if (dt.Rows.Count > 0)
                        {
                            adm = dt.Rows[0][0].ToString();
                        }

                        // dt is reused for the vehicle rows, read by position: 0 id, 1 contract
                        // number, 2 vehicle number, 3 image file name, 4 date, 5 customer name,
                        // plus the column named IN_TIME.
                        dt = AddSalesTransactiongetveh(ss);
                        if (dt.Rows.Count > 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                    if (dt.Rows[i][3].ToString() != "")
                                    {
                                        ss = dt.Rows[i][3].ToString();
                                    }
                                    if (dt.Rows.Count > 0)
                                    {
                                        if (dt.Rows[i][3].ToString() != "")
                                        {
                                            // A non-empty file name in column 3 is appended to the
                                            // remote crmfollowup folder to form the image URI. An
                                            // empty name uses the bundled blankimage.jpg instead.
                                            studentList.Add(new Models.imagesconvert() { Id = dt.Rows[i][0].ToString(), ContractNumber = dt.Rows[i][1].ToString(), Vehicleno = dt.Rows[i][2].ToString(), image = ImageSource.FromUri(new Uri("HTTPS://MILEVAN.example/crmfollowup/" + dt.Rows[i][3])), dates = dt.Rows[i][4].ToString(), Cname = dt.Rows[i][5].ToString(), IN_TIME = dt.Rows[i]["IN_TIME"].ToString() });
                                        }
                                        else
                                        {
                                            studentList.Add(new Models.imagesconvert() { Id =dt.Rows[i][0].ToString(), ContractNumber = dt.Rows[i][1].ToString(), Vehicleno = dt.Rows[i][2].ToString(),image= ImageSource.FromFile("blankimage.jpg"), dates = dt.Rows[i][4].ToString(), Cname = dt.Rows[i][5].ToString(), IN_TIME = dt.Rows[i]["IN_TIME"].ToString() });
                                        }

                                }
                            }
                        }
                        // The whole collection is bound here; later searches swap ItemsSource for
                        // filtered copies.
                        listView.ItemsSource = studentList;
                    }
                    catch (Exception ex)
                    {
                        // Any error here, including a missing IN_TIME column, shows a toast and
                        // leaves the rows added up to that point.
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                    }
                }
                 /// <summary>
                 /// Uses the shared cn connection through GetData. An adm of "YES" or "Yes" selects
                 /// the ALL variant of the query flag, and any other value selects the plain
                 /// manager flag.
                 /// </summary>
                 public DataTable AddSalesTransactiongetveh(string ss)
                {
                    SqlCommand com = new SqlCommand("[CustomerMaster_SP]", cn.con) { CommandType = CommandType.StoredProcedure };
                    if (adm.ToLower() == "yes")
                    {
                        com.Parameters.AddWithValue("@qryflg", "HOLDgetcompwisevehALLMANAGER");
                    }
                    else
                    {
                        com.Parameters.AddWithValue("@qryflg", "HOLDgetcompwisevehMANAGER");
                    }
                    com.Parameters.AddWithValue("@cname", ss);
                    return cn.GetData(com);
                }

								private async void OnImageTapped(object sender, EventArgs e)
								{

								}

								/// <summary>
								/// If the id lookup or the navigation throws, the loading dialog is
								/// closed and the app returns to a new AppShell for the current
								/// user.
								/// </summary>
								public async void capsALLOCATE(Object Sender, EventArgs args)
								{
                try {
												// Assumes the button sits in a StackLayout whose
												// first child is a Label holding the vehicle id; any
												// other layout makes the cast throw.
												var lblid = ((Label)((StackLayout)((Button)Sender).Parent).Children[0]);
                    UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....");
                    await Navigation.PushAsync(new managertoempallocate(lblid.Text));
                    UserDialogs.Instance.HideLoading();


                } catch (Exception) {
                    UserDialogs.Instance.HideLoading();
                    Application.Current.MainPage = new AppShell(App.UserName);
                }
            }
                 /// <summary>
                 /// Sets inward_outward to OUTWARD for the tapped CID, then calls the web form with
                 /// the same id, then resets to AppShell. If the database update fails, a toast is
                 /// shown and the method returns, so the page stays open and no web call is made.
                 /// </summary>
                 public async void capsDELETE(Object Sender, EventArgs args) 
                {
                    try
                    {
                        var lblid = ((Label)((StackLayout)((Button)Sender).Parent).Children[0]);
                        using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                        {
                            try
                            {
                                SqlCommand com = new SqlCommand("UPDATE customermaster SET inward_outward ='OUTWARD' WHERE CID = @cid", con) { CommandTimeout = 30 };
                                com.Parameters.AddWithValue("@cid", lblid.Text ?? "");

                                if (con.State == ConnectionState.Closed)
                                {
                                    con.Open();
                                }
                                com.ExecuteNonQuery();
                                con.Close();
                            }
                            catch (Exception ex)
                            {
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                                return;
                            }
                        }

                        try
                        {
                            // The response body is read to the end and thrown away; a failed
                            // request is ignored and the page still resets below.
                            using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create("HTTPS://MILEVAN.example/MILEVANNO/WebForm1.aspx?Name=" + lblid.Text).GetResponse())
                            using (var sr = new StreamReader(response.GetResponseStream()))
                            {
                                sr.ReadToEnd();
                                sr.Close();
                                response.Close();
                            }

                        }
                        catch (Exception)
                        {
                        }
                        Application.Current.MainPage = new AppShell(App.UserName);

                    }
                    catch (Exception)
                    {
                        Application.Current.MainPage = new AppShell(App.UserName);
                    }
                }

                 /// <summary>
                 /// Only when adm is "yes" does this open the login page in the system browser with
                 /// the vehicle id; other users see a message.
                 /// </summary>
                 public async void cap(Object Sender, EventArgs args)
                 {
                        if (adm.ToLower() == "yes")
                        {
                            var lblid = ((Label)((StackLayout)((Button)Sender).Parent).Children[0]);
                            await Browser.OpenAsync("HTTPS://MILEVAN.example/LOGIN1.ASPX?Name=" + lblid.Text);

                        }
                        else
                        {
                            await DisplayAlert("Message", "ONLY ADMIN CAN VIEW !", "ok");
                        }
                 }


                 /// <summary>
                 /// Has no try block, so a layout that does not match the expected cast throws out
                 /// of this async void handler.
                 /// </summary>
                 public async void caps(Object Sender, EventArgs args)
                 {
                    var lblid = ((Label)((StackLayout)((Button)Sender).Parent).Children[0]);
                    await Navigation.PushAsync(new Views.vehicleCaptureworkComment(lblid.Text.ToString()));

                 }
                 /// <summary>
                 /// Turns a byte array into an ImageSource and returns null for a null value. The
                 /// byte[] cast runs inside the stream factory each time the image opens its
                 /// stream, so a non-byte[] value fails then, not inside this try.
                 /// </summary>
                 public object Converter(object value, Type targetType, object parameter, CultureInfo culture)
                 {
                     ImageSource imageSource = null;
                     try
                     {
                         if (value != null)
                         {
                             imageSource = ImageSource.FromStream(() => { return new MemoryStream((byte[])value); });
                         }
                     }
                     catch (Exception)
                     {
                     }

                        return imageSource;
									}

								/// <summary>
								/// Same filter as the vehicle search, but on customer name, and it
								/// always starts again from the full studentList.
								/// </summary>
								private void searchBarcn_TextChanged(object sender, TextChangedEventArgs e)
								{
                    listView.IsVisible = true;
                    listView.BeginRefresh();
                    try
                    {
                        listView.ItemsSource = studentList.Where(x => (x.Cname.ToLower().Contains(searchBarcn.Text.ToString().ToLower()))).ToList();

                    }
                    catch (Exception)
                    {
                        listView.IsVisible = false;
                    }
                    listView.EndRefresh();
                }
            }
}
