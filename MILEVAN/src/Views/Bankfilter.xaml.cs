/*
 * Loads every customer name through a stored procedure while the page is built, and lists them as
 * cnames items. Checking a radio button opens LISTOFINOUTTABBANK with that button's content and
 * shows a loading dialog while the page is pushed.
 */
using Acr.UserDialogs;
using Plugin.Media;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using MILEVAN.Models;
using Newtonsoft.Json.Linq;

namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bankfilter : ContentPage

    {
        DBConnection cn = new DBConnection();
        ObservableCollection<cnames> studentList = new ObservableCollection<cnames>();
        public Bankfilter()
        {
            InitializeComponent();
            // Runs synchronously in the constructor, so the page waits for the database before it
            // appears; null or empty results leave the list empty.
            DataTable dt = AddSalesTransaction();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only the first column of each row is used.
                    studentList.Add(new cnames { Cname = dt.Rows[i][0].ToString() });
                }
            }
            listView.ItemsSource = studentList;
        }
        async private void radios_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb != null && rb.IsChecked)
            {
                UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....");
                await Navigation.PushAsync(new LISTOFINOUTTABBANK(rb.Content.ToString()));
                // Unchecking re-fires this handler, but the IsChecked test skips it, and the same
                // button can then be chosen again.
                rb.IsChecked = false;
                UserDialogs.Instance.HideLoading();

            }
        }

        public DataTable AddSalesTransaction()
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            // The flag selects which query the shared procedure runs.
            cmd.Parameters.AddWithValue("@qryflg", "getalllist");
            return (cn.GetData(cmd));
        }
    }
}
