/*
 * A manager's work-assignment page. On load, two pickers are filled from the customer stored
 * procedure: one with employees and one with work items. The user can add one employee/work pair
 * to a list, take or pick photos, and record a short voice note into a WAV buffer. Two of the
 * photo buttons save their image to the current record straight away. The submit handler sends the
 * main photo, the form fields and the pair, choosing the query flag by whether audio exists. It
 * then reads back the highest matching cid, writes one comments row per list entry, and resets the
 * app shell. Helpers for reading device tokens and keys and for posting a push notification sit
 * alongside.
 */
using Newtonsoft.Json;
using MILEVAN.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using Plugin.LatestVersion;
using Plugin.Connectivity;
using Acr.UserDialogs;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using Plugin.AudioRecorder;
using System.Diagnostics;

namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class vehicleCaptureworkmanager : ContentPage
    {
        /// <summary>
        /// Configured in the constructor to stop by itself after 15 seconds in total. It also stops
        /// after 2 seconds of silence, but only when the silence switch is on at the moment
        /// recording starts.
        /// </summary>
        AudioRecorderService recorder;
        /// <summary>
        /// Plays back the last recording. Its FinishedPlaying event re-enables the Record and Play
        /// buttons that PlayAudio disables.
        /// </summary>
        AudioPlayer player;
        byte[] buffer;
        /// <summary>
        /// Backing list for the employee picker, filled once in the constructor from column 0 of
        /// the "getalllistmanager" result.
        /// </summary>
        ObservableCollection<cnames> studentList = new ObservableCollection<cnames>();
        /// <summary>
        /// Backing list for the work picker, filled once in the constructor from column 0 of the
        /// "getalllistWRK" result.
        /// </summary>
        ObservableCollection<EMPWORK> studentListWRK = new ObservableCollection<EMPWORK>();
        /// <summary>
        /// Employee/work pairs chosen by the user. Buttonemp_Clicked keeps this list at one entry
        /// at most, and submit turns it into a DataTable.
        /// </summary>
        ObservableCollection<LISTBELOW> LISTBELOWS = new ObservableCollection<LISTBELOW>();
        DBConnection cn = new DBConnection();
        string filename = "";

        public vehicleCaptureworkmanager()
        {
            InitializeComponent();
            // Recording settings live on the service itself. RecordAudio only switches
            // StopRecordingOnSilence before each start.
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15),
                AudioSilenceTimeout = TimeSpan.FromSeconds(2)
            };
            player = new AudioPlayer();
            player.FinishedPlaying += Player_FinishedPlaying;
            // Both lookups run synchronously in the constructor, so the page is not shown until
            // both queries return. Only the first column of each row is used.
            DataTable dt = AddSalesTransaction();
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    studentList.Add(new cnames { Cname = dt.Rows[i][0].ToString() });
                }
            }
            PICK.ItemsSource = studentList;
            dt = AddSalesTransactionWRK();
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    studentListWRK.Add(new EMPWORK { Cname = dt.Rows[i][0].ToString() });
                }
            }
            PICKWORK.ItemsSource = studentListWRK;

        }

        /// <summary>
        /// Runs the stored procedure with the "getalllistmanager" flag and returns the rows through
        /// the shared DBConnection. The constructor reads column 0 of each row as an employee name.
        /// </summary>
        public DataTable AddSalesTransaction()
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getalllistmanager");
            return cn.GetData(cmd);
        }
        /// <summary>
        /// Same as AddSalesTransaction but with the "getalllistWRK" flag. Its column 0 fills the
        /// work picker.
        /// </summary>
        public DataTable AddSalesTransactionWRK()
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getalllistWRK");
            return cn.GetData(cmd);
        }
        /// <summary>
        /// Looks up a record by the trimmed id with the "getdataOUT" flag. Columns 0, 1 and 2 of
        /// the first row are read as file names for the vehicle, front and rear images. An empty
        /// value leaves that image unchanged. The method assumes at least one row with three
        /// columns comes back and always returns "0".
        /// </summary>
        public String getcaptureddataold(String asa)
        {
            System.Data.DataTable d;
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getdataOUT");
            cmd.Parameters.AddWithValue("@cid", asa.ToString().Trim());
            d = cn.GetData(cmd);
            if (d.Rows[0][0].ToString() != "")
            {
                vehimage.Source = "HTTPS://media.example/crmfollowup/"+d.Rows[0][0].ToString();
            }
            if (d.Rows[0][1].ToString() != "")
            {
                FROimage.Source = "HTTPS://media.example/crmfollowup/" + d.Rows[0][1].ToString();
            }
            if (d.Rows[0][2].ToString() != "")
            {
                REAimage.Source = "HTTPS://media.example/crmfollowup/" + d.Rows[0][2].ToString();
            }
            return "0";
        }

        /// <summary>
        /// Adds the selected employee and work as one pair. The employee is checked first, then the
        /// work, and then the one-entry limit, so the first failing rule is the toast the user
        /// sees.
        /// </summary>
        private void Buttonemp_Clicked(object sender, EventArgs e)
        {
            if (((Models.cnames)PICK.SelectedItem) == null)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "PICK atleast one EMPLOYEE", Android.Widget.ToastLength.Long).Show();
                return;
            }

            if (((Models.EMPWORK)PICKWORK.SelectedItem) == null)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "PICK atleast one WORK", Android.Widget.ToastLength.Long).Show();
                return;
            }

            // At most one pair may exist. To change it, the user must clear the list with
            // ButtonempCLR_Clicked first.
            if (LISTBELOWS.Count == 1)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "ONLY ONE MANAGER IS ALLOWED", Android.Widget.ToastLength.Long).Show();
                return;
            }

            String employeename = ((Models.cnames)PICK.SelectedItem).Cname;
            String employeenameWORK = ((Models.EMPWORK)PICKWORK.SelectedItem).Cname;
            LISTBELOWS.Add(new LISTBELOW { employeename = employeename, employeenameWORK = employeenameWORK });
            // Reassigning the same ObservableCollection is harmless. The collection already raises
            // change events for the list view.
            listView.ItemsSource = LISTBELOWS;
        }

        private void ButtonempCLR_Clicked(object sender, EventArgs e)
        {
            // Empties the pair list so a new employee/work pair can be added. Existing photos and
            // the audio buffer are kept.
            LISTBELOWS.Clear();
            listView.ItemsSource = LISTBELOWS;
        }

        /// <summary>
        /// Picks a gallery photo for the main vehicle image, scaled to at most 2000 pixels at
        /// compression quality 40. Nothing is saved to the database here. The bytes and the path
        /// wait in imageArray and filename until submit.
        /// </summary>
        private async void Buttonupload_Clicked(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsPickPhotoSupported && !CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }
            if (true)
            {
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35
                });
                if (file == null)
                {
                    return;
                }
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (Stream stream = file.GetStream()) stream.CopyTo(memStream);
                    // The bytes are copied out once here. The preview below reopens the file
                    // through its own stream factory, so it does not depend on this consumed
                    // stream.
                    imageArray = memStream.ToArray();
                }
                // Overwrites the generated name from above with the device path of the picked
                // file. That path is what submit stores as @imgData16PATH.
                filename = file.Path;
                if (filename == null)
                {
                    return;
                }

                // ImageSource.FromStream calls the lambda whenever it needs the data, so each load
                // gets a fresh stream from the media file.
                vehimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
            }

        }
        byte[] imageArray;

        /// <summary>
        /// Takes a rear-camera photo for the main vehicle image and saves it to the album under
        /// "Images". The photo is named with the GUID plus the day in dd-MMM-yy form, followed by
        /// .JPEG. Unlike the gallery variant, filename keeps this generated name rather than the
        /// file path.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            // Both the camera and photo capture must be available. If either is missing, the alert
            // is shown and nothing changes.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }
            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                SaveToAlbum = true,
                Directory = "Images",
                Name = filename,
                CompressionQuality = 40,
                CustomPhotoSize = 35,
                PhotoSize = PhotoSize.Small,
                MaxWidthHeight = 2000,
                DefaultCamera = CameraDevice.Rear
            }).ConfigureAwait(true); 
            // A cancelled capture returns a null file. In that case imageArray and the preview
            // keep their previous values.
            if (filename == null || file == null)
            {
                return;
            }

            using (MemoryStream memStream = new MemoryStream())
            {
                using (Stream stream = file.GetStream()) stream.CopyTo(memStream);
                imageArray = memStream.ToArray();
            } 
            vehimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
        }

        private async void radios_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
           
        }

        async private void Button_Clicked_1(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            // Assigns the page-level filename field. The path sent below comes from the local
            // variable declared inside the block.
            filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsPickPhotoSupported && !CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }
            {
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35
                });
                if (file == null)
                {
                    return;
                }
                String filename;
                filename = file.Path;
                if (filename == null)
                {
                    return;
                }

                byte[] img = default(byte[]);
                using (var memoryStream = new MemoryStream())
                {
                    using (Stream stream = file.GetStream()) stream.CopyTo(memoryStream);
                    img = memoryStream.ToArray();
                }
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata17");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData17", img);
                cmd.Parameters.AddWithValue("@imgData17PATH", filename);
                // Synchronous save. The preview is only updated after this call returns.
                cn.SetData(cmd);
                FROimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });


            }
        }

        /// <summary>
        /// Camera counterpart for the rear image. The photo is written at once with the
        /// "updatedata18" flag, keyed on the current vehicleid.Text, and then shown in REAimage.
        /// </summary>
        async private void Button_Clicked_2(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            // This local name is used only for the album file. Unlike Button_Clicked, this method
            // leaves the page-level filename field untouched.
            String filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }
            {
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = filename,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Rear
                }).ConfigureAwait(true); 
                if (file == null)
                {
                    return;
                }
                // The stored path is the device path of the saved photo, not the generated name
                // passed to the camera.
                filename = file.Path;
                if (filename == null)
                {
                    return;
                }
                byte[] img = default(byte[]);
                using (var memoryStream = new MemoryStream())
                {
                    using (Stream stream = file.GetStream()) stream.CopyTo(memoryStream);
                    img = memoryStream.ToArray();
                }
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata18");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData18", img);
                 
                cmd.Parameters.AddWithValue("@imgData18PATH", filename);
                cn.SetData(cmd);
                REAimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });


            }
        }
       
        /// <summary>
        /// Builds a DataTable with one column per public property of LISTBELOW, named after the
        /// property. Nullable property types are unwrapped to their underlying type. Each item
        /// becomes one row, with values taken by reflection in the same property order. Submit
        /// reads columns 0 and 1 by position, so it relies on the order GetProperties returns.
        /// </summary>
        private DataTable CreateDataTable(IList<LISTBELOW> item)
        {
            PropertyInfo[] properties = typeof(LISTBELOW).GetProperties();
            DataTable ret = new DataTable();
            foreach (var property in properties)
                ret.Columns.Add(new DataColumn(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
            foreach (var eachitem in item)
            {
                object[] values = new object[properties.Length];
                for (int i = 0; i < properties.Length; i++)
                {
                    values[i] = properties[i].GetValue(eachitem);
                }
                ret.Rows.Add(values);
            }

            return ret;
        }

        /// <summary>
        /// Submit handler. Only a Text that was never set counts as missing, so an entry typed into
        /// and then cleared to an empty string passes the first two checks.
        /// </summary>
        private void Button_Clicked_15(object sender, EventArgs e)
        {
            if (txtnameofconfirm.Text == null)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "INSERT MAIN SUBJECT", Android.Widget.ToastLength.Long).Show();
                return;
            }
            if (txtpaymentby.Text == null)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "INSERT COMMENT", Android.Widget.ToastLength.Long).Show();
                return;
            }
            if (LISTBELOWS.Count == 0)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "PICK atleast one EMPLOYEE", Android.Widget.ToastLength.Long).Show();
                return;
            }

            // The loading overlay is hidden at both exits below: on a failed save and after the
            // comment inserts.
            UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....", MaskType.Black);
            DataTable dataTable = CreateDataTable(LISTBELOWS);
            // The pair list holds at most one entry, so row 0 is the single chosen employee and
            // work item.
            string employeename = dataTable.Rows[0][0].ToString();
            string employeenameWORK = dataTable.Rows[0][1].ToString();
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;

            // The flag depends only on whether a recording exists. With audio, the WAV bytes go in
            // @imgData17, the same parameter name the front-photo handler uses for its image.
            if (buffer == null)
            {
                cmd.Parameters.AddWithValue("@qryflg", "updateonoutMANAGER");
            }
            else
            {
                cmd.Parameters.AddWithValue("@qryflg", "updateonoutrecoMANAGER");
                cmd.Parameters.AddWithValue("@imgData17", buffer);
            }

            cmd.Parameters.AddWithValue("@out_date", datetimes.Text);
            cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
            cmd.Parameters.AddWithValue("@CONFARMATION", txtnameofconfirm.Text);
            cmd.Parameters.AddWithValue("@RECIVED_PERSON", txtreceivedperson.Text);
            cmd.Parameters.AddWithValue("@ID_PROOF", txtIdproof.Text);
            // The employee name goes into the yard-person parameter and the work item into
            // @IN_TIME, as the stored procedure's parameter names require.
            cmd.Parameters.AddWithValue("@Release_by_yardperson", employeename);
            cmd.Parameters.AddWithValue("@IN_TIME", employeenameWORK);
            cmd.Parameters.AddWithValue("@PAYMENT_BY", txtpaymentby.Text);
            cmd.Parameters.AddWithValue("@imgData16", imageArray);
            cmd.Parameters.AddWithValue("@imgData16PATH", filename);
            // A zero return from SetData is treated as a failed save. The handler stops before any
            // comment rows are written.
            if (cn.SetData(cmd) == 0)
            {
                UserDialogs.Instance.HideLoading();
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Not saved. Try again", Android.Widget.ToastLength.Long).Show();
                return;
            }

            System.Data.DataTable d = new System.Data.DataTable();
            // Recovers the cid to use for the comment rows. This is the largest cid, converted to
            // bigint, among records with the same subject and employee.
            using (SqlConnection conn = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                String query = "select max(convert(bigint,cid)) from customermaster where CONFARMATION=@CONFARMATION and Release_by_yardperson=@Release_by_yardperson";
                SqlCommand mycmd = new SqlCommand(query, conn);
                mycmd.CommandTimeout = 30;
                try
                {
                    SqlDataAdapter da = new SqlDataAdapter(query, conn);
                    da.SelectCommand.Parameters.AddWithValue("@CONFARMATION", txtnameofconfirm.Text);
                    da.SelectCommand.Parameters.AddWithValue("@Release_by_yardperson", employeename);
                    d.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    mycmd.CommandTimeout = 30;
                    // The adapter runs on the same connection, opened here before Fill. A failure
                    // only shows a toast and leaves d empty, which skips the inserts.
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Open();
                    da.Fill(d);
                }
                catch (Exception arg)
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, arg.Message, Android.Widget.ToastLength.Long).Show();
                }
            }

            // MAX always returns exactly one row, even when nothing matches. In that case the
            // value is NULL, ToString gives an empty cid, and the inserts below still run with it.
            if (d.Rows.Count > 0)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    string cid = d.Rows[0][0].ToString();
                    // The recovered cid is written back into the id field, so any later action on
                    // this page uses it.
                    vehicleid.Text = cid; 
                    String s, work;
                    // Comment ids are numbered from 1 in list order, so the single pair gets id
                    // "1".
                    int x = i + 1;
                    s = dataTable.Rows[i][0].ToString();
                    work = dataTable.Rows[i][1].ToString();
                    String t = "05:30:00";
                    using (SqlConnection conn = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                    {

                        // Each insert opens its own connection. The literal t is appended to the
                        // SQL text and added to getdate() for xtr1. The employee, comment and work
                        // values travel as parameters, and the roles column is fixed to 'MANAGER'.
                        SqlCommand mycmd = new SqlCommand("INSERT INTO  commentstbl (CID,id,EMPLOYEENAME,comments,xtr1,xtr2,xtr3,in_time,roles) VALUES (@cid,@id,@employeename,@comments,getdate()+'" + t + "','0','0',@in_time,'MANAGER')", conn);
                        mycmd.Parameters.AddWithValue("@cid", cid);
                        mycmd.Parameters.AddWithValue("@id", x.ToString());
                        mycmd.Parameters.AddWithValue("@employeename", s);
                        mycmd.Parameters.AddWithValue("@comments", txtpaymentby.Text);
                        mycmd.Parameters.AddWithValue("@in_time", work);
                        mycmd.CommandTimeout = 30;
                        try
                        {
                            if (conn.State == ConnectionState.Closed) conn.Open();
                            mycmd.ExecuteNonQuery();
                            conn.Close();
                        }
                        catch (Exception arg)
                        {
                            // A failed insert shows the error and moves on to the next entry. Rows
                            // already inserted are kept.
                            Android.Widget.Toast.MakeText(Android.App.Application.Context, arg.Message, Android.Widget.ToastLength.Long).Show();
                        }
                    }
                }
            }
            UserDialogs.Instance.HideLoading();
            // Replacing MainPage drops this page and its navigation stack, so no state from this
            // page survives.
            Application.Current.MainPage = new AppShell(App.UserName);
        }

        /// <summary>
        /// Set from the exit dialog's answer. It only becomes true just before the process is
        /// killed.
        /// </summary>
        bool bExit;
        /// <summary>
        /// Returning true consumes the back press. The dialog is posted to the main thread because
        /// this override must return synchronously and cannot await. Answering No leaves bExit
        /// false, so the next back press asks again.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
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
                return false;

            return true;
        }

        /// <summary>
        /// Returns the non-'0' token values stored for the given cname; a null name is sent as an
        /// empty string. Any connection or query exception is swallowed and yields an empty table,
        /// which callers cannot tell apart from no matching rows.
        /// </summary>
        public DataTable gettc(String a)
        {
            DataTable d = new System.Data.DataTable();
            using (SqlConnection conn = new SqlConnection("Data Source=203.0.113.11; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                String query = "select tokens from newdeviceacess  WHERE tokens!='0' and cname=@cname ";
                SqlCommand mycmd = new SqlCommand(query, conn);
                mycmd.Parameters.AddWithValue("@cname", a ?? "");
                SqlDataAdapter da = new SqlDataAdapter(mycmd);
                d.Locale = System.Globalization.CultureInfo.InvariantCulture;
                mycmd.CommandTimeout = 30;

                try
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    da.Fill(d);
                    conn.Close();
                }
                catch (Exception arg)
                {

                }
            }
            return d;
        }

        /// <summary>
        /// Reads every row of the KEYs column. Errors are swallowed the same way as in gettc,
        /// giving an empty table.
        /// </summary>
        public DataTable gettKEY()
        {
            DataTable d = new System.Data.DataTable();
            using (SqlConnection conn = new SqlConnection("Data Source=203.0.113.11; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                String query = "select KEYs from KEYacess";
                SqlCommand mycmd = new SqlCommand(query, conn);
                SqlDataAdapter da = new SqlDataAdapter(mycmd);
                d.Locale = System.Globalization.CultureInfo.InvariantCulture;
                mycmd.CommandTimeout = 30;

                try
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    da.Fill(d);
                    conn.Close();
                }
                catch (Exception arg)
                {

                }
            }
            return d;
        }

        /// <summary>
        /// Builds a notification addressed to the single given token. The title is the subject
        /// field and the body is the comment field, and all four data keys are empty strings. Any
        /// exception while building or sending is ignored.
        /// </summary>
        public void sendnotify(String tokens, String key)
        {
            try
            {
                string deviceToken = tokens;
                FCMBody fcmBody = new FCMBody();
                FCMNotification notification = new FCMNotification();
                notification.title = txtnameofconfirm.Text;
                notification.body = txtpaymentby.Text;
                FCMData data = new FCMData();
                data.key1 = "";
                data.key2 = "";
                data.key3 = "";
                data.key4 = "";
                string[] ss = new string[] { deviceToken };
                fcmBody.registration_ids = ss;
                fcmBody.notification = notification;
                fcmBody.data = data;
                SendNotification(fcmBody, key);
            }
            catch (Exception arg)
            { }
        }

        /// <summary>
        /// Serializes the body with Json.NET and attaches the key as a Bearer Authorization header.
        /// It then posts the JSON to the messaging endpoint. The result is false only if building
        /// or starting the request throws.
        /// </summary>
        public bool SendNotification(FCMBody fcmBody, String key)
        {
            try
            {
                var jsonBody = JsonConvert.SerializeObject(fcmBody);
                var httpClient = new HttpClient();
                var fmcKey = $"{"Bearer " + key}";
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", fmcKey);

                var httpContent = new StringContent(jsonBody);
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var apiUrl = "https://fcm.googleapis.com/V1/projects/<firebase-project-id>/messages:send";
                httpClient.PostAsync(apiUrl, httpContent);


                return true;
            }
            catch (TaskCanceledException tce)
            {

                return false;

            }
            catch (Exception arg)
            {
                return false;
            }
        }
        /// <summary>
        /// Each tap runs RecordAudio, which starts a recording when idle and stops the current one
        /// otherwise.
        /// </summary>
        private async void Record_Clicked(object sender, EventArgs e)
        {
            await RecordAudio();
        }

        /// <summary>
        /// While a recording is running, the first call stays suspended on audioRecordTask. A
        /// second tap takes the stop branch, and the first call then resumes and restores the
        /// button labels. Whichever calls reach the read-back step afterwards fill buffer from the
        /// finished audio file.
        /// </summary>
        async Task RecordAudio()
        {
            try
            {
                if (!recorder.IsRecording)
                {
                    // The silence switch is read only at start. Toggling it mid-recording has no
                    // effect on that recording.
                    recorder.StopRecordingOnSilence = TimeoutSwitch.IsToggled;
                    RecordButton.IsEnabled = false;
                    PlayButton.IsEnabled = false;

                    // StartRecording gives back a second task that completes when recording ends
                    // by timeout, silence or the stop branch. That is why the button is relabelled
                    // before this task is awaited.
                    var audioRecordTask = await recorder.StartRecording();
                    RecordButton.Text = "Stop Recording";
                    RecordButton.IsEnabled = true;

                    await audioRecordTask;
                    RecordButton.Text = "Record";
                    PlayButton.IsEnabled = true;
                }
                else
                {
                    RecordButton.IsEnabled = false;
                    await recorder.StopRecording(true);
                    RecordButton.IsEnabled = true;
                }
                try
                {
                    
                    if(recorder != null)
                    {
                        using (var stream =recorder.GetAudioFileStream())
                        {
                            // An empty or missing file leaves buffer with its previous value. An
                            // earlier recording would then still be sent on submit.
                            if (stream != null && stream.Length > 0)
                            {
                                using (var headerStream = new MemoryStream())
                                {
                                    await stream.CopyToAsync(headerStream);
                                    // WriteWavHeader writes at the stream's current position, so
                                    // the stream is rewound first to put the header at the start
                                    // of the copied audio. The header uses the recorder's channel
                                    // count, sample rate and bit depth, with -1 as the length
                                    // argument.
                                    headerStream.Seek(0, SeekOrigin.Begin); //set the seek back to zero
                                    AudioFunctions.WriteWavHeader(headerStream, recorder.AudioStreamDetails.ChannelCount, recorder.AudioStreamDetails.SampleRate, recorder.AudioStreamDetails.BitsPerSample, -1);
                                    buffer = headerStream.ToArray();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Read-back failures are only logged. The recording itself has already
                    // finished at this point.
                    Console.WriteLine("ERROR " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void Play_Clicked(object sender, EventArgs e) => PlayAudio();

        /// <summary>
        /// Plays the recorder's last audio file, if any. Both buttons stay disabled until
        /// Player_FinishedPlaying re-enables them. A null path, meaning nothing has been recorded,
        /// does nothing.
        /// </summary>
        void PlayAudio()
        {
            try
            {
                var filePath = recorder.GetAudioFilePath();
                if (filePath != null)
                {
                    PlayButton.IsEnabled = false;
                    RecordButton.IsEnabled = false;
                    player.Play(filePath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Raised by the player when playback ends. Re-enables the buttons PlayAudio disabled.
        /// </summary>
        private void Player_FinishedPlaying(object sender, EventArgs e)
        {
            PlayButton.IsEnabled = true;
            RecordButton.IsEnabled = true;
        }
    }
}
