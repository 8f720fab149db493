/*
 * Loads rows for one name from a stored procedure into an in-memory list, turns each row into an
 * item whose image is either a remote file or a bundled blank image, and shows them in a list
 * view. Two search bars filter that list by vehicle number or by contract number without querying
 * again. A button in each row opens the system browser with that row's first label text. The
 * constructor loads data after InitializeComponent, because loading writes to listView.
 */
using System;
using MILEVAN.Models;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using System.Data;
using Xamarin.Essentials;

namespace MILEVAN
{
	public partial class ALLINN : ContentPage
	{
		DBConnection cn = new DBConnection();
	    /// <summary>
	    /// Holds every loaded row. Both search handlers filter from this collection and replace
	    /// listView's source with a filtered copy.
	    /// </summary>
	    ObservableCollection<imagesconvert> studentList = new ObservableCollection<imagesconvert>();

		public ALLINN(string ss)
		{
			InitializeComponent();
		     
			BindingContext = this;
            GetsS(ss);
        
		}

		private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			listView.IsVisible = true;
			listView.BeginRefresh();
            try
            {
				// Matching is a case-insensitive substring test. A null Text or Vehicleno throws,
				// so the catch hides the list.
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

			// Columns are read by position: 0 Id, 1 contract number, 2 vehicle number, 3 image
			// file name, 4 date, 5 name.
			DataTable ds = AddSalesTransactiongetveh(ss);
			if (ds.Rows.Count > 0)
			{
				   for (var i = 0; i < ds.Rows.Count; i++)
					{
						string strimage = "";
						if(ds.Rows[i][3].ToString() !="")
						{
							strimage = ds.Rows[i][3].ToString();
						}

						// A non-empty column 3 is appended to a fixed base path to form the image
						// URI. An empty column 3 uses blankimage.jpg.
						if (ds.Rows[i][3].ToString() != "")
						{
							studentList.Add(new imagesconvert()
							{
								Id = ds.Rows[i][0].ToString(),
								ContractNumber = ds.Rows[i][1].ToString(),
								Vehicleno = ds.Rows[i][2].ToString(),
								image =  ImageSource.FromUri(new Uri("HTTPS://crm-portal.example/crmfollowup/" + strimage)),

								dates = ds.Rows[i][4].ToString(),
								Cname = ds.Rows[i][5].ToString(),

				});
						}
						else
						{
							studentList.Add(new imagesconvert()
							{
								Id = ds.Rows[i][0].ToString(),
								ContractNumber = ds.Rows[i][1].ToString(),
								Vehicleno = ds.Rows[i][2].ToString(),
								image = ImageSource.FromFile("blankimage.jpg"),
								dates = ds.Rows[i][4].ToString(),
								Cname = ds.Rows[i][5].ToString(),

							});
						}
					}
					
			}
            // Runs even when no rows came back, which binds an empty list.
            listView.ItemsSource = studentList;
		}


		public DataTable AddSalesTransactiongetveh(string ss)
		{
			SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
			cmd.CommandType = CommandType.StoredProcedure;
			// Only these four names, compared in lowercase, pick the all-vehicles flag. For
			// example, "Yard2" gives getcompwisevehALL.
			if(ss.ToLower() == "demoadmin" || ss.ToLower() == "yard1" || ss.ToLower() == "yard2" || ss.ToLower() == "yard3")
			{
				cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehALL");
			}
			else
			{
				cmd.Parameters.AddWithValue("@qryflg", "getcompwiseveh");
			}


			// The same name goes to @cname under either flag.
			cmd.Parameters.AddWithValue("@cname", ss);
			return cn.GetData(cmd);
		}

		public class card
		{
			public string imgicon { get; set; }
			public string name { get; set; }
		}

		async void OnImageTapped(object sender, EventArgs e)
		{
		}


		public async void cap(object Sender, EventArgs args)
		{
			// Expects the button's parent to be a StackLayout whose first child is a Label. Any
			// other layout fails the cast.
			Label l = (Label)((StackLayout)((Button)Sender).Parent).Children[0];

			await Browser.OpenAsync(new Uri("HTTPS://crm-portal.example/LOGIN1.ASPX?Name="+l.Text), BrowserLaunchMode.SystemPreferred);
		}

        /// <summary>
        /// The byte[] cast runs inside the stream factory, so it happens only when the image is
        /// read. A null value returns null.
        /// </summary>
        public object Converter(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            ImageSource imgsrc = null;
            try
            {
                if (value != null)
                {

                    imgsrc = ImageSource.FromStream(() =>
                    {
                        return new System.IO.MemoryStream((byte[])value);
                    });
                }
            }
            catch (Exception)
            {
            }
            return imgsrc;
        }

		private void searchBarcn_TextChanged(object sender, TextChangedEventArgs e)
		{
			listView.IsVisible = true;
			listView.BeginRefresh();
			try
			{
				// Same flow as the vehicle search, but it matches ContractNumber against
				// searchBarcn.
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
