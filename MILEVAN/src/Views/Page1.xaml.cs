/*
 * Shows the signed-in user's name in a label when the cap handler fires, then opens a report page
 * in the system-preferred browser with that name appended as a query value.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Data.SqlClient;

namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage
    {
        DBConnection cn = new DBConnection();
        public Page1()
        {
            InitializeComponent();
        }
        public async void cap(object Sender, System.EventArgs args)
        {
            label.Text = App.UserName;
            // The URL is built from label.Text, which was set on the line above; a null user name
            // adds nothing after the equals sign.
            await Xamarin.Essentials.Browser.OpenAsync("HTTPS://reports.example/FrminoutClientreport.ASPX?Name=" + label.Text, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);

        }

    }
}
