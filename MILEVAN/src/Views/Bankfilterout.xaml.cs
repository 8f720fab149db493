/*
 * Shows the vehicles that a stored procedure returns for the name passed to the page, and lets the
 * user filter them by vehicle number or contract number. The constructor loads the rows once into
 * studentList and binds it to listView. Each search bar then rebinds listView to a
 * case-insensitive substring match over that same list, so the full list stays intact. Rows with
 * an image file name get a remote image; the rest get a bundled blank image. A button opens a
 * browser page for the text of a label beside it.
 */
#region Using Directives

using ImageCircle.Forms.Plugin.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bankfilterout : ContentPage
    {
        public class card
        {
            public string imgicon { get; set; }
            public string name { get; set; }
        }
        DBConnection cn = new DBConnection();
        /// <summary>
        /// Filled once by GetsS; the filters read it without changing it.
        /// </summary>
        ObservableCollection<Models.imagesconvert> studentList = new ObservableCollection<Models.imagesconvert>();
        public Bankfilterout(string ss)
        {
            InitializeComponent();
            BindingContext = this;
            // Runs after InitializeComponent because GetsS assigns listView.ItemsSource.
            GetsS(ss);
        }
        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                // A null searchBar.Text throws here, and the catch hides the list instead of
                // showing it.
                listView.ItemsSource = studentList.Where(x => x.Vehicleno.ToLower().Contains(searchBar.Text.ToString().ToLower())).ToList();
            }
            catch(Exception ex)
            {
                listView.IsVisible = false;
            }

            listView.EndRefresh();
        }
        public void GetsS(string ss)
        {
            DataTable dt = AddSalesTransactiongetveh(ss);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Columns are read by position: 0 id, 1 contract, 2 vehicle, 3 image file
                    // name, 4 date, 5 customer name. An empty column 3 gives the local blank
                    // image.
                    if (dt.Rows[i][3].ToString() != "")
                        studentList.Add(new Models.imagesconvert() { Id = dt.Rows[i][0].ToString(), ContractNumber = dt.Rows[i][1].ToString(), Vehicleno = dt.Rows[i][2].ToString(), image = ImageSource.FromUri(new Uri("HTTPS://MILEVAN.example/crmfollowup/"+ dt.Rows[i][3]?.ToString())), dates = dt.Rows[i][4].ToString(), Cname = dt.Rows[i][5].ToString() });
                    else
                        studentList.Add(new Models.imagesconvert() { Id = dt.Rows[i][0].ToString(), ContractNumber = dt.Rows[i][1].ToString(), Vehicleno = dt.Rows[i][2].ToString(), image = ImageSource.FromFile("blankimage.jpg"), dates = dt.Rows[i][4].ToString(), Cname = dt.Rows[i][5].ToString() });
                }
            }
            // Also assigned when no rows come back, so an empty list is shown.
            listView.ItemsSource = studentList;
        }
        public System.Data.DataTable AddSalesTransactiongetveh(string ss)
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTBANK");
            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }

        async void OnImageTapped(object sender, EventArgs e)
        {
        }

        public async void cap(Object Sender, EventArgs args)
        {
            // Expects the button's parent to be a StackLayout whose first child is a Label; any
            // other layout makes this cast throw.
            Label lbl = (Label)((StackLayout)((Button)Sender).Parent).Children[0];
            await Browser.OpenAsync("HTTPS://MILEVAN.example/LOGIN1.ASPX?Name="+ lbl.Text, BrowserLaunchMode.SystemPreferred);
        }
        public object Converter(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ImageSource retSource = null;
            try
            {
                if (value != null)
                    retSource = ImageSource.FromStream(() => new MemoryStream((byte[])value));
            }
            catch (Exception ex)
            { }
            return retSource;
        }

        private void searchBarcn_TextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                // Same filtering as the vehicle search, applied to ContractNumber.
                listView.ItemsSource = studentList.Where(x => x.ContractNumber.ToLower().Contains(searchBarcn.Text.ToString().ToLower())).ToList();
            }
            catch (Exception ex)
            {
                listView.IsVisible = false;
            }

            listView.EndRefresh();
        }
    }
}
