/*
 * Lists vehicle records loaded once from a stored procedure and lets the user filter them by
 * vehicle number or contract number. The constructor fills the list, and the two search handlers
 * then set the list view to filtered copies of that cached collection. Buttons on each row open
 * the capture-in or capture-out page for that row's id.
 */
using Acr.UserDialogs;
using MILEVAN.Models;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MILEVAN.Views
{
#pragma warning disable XFS001 // Style Check #1: ContentPage target type should end with "Page".
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class vehicleCapture : ContentPage
#pragma warning restore XFS001 // Style Check #1: ContentPage target type should end with "Page".
    {
        /// <summary>
        /// Database helper used by AddSalesTransactiongetveh to build and run the stored-procedure
        /// command.
        /// </summary>
        DBConnection cn = new DBConnection();

        /// <summary>
        /// Full unfiltered set of rows, filled once by GetsS. The search handlers read from it but
        /// never change it, so clearing a search can restore every row.
        /// </summary>
        private ObservableCollection<imagesconvert> studentList = new ObservableCollection<imagesconvert>();
        public vehicleCapture()
        {
            InitializeComponent();
            // InitializeComponent must run before GetsS, because GetsS assigns to the named
            // listView control.
            this.BindingContext = this;
            GetsS();
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                // Both sides are lowercased, so typing "ab" matches "XAB12". Empty text matches
                // every row, since Contains("") is true. If the filter throws, for example on null
                // text, the catch hides the list.
                listView.ItemsSource = studentList.Where(x => x.Vehicleno.ToLower().Contains(searchBar.Text.ToString().ToLower())).ToList();
            }
            catch (Exception)
            {
                listView.IsVisible = false;
            }
            listView.EndRefresh();

        }

        public  DataTable AddSalesTransactiongetveh()
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getdataforcapture");
            // The "getdataforcapture" flag selects which query the procedure runs. The returned
            // table is read by column position in GetsS.
            return cn.GetData(cmd);
        }

        private void OnImageTapped(object sender, EventArgs args)
        {

            var text = (sender as Image).Parent.Parent;
        }
        public async void cap(System.Object Sender, EventArgs args)
        {
            // Expects the button to sit in a StackLayout whose first child is a Label holding the
            // row id. Any other layout makes these casts throw.
            var idLabel = (Label)(((StackLayout)((Button)Sender).Parent).Children[0]);

            UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....");

            // The loading dialog stays up until the push completes.
            await Navigation.PushAsync(new newvehcapture(idLabel.Text));
            UserDialogs.Instance.HideLoading();
        }

        public async void outss(System.Object Sender, EventArgs args)
        {
            var idLabel = (Label)(((StackLayout)((Button)Sender).Parent).Children[0]);

            UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....");

            await Navigation.PushAsync(new newvehcaptureout(idLabel.Text));
            UserDialogs.Instance.HideLoading();
        }

        public void GetsS()
        {
            DataTable dt = AddSalesTransactiongetveh();
            // Column 3 decides the image. When it holds text, that text is appended to a fixed
            // remote base address. When it is empty, the bundled blank image is used. The other
            // columns map by position onto the item's properties.
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i][3].ToString() != "")
                    {
                        studentList.Add(new imagesconvert()
                        {
                            Id = dt.Rows[i][0].ToString(),
                            ContractNumber = dt.Rows[i][1].ToString(),
                            Vehicleno = dt.Rows[i][2].ToString(),
                            image = ImageSource.FromUri(new Uri("HTTPS://MILEVAN.example/crmfollowup/" + dt.Rows[i][3])),
                            dates = dt.Rows[i][4].ToString(),
                            Cname = dt.Rows[i][5].ToString()
                        });
                    }
                    else
                    {
                        studentList.Add(new imagesconvert()
                        {
                            Id = dt.Rows[i][0].ToString(),
                            ContractNumber = dt.Rows[i][1].ToString(),
                            Vehicleno = dt.Rows[i][2].ToString(),
                            image = ImageSource.FromFile("blankimage.jpg"),
                            dates = dt.Rows[i][4].ToString(),
                            Cname= dt.Rows[i][5].ToString()
                        });
                    }

                }
            }
            listView.ItemsSource = studentList;
        }

        public class card
        {
            public string imgicon { get; set; }
            public string name { get; set; }
        }

        public object Converter(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imageSource = null;

            try
            {
                if (value != null)
                {
                    // The cast and the MemoryStream are created only when the image source
                    // requests its stream. A null value returns null.
                    imageSource = ImageSource.FromStream(() => new MemoryStream((byte[])value));
                }
            }
            catch (Exception)
            {

            }

            return imageSource;
        }

        private void searchBarcn_TextChanged(object sender, TextChangedEventArgs e)
        {
            listView.IsVisible = true;
            listView.BeginRefresh();
            try
            {
                // Works like the vehicle-number search but matches on ContractNumber.
                listView.ItemsSource = studentList.Where(x => x.ContractNumber.ToLower().Contains(searchBarcn.Text.ToString().ToLower())).ToList();
            }
            catch (Exception)
            {
                listView.IsVisible = false;
            }
            listView.EndRefresh();

        }
    }
}
