/*
 * Registration page that creates a user account and a device-access row, then either opens the
 * shell or ends the app. The button handler checks that a user id was typed, shows a loading
 * overlay and awaits inser. For one fixed id, inser pings the register server, creates that user,
 * adds a device row with status 'A' and authority 'Yes', and swaps the main page to AppShell. Any
 * other id is checked with chkuser, created through INSERTUSER, and linked to the Android ID and
 * stored FCM token. After that, a message is shown and the process is killed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class REGISTERPAGE : ContentPage
    {
        /// <summary>
        /// Shared connection helper used by INSERTUSER and chkuser; inser makes its own local
        /// DBConnection instances in both branches.
        /// </summary>
        DBConnection cn = new DBConnection();
        public REGISTERPAGE()
        {
            InitializeComponent();

        }



        /// <summary>
        /// A null Text is turned into "" before trimming, so null, empty and all-space ids all stop
        /// here with an alert before any database work.
        /// </summary>
        private async void btnlog_Clicked(object sender, EventArgs e)
        {
            if((USERID.Text ?? "").Trim()=="")
            {
                await DisplayAlert("Message", "insert Userid ", "Ok");
                return;
            }
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....");
            await inser();
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }
        public async Task inser()
        {
            try
            {
                // Lowercasing the entry means any casing of the fixed id takes this branch, which
                // skips the chkuser duplicate check.
                if (USERID.Text.ToLower() == "test-account-placeholder")
                {
                    System.Net.NetworkInformation.Ping r = new System.Net.NetworkInformation.Ping();


                    // The ping reply is not read. An exception thrown by Send is shown by the
                    // outer catch, and no insert is made.
                    r.Send(Service.CommonClass.registerserver);

                    DBConnection cn = new DBConnection();

                    {
                        SqlCommand cmd = new SqlCommand("[UserMaster_SP]", cn.con);
                        cmd.CommandType = CommandType.StoredProcedure;



                        // Same "ICUST" flag and fixed mobile/email values as INSERTUSER, but here
                        // the SetData result is not checked.
                        cmd.Parameters.AddWithValue("@qryflg", "ICUST");


                        cmd.Parameters.AddWithValue("@UserId", "test-account-placeholder");
                        cmd.Parameters.AddWithValue("@UserName", "test-account-placeholder");
                        cmd.Parameters.AddWithValue("@Password", "test-account-placeholder");
                        cmd.Parameters.AddWithValue("@Address", "test-account-placeholder");


                        cmd.Parameters.AddWithValue("@Mobile", "0");
                        cmd.Parameters.AddWithValue("@Email", "");


                        cn.SetData(cmd);




                        // The Android ID is read from secure settings; a null value is sent as an
                        // empty string.
                        string ani = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);


                        // Unlike the general path, this row sets token '0', status 'A' and
                        // authority 'Yes' inline.
                        SqlCommand cmd1 = new SqlCommand("insert into newdeviceacess(deviceid,userid,Cname,tokens,status,authority)values(@deviceid, 'test-account-placeholder','test-account-placeholder','0','A','Yes')", cn.con);
                        cmd1.Parameters.AddWithValue("@deviceid", ani ?? "");




                        cn.SetData(cmd1);




                        // Returning right after the page swap means the general block below runs
                        // only for ids other than the fixed one.
                        Application.Current.MainPage = new AppShell("test-account-placeholder");
                        Application.Current.MainPage = new AppShell("test-account-placeholder");

                        return;

                    }

                }

                {
                    // The null-conditional lets a null table from chkuser (its catch path) give
                    // null > 0, which is false, so creation goes ahead as if the id were free.
                    if (chkuser(USERID.Text)?.Rows.Count > 0)
                    {
                        await DisplayAlert("Message", "Try Diffrent Userid ", "Ok");
                        USERID.Text = "";
                        return;
                    }
                    else if (INSERTUSER(USERID.Text, USERID.Text, USERID.Text, "mumbai", "0", "0", "0") == 0)
                    {
                        // INSERTUSER gives 0 both when SetData reports 0 and when it throws.
                        await DisplayAlert("Message", "USER NOT CREATED TRY AGAIN", "Ok");
                        return;
                    }


                    string ani = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);



                    try
                    {
                        // The Properties indexer throws if "Fcmtocken" was never stored. The inner
                        // catch then shows the message, while the user row from INSERTUSER stays
                        // in place.
                        String Fcmtocken = (Application.Current.Properties["Fcmtocken"].ToString());
                        DBConnection cn = new DBConnection();
                        SqlCommand cmd1 = new SqlCommand("insert into newdeviceacess(deviceid,userid,Cname,tokens)values(@deviceid, @userid, @cname, @tokens)", cn.con);
                        cmd1.Parameters.AddWithValue("@deviceid", ani ?? "");
                        cmd1.Parameters.AddWithValue("@userid", USERID.Text);
                        cmd1.Parameters.AddWithValue("@cname", USERID.Text);
                        cmd1.Parameters.AddWithValue("@tokens", Fcmtocken);




                        // A count of 0 from SetData is treated as a failed insert.
                        if (cn.SetData(cmd1) == 0)
                        {
                            await DisplayAlert("Message", "USER NOT CREATED TRY AGAIN", "Ok");
                            return;
                        }
                        await DisplayAlert("Message", "USER CREATED WAIT FOR APPROVAL \n userid" + USERID.Text + "\n passWord" + PASSWORD.Text, "Ok");
                        // The app process ends once the alert is dismissed, so nothing after this
                        // runs.
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception EX)
                    {
                        await DisplayAlert("Message", EX.Message, "ok");
                    }

                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Message", ex.Message, "Ok");


            }
        }


        /// <summary>
        /// Sends the "ICUST" flag with the user id in the id, name, password and address slots,
        /// mobile "0" and an empty email. It returns SetData's result, or 0 on any exception.
        /// </summary>
        public int INSERTUSER(string USERID, string username, string PASSWORD, string ADDRESS, string MOBILE, string EMAIL, string pin)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("[UserMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@qryflg", "ICUST");


                cmd.Parameters.AddWithValue("@UserId", USERID);
                cmd.Parameters.AddWithValue("@UserName", USERID);
                cmd.Parameters.AddWithValue("@Password", USERID);
                cmd.Parameters.AddWithValue("@Address", USERID);


                cmd.Parameters.AddWithValue("@Mobile", "0");
                cmd.Parameters.AddWithValue("@Email", "");


                return cn.SetData(cmd);
            }
            catch (Exception ex)
            {


                return 0;
            }
        }

        /// <summary>
        /// Calls the procedure with the "chkuser" flag and the id, and returns GetData's table. It
        /// returns null on any exception, which inser treats as no existing user.
        /// </summary>
        public DataTable chkuser(string USERID)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("[UserMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;


                cmd.Parameters.AddWithValue("@qryflg", "chkuser");


                cmd.Parameters.AddWithValue("@UserId", USERID);


                return cn.GetData(cmd);
            }
            catch
            {


                return null;
            }
        }


    }
}
