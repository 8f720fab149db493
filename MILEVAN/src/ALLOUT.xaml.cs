/*
 * Loads rows for the name passed to the constructor from the CustomerMaster_SP stored procedure,
 * turns each into an imagesconvert item and shows them in listView. Items are held in studentList,
 * which the two search bars filter by vehicle number or contract number without changing it. cap
 * opens a browser page for the text of a label that sits beside the tapped button, and Converter
 * turns a byte array into an image source.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ALLOUT : ContentPage
    {
        public class card
        {
            public string imgicon { get; set; }

            public string name { get; set; }
        }

        private DBConnection cn = new DBConnection();

        /// <summary>
        /// Filled once by GetsS; every search builds a new filtered list from it, so clearing a
        /// search box shows all rows again.
        /// </summary>
        private ObservableCollection<MILEVAN.Models.imagesconvert> studentList = new ObservableCollection<MILEVAN.Models.imagesconvert>();

        public ALLOUT(string ss)
        {
            InitializeComponent();
            base.BindingContext = this;
            // Runs after InitializeComponent because GetsS assigns listView.ItemsSource, which the
            // XAML creates.
            GetsS(ss);
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                // Case-insensitive substring match, so typing "ab" keeps "KA01AB1234". Any
                // exception, such as a null Text or Vehicleno, is caught and hides the list until
                // a later change filters without error.
                listView.ItemsSource = (from x in studentList
                    where x.Vehicleno.ToLower().Contains(searchBar.Text.ToString().ToLower())
                    select x).ToList();
            }
            catch (Exception)
            {
                listView.IsVisible = false;
            }

            listView.EndRefresh();
        }

        public void GetsS(string ss)
        {
            // Columns are read by position: 0 Id, 1 contract number, 2 vehicle number, 3 image
            // file name, 4 date, 5 name.
            System.Data.DataTable dataTable = AddSalesTransactiongetveh(ss);
            if (dataTable.Rows.Count > 0)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // An empty column 3, including DBNull, whose ToString is empty, falls through
                    // to the local blank image.
                    if ((dataTable.Rows[i][3]?.ToString()) != "")
                    {
                        studentList.Add(new Models.imagesconvert
                        {
                            Id = dataTable.Rows[i][0].ToString(),
                            ContractNumber = dataTable.Rows[i][1].ToString(),
                            Vehicleno = dataTable.Rows[i][2].ToString(),
                            image = ImageSource.FromUri(new Uri("HTTPS://portal.example/crmfollowup/" + dataTable.Rows[i][3]?.ToString())),
                            dates = dataTable.Rows[i][4].ToString(),
                            Cname = dataTable.Rows[i][5].ToString()
                        });

                        // Skips the fallback add below so each row yields exactly one item.
                        continue;
                    }

                    studentList.Add(new Models.imagesconvert
                    {
                        Id = dataTable.Rows[i][0].ToString(),
                        ContractNumber = dataTable.Rows[i][1].ToString(),
                        Vehicleno = dataTable.Rows[i][2].ToString(),
                        image = ImageSource.FromFile("blankimage.jpg"),
                        dates = dataTable.Rows[i][4].ToString(),
                        Cname = dataTable.Rows[i][5].ToString()
                    });
                }
            }

            // Shows the whole collection, even when no rows came back.
            listView.ItemsSource = studentList;
        }

        public System.Data.DataTable AddSalesTransactiongetveh(string ss)
        {
            SqlCommand selectCommand = new SqlCommand("[CustomerMaster_SP]", cn.con);
            selectCommand.CommandType = System.Data.CommandType.StoredProcedure;
            // Four fixed names, compared case-insensitively, select the "getcompwisevehOUTALL"
            // flag; any other name gets "getcompwisevehOUT". The name is passed as @cname in both
            // cases.
            if (ss.ToLower() == "sampleuser" || ss.ToLower() == "yard1" || ss.ToLower() == "yard2" || ss.ToLower() == "yard3")
            {
                selectCommand.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTALL");
            }
            else
            {
                selectCommand.Parameters.AddWithValue("@qryflg", "getcompwisevehOUT");
            }

            selectCommand.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(selectCommand);
        }

        private async void OnImageTapped(object sender, EventArgs e)
        {

        }

        public async void cap(object Sender, EventArgs args)
        {
            // Assumes the button's parent is a StackLayout whose first child is a Label; any other
            // layout throws InvalidCastException.
            Label label = (Label)((StackLayout)((Xamarin.Forms.Button)Sender).Parent).Children[0];
            await Browser.OpenAsync(new Uri("HTTPS://portal.example/LOGIN1.ASPX?Name=" + label.Text));
        }

        public object Converter(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ImageSource result = null;
            try
            {
                if (value != null)
                {
                    // The byte[] cast runs inside the lambda, only when the image source opens the
                    // stream, and each open creates a new MemoryStream; a null value returns null.
                    result = ImageSource.FromStream(() => new MemoryStream((byte[])value));
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        private void searchBarcn_TextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                // Same as the vehicle search but on ContractNumber; each bar filters the full
                // list, so the two filters are never combined.
                listView.ItemsSource = (from x in studentList
                    where x.ContractNumber.ToLower().Contains(searchBarcn.Text.ToString().ToLower())
                    select x).ToList();
            }
            catch (Exception)
            {
                listView.IsVisible = false;
            }

            listView.EndRefresh();
        }
    }
}
