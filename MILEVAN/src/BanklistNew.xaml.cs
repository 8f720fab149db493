/*
 * Shows the vehicle records returned for the name passed to the constructor in a list, and lets
 * the user filter that list by vehicle number or contract number. Each row of a stored procedure
 * result becomes an imagesconvert item with a remote image or a bundled placeholder. The full item
 * set lives in studentList, and both search handlers rebind the list view to filtered copies of
 * it. Pressing back asks the user to confirm, and answering Yes ends the process.
 */
using System;
using System.Data.SqlClient;
using Xamarin.Forms;
using MILEVAN.Models;
using System.Data;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Plugin.Media;
using Android.Content;
using Xamarin.Essentials;
using Plugin.Connectivity;
using System.Diagnostics;
using DataTable = System.Data.DataTable;
using System.Collections.ObjectModel;

namespace MILEVAN
{
	public partial class BanklistNew : ContentPage
	{
		/// <summary>
		/// Holds the answer to the exit dialog; once it is true, a later back press returns false
		/// at once.
		/// </summary>
		bool bExit = false;
		DBConnection cn = new DBConnection();
		public BanklistNew(string ss)
		{
			InitializeComponent();
			BindingContext = this;
			// Must run after InitializeComponent, because GetsS assigns listView.ItemsSource.
			GetsS(ss);
		}
		private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
		{			
			listView.IsVisible = true;
			listView.BeginRefresh();
			try
			{
				
				// Matching is a case-insensitive substring test, so empty text matches every item;
				// if Text is null the exception hides the list until the next change.
				listView.ItemsSource = studentList.Where(x => (x.Vehicleno.ToLower().Contains(searchBar.Text.ToString().ToLower()))).ToList();
			}
			catch (Exception ex)
			{
				listView.IsVisible = false;
			}
			listView.EndRefresh();
		}
		/// <summary>
		/// The unfiltered set; filtering builds new lists from it and never changes it.
		/// </summary>
		ObservableCollection<imagesconvert> studentList = new ObservableCollection<imagesconvert>();
		public void GetsS(string ss)
		{
			DataTable dt = AddSalesTransactiongetveh(ss);
            if (dt != null && dt.Rows.Count > 0)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					string strimage = "";
					// Columns are read by position: 0 id, 1 contract, 2 vehicle number, 3 image
					// file name, 4 date, 5 name; for example, "a.jpg" in column 3 is appended to
					// the crmfollowup URL, while an empty value uses blankimage.jpg.
					if (dt.Rows[i][3].ToString() != "")
					{
                        strimage = dt.Rows[i][3].ToString();
					}
					if (dt.Rows[i][3].ToString() != "")
					{
						studentList.Add(new imagesconvert()
						{
							Id = dt.Rows[i][0].ToString(),
							ContractNumber = dt.Rows[i][1].ToString(),
							Vehicleno = dt.Rows[i][2].ToString(),
							image = ImageSource.FromUri(new Uri("HTTPS://MILEVAN.example/crmfollowup/"+ strimage)),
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
                            Cname = dt.Rows[i][5].ToString()
                        });
                    }
					
				}				
			}
            // With a null or empty table this binds the empty collection.
            listView.ItemsSource = studentList;
        }
		public DataTable AddSalesTransactiongetveh(string ss)
		{			
			SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehBANK");
			cmd.Parameters.AddWithValue("@cname", ss);			
			// GetsS checks the returned table for null, so a null result leaves the list empty.
			return cn.GetData(cmd);
		}
        private async void OnImageTapped(object sender, EventArgs e)
        {
        }
        public async void cap(System.Object Sender, EventArgs args)
		{
			// Expects the button's parent StackLayout to hold the label as its first child; the
			// label text goes into the query string unencoded.
			Label lbl = (Label)((StackLayout)((Button)Sender).Parent).Children[0];
            await Browser.OpenAsync(new Uri("HTTPS://MILEVAN.example/LOGIN1.ASPX?Name=" + lbl.Text), BrowserLaunchMode.SystemPreferred);
		}
		public   object Converter(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			ImageSource imageSource =null;
            try
            {
                if (value != null)
                {
                    // A value that is not a byte array throws on the cast, is caught, and the
                    // method returns null.
                    imageSource = ImageSource.FromStream(() => new System.IO.MemoryStream((byte[])value));
                }
            }
            catch (Exception e)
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
				
				// Same filter as the vehicle search bar, applied to ContractNumber.
				listView.ItemsSource = studentList.Where(x => (x.ContractNumber.ToLower().Contains(searchBarcn.Text.ToString().ToLower()))).ToList();
			}
			catch (Exception ex)
			{
				listView.IsVisible = false;
			}
			listView.EndRefresh();
		}
        protected override bool OnBackButtonPressed()
        {

            base.OnBackButtonPressed();
            if (bExit == false)
            {
                // The dialog is awaited inside the posted action, so the method returns true
                // before the user answers; a No leaves bExit false.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                    if (bExit == true)
                    {
                        Process.GetCurrentProcess().Kill();
                    }
                });
            }
            else
                return false;
            return true;
        }
        public class card
        {
            public String imgicon { get; set; }
            public String name { get; set; }
        }
    }
}
