/*
 * A Xamarin.Forms page that loads vehicle records for a given name and lists them, with two text
 * filters over the loaded rows. The constructor calls GetsS, which first reads the current user's
 * AUTHORITY value into adm and then calls AddSalesTransactiongetveh. The stored-procedure flag
 * that call sends depends on adm, so the authority lookup must come first. Button handlers take a
 * record key from the first child label of the button's parent StackLayout. Reallocation and the
 * inward update run only when adm equals "yes", ignoring case.
 */
using Plugin.LatestVersion;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HOLDVEH2NEWOUT : ContentPage
    {


        /// <summary>
        /// Holds an icon string and a name.
        /// </summary>
        public class card
        {
            public string imgicon { get; set; }
            public string name { get; set; }

        }


        /// <summary>
        /// Set from the exit prompt; once true, the next back press returns false and lets the
        /// platform handle it.
        /// </summary>
        bool bExit;
        /// <summary>
        /// Supplies the connection and GetData used by AddSalesTransactiongetveh; the other queries
        /// open their own connections from DBConnection.connectionString.
        /// </summary>
        DBConnection cn = new DBConnection();

        /// <summary>
        /// Every loaded row; the search handlers only filter it into new lists and never change it.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Models.imagesconvert> studentList = new System.Collections.ObjectModel.ObservableCollection<Models.imagesconvert>();
        /// <summary>
        /// Stays empty if the user has no row or the lookup fails, which counts as non-admin
        /// everywhere it is checked.
        /// </summary>
        string adm = "";

        public HOLDVEH2NEWOUT(string ss)
        {
            InitializeComponent();
            BindingContext = this;

            GetsS(ss) ;
        }

       
        /// <summary>
        /// Case-insensitive substring match on Vehicleno; for example, typing "ab" keeps "TNAB12".
        /// If Text or a Vehicleno is null, the exception hides the list instead of crashing.
        /// </summary>
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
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
        /// Returns true to consume the press before the prompt is answered, because the prompt runs
        /// later on the main thread. Yes kills the process; No leaves bExit false, so the next
        /// press asks again.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();


            // If you want to continue your work, return true.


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
                // If not return false ie Allow to exit from the app.
                return false;
            }


            return true;
        }
       

        /// <summary>
        /// Loads in two steps: authority first, then the vehicle rows, which are turned into
        /// studentList items and bound to the list.
        /// </summary>
        public void GetsS(string ss)
        {

            try
            {

                System.Data.DataTable dt = new System.Data.DataTable();
                using (var con = new System.Data.SqlClient.SqlConnection(DBConnection.connectionString))
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT AUTHORITY FROM newdeviceacess WHERE userid=@userid", con))
                    using (var da = new System.Data.SqlClient.SqlDataAdapter(cmd))
                    {
                        cmd.Parameters.AddWithValue("@userid", App.UserName ?? "");
                        dt.Locale = CultureInfo.InvariantCulture;
                        cmd.CommandTimeout = 30;
                        try
                        {
                            if (con.State == ConnectionState.Closed)
                                con.Open();
                            // A connection or query error shows a toast and leaves dt empty, so
                            // adm keeps its previous value.
                            da.Fill(dt);
                            con.Close();
                        }
                        catch (Exception ex)
                        {
                            Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        }
                    }
                }

                if (dt.Rows.Count > 0)
                {
                    // Only the first column of the first row is used, even if several rows match.
                    adm = dt.Rows[0][0].ToString();
                }
                dt = AddSalesTransactiongetveh(ss);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        if (dt.Rows.Count > 0)
                        {
                            // Columns by position are 0 Id, 1 ContractNumber, 2 Vehicleno, 3 image
                            // file name, 4 dates and 5 Cname; IN_TIME is read by name. An empty
                            // image name gets the local blankimage.jpg; otherwise the name is
                            // appended to the crmfollowup URL.
                            if (dt.Rows[i][3].ToString()!="")
                            {
                                studentList.Add(new Models.imagesconvert { Id = dt.Rows[i][0].ToString(), ContractNumber = dt.Rows[i][1].ToString(), Vehicleno = dt.Rows[i][2].ToString(), image = ImageSource.FromUri(new Uri("HTTPS://MILEVAN.in/crmfollowup/" + dt.Rows[i][3]?.ToString())), dates = dt.Rows[i][4].ToString(), Cname = dt.Rows[i][5].ToString(), IN_TIME = (dt.Rows[i]["IN_TIME"].ToString()) });
                            }
                            else
                            {
                                studentList.Add(new Models.imagesconvert { Id = dt.Rows[i][0].ToString(), ContractNumber = dt.Rows[i][1].ToString(), Vehicleno = dt.Rows[i][2].ToString(), image = ImageSource.FromFile("blankimage.jpg"), dates = dt.Rows[i][4].ToString(), Cname = dt.Rows[i][5].ToString(), IN_TIME = (dt.Rows[i]["IN_TIME"].ToString()) });
                            }
                        }
                      

                    }
                }


                // Binds the full collection even when no rows came back.
                listView.ItemsSource = studentList;




            }
            catch ( Exception x)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, x.Message, Android.Widget.ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Admins get the "ALL" query flag; the comparison lowercases adm, so "YES" also matches.
        /// </summary>
        public System.Data.DataTable AddSalesTransactiongetveh(string ss)
        {



            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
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
        async void OnImageTapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Admins get a ProgressBarPopup opened with the row's label text; others only see a
        /// message.
        /// </summary>
        public async void capsreallocate(Object Sender, EventArgs args)
        {

            if (adm.ToLower() == "yes")
            {
                var label = (Label)((StackLayout)((Xamarin.Forms.Button)Sender).Parent).Children[0];

                await Navigation.PushPopupAsync(new ProgressBarPopup(label.Text));
            }
            else
            {
                await DisplayAlert("Message", "ONLY ADMIN CAN Reallocate !", "ok");
            }
        }


        /// <summary>
        /// Marks the record INWARD, calls the allocation page, and then replaces MainPage with a
        /// new AppShell.
        /// </summary>
        public async void capsDELETE(Object Sender, EventArgs args)
        {
            try
            {



                if (adm.ToLower() == "yes")
                {
                    var label = (Label)((StackLayout)((Xamarin.Forms.Button)Sender).Parent).Children[0];
                    SqlConnection con = null;
                    try
                    {
                        con = new SqlConnection(DBConnection.connectionString);
                        SqlCommand cmd = new SqlCommand("UPDATE customermaster SET inward_outward ='INWARD' WHERE CID = @cid", con);
                        cmd.Parameters.AddWithValue("@cid", label.Text ?? "");
                        cmd.CommandTimeout = 30;
                        try
                        {
                            if (con.State == ConnectionState.Closed)
                                con.Open();
                            cmd.ExecuteNonQuery();
                            con.Close();
                        }
                        catch (Exception ex)
                        {
                            Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                            // A failed update shows a toast and returns before the web call and
                            // the page reset.
                            return;
                        }
                    }
                    finally
                    {
                        con?.Dispose();
                    }
                    try
                    {
                        HttpWebResponse response;
                        HttpWebRequest request;
                        // The label text is appended to the query string as it is.
                        request = (HttpWebRequest)WebRequest.Create("HTTPS://MILEVAN.in/MILEVANNO/ALLOCATION.aspx?Name=" + label.Text);
                        using (response = (HttpWebResponse)request.GetResponse())
                        // Reads the response
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            // The response body is read only to complete the request; its content
                            // is discarded.
                            sr.ReadToEnd();
                            sr.Close();
                            response.Close();
                        }
                    }
                    catch (Exception x)
                    {

                    }


                    // Runs even when the web call threw, since that catch is empty.
                    Application.Current.MainPage = new AppShell(App.UserName);
                }
                else
                {
                    await DisplayAlert("Message", "ONLY ADMIN CAN ALLOCATE THIS !", "ok"); ;
                }
            }
            catch (Exception x)
            {
                // Any other exception, such as a failed cast of the sender, also resets to a new
                // AppShell.
                Application.Current.MainPage = new AppShell(App.UserName);
            }

        }

           

        /// <summary>
        /// Opens the row's login page in the system browser, with the label text as Name.
        /// </summary>
        public async void cap(Object Sender, EventArgs args)
        {
            var label = (Label)((StackLayout)((Xamarin.Forms.Button)Sender).Parent).Children[0];
            await Browser.OpenAsync(new Uri("HTTPS://MILEVAN.in/LOGIN1.ASPX?Name=" + label.Text), BrowserLaunchMode.SystemPreferred);

        }

        /// <summary>
        /// Pushes the comment page for the row identified by the label text.
        /// </summary>
        public async  void caps(Object Sender, EventArgs args)
        {
            var label = (Label)((StackLayout)((Xamarin.Forms.Button)Sender).Parent).Children[0];

        await    Navigation.PushAsync(new Views.vehicleCaptureworkComment(label.Text.ToString()));
        }

        /// <summary>
        /// Wraps a byte array in a stream-based ImageSource; a null value, or one that is not a
        /// byte array, yields null. The stream factory builds a new MemoryStream each time the
        /// image is loaded.
        /// </summary>
        public object Converter(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ImageSource imgsrc = null;
            try
            {
                if (value != null)
                {
                    imgsrc = ImageSource.FromStream(() => new MemoryStream((byte[])value));
                }
            }
            catch { }
            return imgsrc;
        }

        /// <summary>
        /// Same filter as the vehicle search, but matches on Cname using searchBarcn's text.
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
