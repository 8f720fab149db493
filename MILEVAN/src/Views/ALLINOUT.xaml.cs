/*
 * Builds a two-tab page listing vehicle entries and exits for the signed-in user's client. The
 * constructor turns App.UserName into a client name through getclient. It then runs two
 * CustomerMaster_SP queries only to count rows for the tab titles, and passes the same name to the
 * ALLINN and ALLOUT child pages. Back presses are intercepted through the bExit flag, which a
 * confirmation dialog sets and which decides whether later presses are let through.
 */
using MILEVAN.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Data;
using System.Data.SqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ALLINOUT : TabbedPage
    {
        /// <summary>
        /// Starts false, so back presses are swallowed until the user confirms in the dialog; once
        /// set to true, nothing here resets it.
        /// </summary>
        bool bExit;
        DBConnection cn = new DBConnection();
        public ALLINOUT()
        {
            var clientload = App.UserName;
            InitializeComponent();



            BindingContext = new ItemDetailViewModel();

            DataTable dt = getclient(clientload);
            // With no matching client the early return skips every Children.Add, leaving the page
            // with no tabs.
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            // The first cell of the first client row is the name given to every query and child
            // page; these tables are used only for their row counts.
            DataTable dtIn = AddSalesTransactiongetvehinn(dt.Rows[0][0].ToString());
            DataTable dtOut = AddSalesTransactiongetvehOUT(dt.Rows[0][0].ToString());

            // The count goes into the title, e.g. 12 rows give "VEHICLE ENTRY (12)"; the exit
            // title below has no space before the bracket, e.g. "VEHICLE EXIT(5)".
            var page = new ALLINN(dt.Rows[0][0].ToString()) { Title = "VEHICLE ENTRY" + " (" + dtIn.Rows.Count.ToString() + ")"};
            page.BackgroundColor = Color.White;
         page.IconImageSource = "iconNEW.png";
            Children.Add(page);

            var pagesout = new ALLOUT(dt.Rows[0][0].ToString()) { Title = "VEHICLE EXIT" + "(" + dtOut.Rows.Count.ToString() + ")" };
            pagesout.BackgroundColor = Color.White;
            pagesout.IconImageSource = "iconNEW.png";
            Children.Add(pagesout);

        }
        public DataTable AddSalesTransactiongetvehinn(String ss)
        {
            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            // The comparison runs after ToLower, so "Yard2" or "JORDAN" selects getcompwisevehALL;
            // any other name, including an empty one, gets getcompwiseveh.
            if (ss.ToLower() == "jordan" || ss.ToLower() == "yard1" || ss.ToLower() == "yard2" ||
                ss.ToLower() == "yard3")
            {
                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehALL");
            }
            else
            {


                cmd.Parameters.AddWithValue("@qryflg", "getcompwiseveh");
            }

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            if (!bExit)
            {

                // The override must return at once, so the dialog is queued on the main thread
                // while true is returned to swallow this press.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bExit = await DisplayAlert("MILEVAN", "Press Back Button Twice For Exit - Are you sure you want to exit the App ?  ", "Yes", "No");
                    if (bExit)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "Press Once Again Back Button For Exit", Android.Widget.ToastLength.Long).Show();
                        // The nested call sees bExit true and returns false, but that result is
                        // not used here.
                        OnBackButtonPressed();

                    }
                });
            }
            else
            {
                // Returning false lets the platform handle the back press normally.
                return false;
            }


            return true;
        }

        /// <summary>
        /// Repeats the dialog-and-toast steps of OnBackButtonPressed as async void, so exceptions
        /// after the await reach no caller.
        /// </summary>
        private async void wi()
        {
            bExit = await DisplayAlert("MILEVAN", "Press Back Button Twice For Exit - Are you sure you want to exit the App ?  ", "Yes", "No");
            if (bExit)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Press Once Again Back Button For Exit", Android.Widget.ToastLength.Long).Show();
                OnBackButtonPressed();

            }
        }
        public DataTable AddSalesTransactiongetvehOUT(String ss)
        {
            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            // The same four names select the OUTALL flag; all other names get getcompwisevehOUT.
            if (ss.ToLower() == "jordan" || ss.ToLower() == "yard1" || ss.ToLower() == "yard2" ||
                ss.ToLower() == "yard3")
            {
                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehOUTALL");
            }
            else
            {

                cmd.Parameters.AddWithValue("@qryflg", "getcompwisevehOUT");
            }

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }

        public DataTable getclient(String ss)
        {
            var cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getClient");

            cmd.Parameters.AddWithValue("@cname", ss);
            return cn.GetData(cmd);
        }
    }
}
