/*
 * Loads one vehicle record, identified by the id passed to the constructor, and lets the user
 * attach photos, a video, a voice recording and a text comment to it. At creation the page runs
 * the CustomerMaster_SP stored procedure and shows the stored image, and it plays any stored audio
 * at once. The front and rear photo buttons and the video button write to the database
 * immediately. The main photo is kept in imageArray and filename, and the recording is kept in
 * buffer, until the save handler sends them in one stored-procedure call. The save handler then
 * runs a chain of direct SQL statements on commentstbl and customermaster, requests a notification
 * page and replaces the main page, so photos and audio must be captured before saving if they are
 * to be included.
 */
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Plugin.Media;
using System.Data;
using Acr.UserDialogs;
using MILEVAN.Models;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using Plugin.AudioRecorder;
using System.Threading.Tasks;
namespace MILEVAN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class vehicleCaptureworkComment : ContentPage
    {
        /// <summary>
        /// Configured in the constructor to stop after 15 seconds in total. It also stops after 2
        /// seconds of silence when StopRecordingOnSilence is turned on, which RecordAudio sets from
        /// TimeoutSwitch.
        /// </summary>
        AudioRecorderService recorder;
        /// <summary>
        /// Plays both the audio stored in the database and fresh recordings; its FinishedPlaying
        /// event re-enables the record and play buttons.
        /// </summary>
        AudioPlayer player;
        /// <summary>
        /// Bytes of the main photo taken by Button_Clicked. It stays null until a photo is taken,
        /// and a non-null value switches Button_Clicked_15 to a query flag that also saves the
        /// image.
        /// </summary>
        byte[] imageArray;
        /// <summary>
        /// Set from the exit confirmation in OnBackButtonPressed; while it is true that method
        /// returns false without asking again.
        /// </summary>
        bool bExit;
        byte[] buffer;
        ObservableCollection<cnames> studentList = new ObservableCollection<cnames>();
        /// <summary>
        /// Backs listView. Buttonemp_Clicked appends employee names to it and ButtonempCLR_Clicked
        /// empties it.
        /// </summary>
        ObservableCollection<LISTBELOW> LISTBELOWS = new ObservableCollection<LISTBELOW>();
        /// <summary>
        /// Shared helper whose con, GetData and SetData are used by every CustomerMaster_SP call on
        /// this page.
        /// </summary>
        DBConnection cn = new DBConnection();
        /// <summary>
        /// x, z and y are filled during save: x holds the lowest open comment id before the update,
        /// z the lowest open id after it, and y the employee name on row z.
        /// </summary>
        string x = "";
        string z = "";
        string y = "";
        string filename = "";
        public vehicleCaptureworkComment(string idsfrom)
        {
            InitializeComponent();
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15),
                AudioSilenceTimeout = TimeSpan.FromSeconds(2)
            };

            player = new AudioPlayer();
            player.FinishedPlaying += Player_FinishedPlaying;

            vehicleid.Text = idsfrom;

            // Loads the vehicle row before the page is shown; the fields below stay empty when no
            // row comes back.
            DataTable dt = AddSalesTransaction(vehicleid.Text);

            if (dt != null && dt.Rows.Count > 0)
            {
                // The CONFARMATION column also serves later as the notification title in
                // sendnotify.
                txtnameofconfirm.Text = dt.Rows[0]["CONFARMATION"].ToString();
                // txtpaymentby is the comment box, and Button_Clicked_15 refuses to save while it
                // is empty.
                txtpaymentby.Text = "";

                // The in_time value shown here is sent back unchanged as @RECIVED_PERSON when the
                // comment is saved.
                txtreceivedperson.Text = dt.Rows[0]["in_time"].ToString();

                // A DBNull column turns into an empty string through ToString, so this check skips
                // null columns before the byte[] cast.
                if (dt.Rows[0]["imgdata16"].ToString() != "")
                {
                    byte[] imageAsBytes = (byte[])dt.Rows[0]["imgdata16"];
                    // The factory builds a new MemoryStream over the same bytes each time the
                    // image source asks for a stream.
                    vehimage.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                }

                if (dt.Rows[0]["imgdata17"].ToString() != "")
                {
                    byte[] audioBytes = (byte[])dt.Rows[0]["imgdata17"];
                    // The player takes a file path, so the stored audio is written to a fixed file
                    // in MyDocuments, replacing whatever was there before.
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "piousnotification.wav");
                    File.WriteAllBytes(path, audioBytes);
                    File.ReadAllBytes(path);


                    // Starts playback as soon as the page is built; Player_FinishedPlaying runs
                    // when it ends.
                    player.Play(path);

                }
            }

        }

        /// <summary>
        /// Runs CustomerMaster_SP with the flag "subdetails" for one vehicle id. The constructor
        /// and RecordButtononce_Clicked read the columns CONFARMATION, in_time, imgdata16 and
        /// imgdata17 from the first row.
        /// </summary>
        public DataTable AddSalesTransaction(string idss)
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@qryflg", "subdetails");

            cmd.Parameters.AddWithValue("@cid", idss);


            return cn.GetData(cmd);
        }

        /// <summary>
        /// Runs the "getdataOUT" flag and treats the first three columns of the first row as
        /// relative paths under a fixed base address, one each for the main, front and rear images.
        /// It expects at least one row and always returns "0".
        /// </summary>
        public string getcaptureddataold(string asa)
        {

            DataTable dt;

            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@qryflg", "getdataOUT");

            cmd.Parameters.AddWithValue("@cid", asa.ToString().Trim());

            dt = cn.GetData(cmd);

            if (dt.Rows[0][0].ToString() != "")
            {
                // An empty column leaves the image unchanged. The combined string is converted
                // implicitly into an image source for that address.
                vehimage.Source = "HTTPS://crm.example/crmfollowup/" + dt.Rows[0][0]?.ToString();
            }

            if (dt.Rows[0][1].ToString() != "")
            {
                FROimage.Source = "HTTPS://crm.example/crmfollowup/" + dt.Rows[0][1]?.ToString();
            }
            if (dt.Rows[0][2].ToString() != "")
            {
                REAimage.Source = "HTTPS://crm.example/crmfollowup/" + dt.Rows[0][2]?.ToString();
            }


            return "0";

        }

        /// <summary>
        /// Adds the name of the employee chosen in PICK to the list below the picker. The same name
        /// can be added more than once.
        /// </summary>
        private void Buttonemp_Clicked(object sender, EventArgs e)
        {
            if (PICK.SelectedItem == null)
            {
                // The message is shown with the Android Toast API directly, so this handler
                // depends on the Android platform.
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "PICK atleast one EMPLOYEE", Android.Widget.ToastLength.Long).Show();
                return;
            }
            string employeeName = ((cnames)PICK.SelectedItem).Cname;
            LISTBELOWS.Add(new LISTBELOW { employeename = employeeName });
            // Assigns the same collection again; ObservableCollection changes would also reach the
            // list without this.
            listView.ItemsSource = LISTBELOWS;
        }
        /// <summary>
        /// Empties the employee list. Nothing is written to the database here.
        /// </summary>
        private void ButtonempCLR_Clicked(object sender, EventArgs e)
        {
            LISTBELOWS.Clear();
            listView.ItemsSource = LISTBELOWS;
        }

        /// <summary>
        /// Takes the main vehicle photo but saves nothing. The bytes and the name wait in
        /// imageArray and filename until Button_Clicked_15 sends them.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            // The name is a GUID followed directly by the current day, abbreviated month and
            // two-digit year, with .JPEG added. It is stored in the field, so it is the name the
            // save handler sends.
            filename = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }
            else
            {

                // Small photo size and compression quality 40 keep the bytes held in memory and
                // sent to the database small; the photo is also saved to the device album.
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

                // A cancelled capture returns a null file, which leaves any earlier imageArray and
                // its preview in place.
                if (filename != null && file != null)
                {
                    using (var memoryStream = new MemoryStream())
                    {

                        // Copies the whole photo into memory so the save handler can send it as a
                        // byte array.
                        file.GetStream().CopyTo(memoryStream);
                        imageArray = memoryStream.ToArray();
                    }

                    // The preview reopens the captured file each time it needs a stream, instead
                    // of reusing imageArray.
                    vehimage.Source = ImageSource.FromStream(() =>
                     {
                         return file.GetStream();
                     }
                    );
                }


            }

        }
        private async void radios_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            string filename = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }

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

            // Returns without a database write when the capture is cancelled.
            if (filename == null || file == null)
            {
                return;
            }

            byte[] imageAsBytes;
            using (var memoryStream = new MemoryStream())
            {
                file.GetStream().CopyTo(memoryStream);
                imageAsBytes = memoryStream.ToArray();

            }

            // Uses the shared connection and stored procedure; the result of SetData is not
            // checked here.
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "updatedata17");
            cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
            cmd.Parameters.AddWithValue("@imgData17", imageAsBytes);
            cmd.Parameters.AddWithValue("@imgData17PATH", filename);
            cn.SetData(cmd);
            FROimage.Source = ImageSource.FromStream(() =>
            {

                return file.GetStream();
            }
           );
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            string filename = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }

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

            // A cancelled capture ends the handler before any bytes are read.
            if (file == null)
            {
                return;
            }

            byte[] imageAsBytes;
            using (var memoryStream = new MemoryStream())
            {
                file.GetStream().CopyTo(memoryStream);
                imageAsBytes = memoryStream.ToArray();

            }

            if (filename != null)
            {

                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata18");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData18", imageAsBytes);
                cmd.Parameters.AddWithValue("@imgData18PATH", filename);
                cn.SetData(cmd);
                REAimage.Source = ImageSource.FromStream(() =>
                {

                    return file.GetStream();
                }
               );
            }
        }

        /// <summary>
        /// Builds a DataTable with one column per public property of LISTBELOW and one row per
        /// item, with values in property order. Nullable&lt;T&gt; properties become columns of type
        /// T, because DataColumn does not accept nullable types.
        /// </summary>
        private DataTable CreateDataTable(IList<LISTBELOW> item)
        {
            var props = typeof(LISTBELOW).GetProperties();
            var table = new DataTable();
            foreach (var prop in props)
            {
                table.Columns.Add(new DataColumn(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
            }

            foreach (var i in item)
            {
                var values = new object[props.Length];
                for (int j = 0; j < props.Length; j++)
                {
                    values[j] = props[j].GetValue(i);
                }
                table.Rows.Add(values);
            }
            return table;
        }

        /// <summary>
        /// Records a short video, saves its bytes at once with the flag "videodata20", and then
        /// points videoss at the local file.
        /// </summary>
        private async void Button_Clicked_V15(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            // The character class removes @, %, =, and the range from & to /, which includes + and
            // /. A 16-byte GUID gives 24 Base64 characters ending in "==", so at most 22 remain,
            // fewer when + or / appear.
            string fileid = Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[@%&-/+=]", "");
            string filename = string.Format("{0}.mp4", fileid + DateTime.Now.ToString("dd-MMM-yy"));

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
            {
                await DisplayAlert("Message", "Video Click is not Supported", "ok");
                return;
            }

            // Asks for about 6 seconds of low-quality video so the bytes sent in one parameter
            // stay small.
            var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
            {
                SaveToAlbum = true,
                DesiredLength = TimeSpan.FromSeconds(6),
                Directory = "Images",
                Name = filename,
                CompressionQuality = 40,
                Quality = VideoQuality.Low
            }).ConfigureAwait(true);

            if (file == null)
            {
                return;
            }

            // The path is kept in entVideoUrl, and both the file read and the preview below take
            // it back from that entry.
            entVideoUrl.Text = file.Path;
            byte[] videoBytes = File.ReadAllBytes(entVideoUrl.Text);

            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "videodata20");
            cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
            cmd.Parameters.AddWithValue("@videodata20", videoBytes);
            cmd.Parameters.AddWithValue("@videodata20PATH", filename);
            // A result of 0 is treated as a failed upload. The message is shown, but the preview
            // below is still set.
            if (cn.SetData(cmd) == 0)
            {
                await DisplayAlert("Message", "Video is not not Uploaded.. Try Again", "ok");
            }

            videoss.Source = entVideoUrl.Text;
        }

        /// <summary>
        /// Saves the comment. It first calls the stored procedure with a flag chosen from the
        /// captured photo and audio. It then closes the oldest open row in commentstbl, looks up
        /// the next open row, and copies its employee and time onto customermaster, or marks the
        /// vehicle OUTWARD when no open row remains. Finally it requests a notification page and
        /// returns to the shell.
        /// </summary>
        private async void Button_Clicked_15(object sender, EventArgs e)
        {
            // An empty comment stops the save before the loading dialog appears.
            if (string.IsNullOrEmpty(txtpaymentby.Text))
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "INSERT COMMENT", Android.Widget.ToastLength.Long).Show();
                return;
            }
            // Every return after this point hides the loading dialog first, so it is never left on
            // screen.
            UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....", MaskType.Black);
            string status = "";
            // The checkbox becomes "Y" or "N". It is stored as ID_PROOF and as the comment STATUS,
            // and it chooses between HOLD and INWARD for customermaster further down.
            if (txtIdproof.IsChecked)
            {
                status = "Y";
            }
            else
            {
                status = "N";
            }
            // The current local time, formatted in the device culture, is shown on screen and sent
            // as @out_date.
            datetimes.Text = System.DateTime.Now.ToString();
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            string qryflg = "";
            // The flag covers four cases: no photo and no audio gives updateonoutCOMMETS, photo
            // only gives ...COMMETSimg, audio only gives ...COMMETSRECO, and both give
            // ...COMMETSRECOWITHIMG.
            if (imageArray == null)
            {
                qryflg = "updateonoutCOMMETS";
            }
            else
            {
                qryflg = "updateonoutCOMMETSimg";
                cmd.Parameters.AddWithValue("@imgData16", imageArray);
                cmd.Parameters.AddWithValue("@imgData16PATH", filename);
            }

            if (buffer != null)
            {
                cmd.Parameters.AddWithValue("@imgData17", buffer);
                if (qryflg == "updateonoutCOMMETSimg")
                {
                    qryflg = "updateonoutCOMMETSRECOWITHIMG";
                }
                else
                {
                    qryflg = "updateonoutCOMMETSRECO";
                }
            }

            // The flag is added only after the optional image and audio parameters, because its
            // final value depends on both.
            cmd.Parameters.AddWithValue("@qryflg", qryflg);
            cmd.Parameters.AddWithValue("@out_date", datetimes.Text);

            cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
            cmd.Parameters.AddWithValue("@RECIVED_PERSON", txtreceivedperson.Text);
            cmd.Parameters.AddWithValue("@ID_PROOF", status);
            cmd.Parameters.AddWithValue("@PAYMENT_BY", txtpaymentby.Text);

            // SetData returning 0 counts as a failed save; the toast appears and none of the
            // direct SQL below runs.
            if (cn.SetData(cmd) == 0)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Comment is not Saved.. Try Again", Android.Widget.ToastLength.Long).Show();
                UserDialogs.Instance.HideLoading();
                return;
            }

            // dt receives the lowest open comment id, dt2 the lowest open id after the update, and
            // dt4 the employee name and in-time of that row.
            DataTable dt = new DataTable();
            DataTable dt2 = new DataTable();
            DataTable dt4 = new DataTable();




            // Each step below opens its own connection with an inline connection string instead of
            // using cn.
            using (SqlConnection con = new SqlConnection("Data Source=203.0.113.11;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {

                // The CONVERT to BIGINT makes MIN compare ids as numbers. For ids "9" and "10", a
                // text comparison would pick "10", while this picks 9.
                string query = "SELECT MIN(CONVERT(BIGINT,ID)) FROM commentstbl WHERE CID=@cid AND STATUS='N'";



                SqlCommand Commandsa = new SqlCommand(query, con);
                Commandsa.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                Commandsa.CommandTimeout = 30;

                try
                {

                    SqlDataAdapter da = new SqlDataAdapter(Commandsa);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    Commandsa.CommandTimeout = 30;
                    // A newly created connection is never open, so this check only matters if the
                    // code is reused on an open connection.
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                    con.Open();
                    da.Fill(dt);



                }
                catch (Exception ex)
                {
                    // On failure the user sees the exception message, and the method returns
                    // before any update and before leaving the page.
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                    UserDialogs.Instance.HideLoading();
                    return;
                }

            }
            // An aggregate without GROUP BY returns one row even when no comment matches. In that
            // case x becomes an empty string.
            if (dt.Rows.Count > 0)
            {
                x = dt.Rows[0][0].ToString();

                // Added to getdate() inside the SQL text, so SQL Server converts it to a datetime
                // and the stored xtr1 is the server time plus 5 hours 30 minutes.
                string time = "05:30:00";
                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.11;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                {

                    // Writes the comment text, the Y/N status and the shifted time into the oldest
                    // open comment row for this vehicle.
                    string query = "UPDATE commentstbl SET xtr1=getdate()+'" + time + "',comments=@comments,STATUS =@status WHERE CID = @cid AND ID =@id";



                    SqlCommand Commandsa = new SqlCommand(query, con);
                    Commandsa.Parameters.AddWithValue("@comments", txtpaymentby.Text);
                    Commandsa.Parameters.AddWithValue("@status", status);
                    Commandsa.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                    Commandsa.Parameters.AddWithValue("@id", x);
                    Commandsa.CommandTimeout = 30;

                    try
                    {
                        if (con.State == ConnectionState.Closed)
                            con.Open();
                        Commandsa.ExecuteNonQuery();

                        con.Close();

                    }
                    catch (Exception ex)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                }

                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.11;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                {

                    // Repeats the lowest-open-id query after the update. With status "Y" the row
                    // just updated is no longer open, so z moves to the next one; with "N" it
                    // stays open and z equals x.
                    string query = "SELECT MIN(CONVERT(BIGINT,ID)) FROM commentstbl WHERE CID=@cid AND STATUS='N'";

                    SqlCommand Commandsa = new SqlCommand(query, con);
                    Commandsa.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                    Commandsa.CommandTimeout = 30;

                    try
                    {

                        SqlDataAdapter da = new SqlDataAdapter(Commandsa);
                        dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                        Commandsa.CommandTimeout = 30;
                        if (con.State == ConnectionState.Open)
                        {
                            con.Close();
                        }
                        con.Open();
                        da.Fill(dt2);



                    }
                    catch (Exception ex)
                    {
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                }
                if (dt2.Rows.Count > 0)
                {

                    z = dt2.Rows[0][0].ToString();
                    using (SqlConnection con = new SqlConnection("Data Source=203.0.113.11;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                    {

                        // Reads the employee name and in-time of row z, which customermaster takes
                        // on next.
                        string query = "SELECT EMPLOYEENAME,IN_TIME FROM commentstbl WHERE CID=@cid AND ID =@id";

                        SqlCommand Commandsa = new SqlCommand(query, con);
                        Commandsa.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                        Commandsa.Parameters.AddWithValue("@id", z);
                        Commandsa.CommandTimeout = 30;

                        try
                        {

                            SqlDataAdapter da = new SqlDataAdapter(Commandsa);
                            dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                            Commandsa.CommandTimeout = 30;
                            if (con.State == ConnectionState.Open)
                            {
                                con.Close();
                            }
                            con.Open();
                            da.Fill(dt4);



                        }
                        catch (Exception ex)
                        {
                            Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                            UserDialogs.Instance.HideLoading();
                            return;
                        }

                    }

                    // dt4 is empty when no commentstbl row has id z, which happens when no open
                    // comment remained and z is an empty string.
                    if (dt4.Rows.Count > 0)
                    {

                        y = dt4.Rows[0][0].ToString();
                        string inTime = dt4.Rows[0][1].ToString(); ;
                        using (SqlConnection con = new SqlConnection("Data Source=203.0.113.11;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                        {
                            string query = "";

                            // "Y" puts the vehicle on HOLD and "N" marks it INWARD. Both write the
                            // next employee's name as Cname and Release_by_yardperson, along with
                            // that row's in-time.
                            if (status == "Y")
                            {
                                query = "UPDATE customermaster SET Cname =@name,Release_by_yardperson =@name,IN_TIME=@intime,INWARD_OUTWARD='HOLD' WHERE CID = @cid";
                            }
                            else
                            {
                                query = "UPDATE customermaster SET Cname =@name,Release_by_yardperson =@name,IN_TIME=@intime,INWARD_OUTWARD='INWARD' WHERE CID = @cid";
                            }
                            SqlCommand Commandsa = new SqlCommand(query, con);
                            Commandsa.Parameters.AddWithValue("@name", y);
                            Commandsa.Parameters.AddWithValue("@intime", inTime);
                            Commandsa.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                            Commandsa.CommandTimeout = 30;

                            try
                            {
                                if (con.State == ConnectionState.Closed)
                                    con.Open();
                                Commandsa.ExecuteNonQuery();

                                con.Close();

                            }
                            catch (Exception ex)
                            {
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                                UserDialogs.Instance.HideLoading();
                                return;
                            }

                        }

                    }

                    else
                    {
                        // With no further open comment for this vehicle, customermaster marks it
                        // OUTWARD and leaves the name fields unchanged.
                        using (SqlConnection con = new SqlConnection("Data Source=203.0.113.11;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
                        {

                            string query = "UPDATE customermaster SET inward_outward ='OUTWARD' WHERE CID = @cid";



                            SqlCommand Commandsa = new SqlCommand(query, con);
                            Commandsa.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                            Commandsa.CommandTimeout = 30;

                            try
                            {
                                if (con.State == ConnectionState.Closed)
                                    con.Open();
                                Commandsa.ExecuteNonQuery();

                                con.Close();

                            }
                            catch (Exception ex)
                            {
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                                UserDialogs.Instance.HideLoading();
                                return;
                            }

                        }
                    }
                }
            }
            // The dialog closes before the web request, which runs synchronously on this handler
            // and blocks until a response or an error arrives.
            UserDialogs.Instance.HideLoading();
            try
            {
                // Requests a web page with the vehicle id as the Name query value. The response
                // body is read and discarded, and any failure is ignored.
                string URL = "HTTPS://notify.example/WebForm1.aspx?Name=" + vehicleid.Text;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream());
                streamReader.ReadToEnd();
                streamReader.Close();
                httpWebResponse.Close();
            }
            catch (Exception ec)
            {
            }
            // Replaces the whole navigation stack with a new shell for the current user, so this
            // page is left after every save that gets this far.
            Application.Current.MainPage = new AppShell(App.UserName);
        }

        /// <summary>
        /// Returns the tokens rows from newdeviceacess for one cname, skipping the value '0'.
        /// Errors are swallowed, so the caller may get an empty table.
        /// </summary>
        public DataTable gettc(string x)
        {
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                string query = "select tokens from newdeviceacess  WHERE tokens!='0' and cname=@cname ";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.Parameters.AddWithValue("@cname", x ?? "");
                cmd.CommandTimeout = 30;

                try
                {

                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    cmd.CommandTimeout = 30;
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                    con.Open();
                    da.Fill(dt);


                }
                catch (Exception ex)
                {

                }

            }
            return dt;
        }

        /// <summary>
        /// Returns every KEYs row from KEYacess, leaving the choice of row to the caller; errors
        /// also give an empty table.
        /// </summary>
        public DataTable gettKEY()
        {
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=<db-user>;password=<db-password>"))
            {
                string query = "select KEYs from KEYacess";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.CommandTimeout = 30;

                try
                {

                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    cmd.CommandTimeout = 30;
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                    con.Open();
                    da.Fill(dt);


                }
                catch (Exception ex)
                {

                }

            }
            return dt;
        }

        /// <summary>
        /// Builds a push notification aimed at a single registration token. The title comes from
        /// the confirmation text, the body is the comment, and the four data keys are empty
        /// strings. Any exception is ignored.
        /// </summary>
        public void sendnotify(string tokens, string key)
        {
            try
            {
                string sendto = tokens;
                FCMBody fm = new FCMBody();
                FCMNotification fn = new FCMNotification();
                fn.title = txtnameofconfirm.Text;
                fn.body = txtpaymentby.Text;


                FCMData fd = new FCMData();
                fd.key1 = "";
                fd.key2 = "";
                fd.key3 = "";
                fd.key4 = "";
                fm.registration_ids = new string[] { sendto };
                fm.notification = fn;
                fm.data = fd;
                SendNotification(fm, key);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Serializes the body with Json.NET and posts it to the FCM send endpoint with an
        /// Authorization header of the form key=&lt;key&gt;. The returned task is not awaited, so
        /// true means only that the post was started; errors from the request itself appear on that
        /// task, not in these catch blocks.
        /// </summary>
        public bool SendNotification(FCMBody fcmBody, string key)
        {
            try
            {
                string jsonBody = JsonConvert.SerializeObject(fcmBody);
                var httpClient = new HttpClient();
                string senderID = string.Format("key={0}", key);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", senderID);
                var result = new StringContent(jsonBody);
                result.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                string uRLPath = "https://fcm.googleapis.com/fcm/send";
                httpClient.PostAsync(uRLPath, result);

                return true;
            }

            catch (TaskCanceledException ex)
            {
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }


        }




        /// <summary>
        /// Asks for confirmation on the Android back button and ends the whole process if the user
        /// agrees. Returning true keeps the page open while the dialog is shown.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            if (!bExit)
            {
                // DisplayAlert cannot be awaited inside this synchronous override, so the question
                // is queued on the main thread and the method returns true at once.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");

                    if (bExit)
                    {
                        // Kills the app process outright instead of navigating back.
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                });
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Reloads the vehicle row and plays its stored audio again, writing it over the same file
        /// the constructor uses.
        /// </summary>
        async void RecordButtononce_Clicked(object sender, EventArgs e)
        {
            DataTable dt = AddSalesTransaction(vehicleid.Text);

            if (dt != null && dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["imgdata17"].ToString() != "")
                {
                    byte[] audioBytes = (byte[])dt.Rows[0]["imgdata17"];
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "piousnotification.wav");
                    File.WriteAllBytes(path, audioBytes);
                    File.ReadAllBytes(path);


                    player.Play(path);

                }
            }
        }

        async void Record_Clicked(object sender, EventArgs e)
        {
            await RecordAudio();

        }

        /// <summary>
        /// Toggles recording. A first call starts recording and waits until the recorder stops,
        /// either because of a second click, silence, or the 15-second limit. A second call only
        /// stops it. Both calls then try to copy the recorded file into buffer with a WAV header.
        /// </summary>
        async Task RecordAudio()
        {
            try
            {
                if (!recorder.IsRecording)
                {
                    //Record button clicked

                    //start recording audio
                    recorder.StopRecordingOnSilence = TimeoutSwitch.IsToggled; ;
                    // Both buttons are disabled until StartRecording returns, so the toggle cannot
                    // be clicked twice in that gap.
                    RecordButton.IsEnabled = false;
                    PlayButton.IsEnabled = false;
                    // The awaited call returns a second task that finishes only when recording
                    // ends.
                    var audioRecordTask = await recorder.StartRecording();
                    RecordButton.Text = "Stop Recording";
                    RecordButton.IsEnabled = true;
                    // Control stays here until recording ends; a later click is handled by a
                    // separate call that takes the stop branch.
                    await audioRecordTask;
                    RecordButton.Text = "Record";
                    PlayButton.IsEnabled = true;

                }
                else
                {
                    //Stop button clicked
                    RecordButton.IsEnabled = false;
                    //stop the recording...
                    await recorder.StopRecording();
                    // Re-enabled after stopping; the first call, still waiting above, then resets
                    // the button text and the play button.
                    RecordButton.IsEnabled = true;
                }

                try
                {
                    // Runs after either branch, so buffer may be rebuilt twice for one recording,
                    // once by each call.
                    if (recorder != null)
                    {
                        using (var stream = recorder.GetAudioFileStream())
                        {
                            if (stream != null && stream.Length > 0)
                            {
                                using (var headerStream = new MemoryStream())
                                {
                                    await stream.CopyToAsync(headerStream);
                                    // Rewinds so the header is written at the start of the copied
                                    // bytes; -1 is passed as the length argument.
                                    headerStream.Seek(0, SeekOrigin.Begin);
                                    AudioFunctions.WriteWavHeader(headerStream, recorder.AudioStreamDetails.ChannelCount, recorder.AudioStreamDetails.SampleRate, recorder.AudioStreamDetails.BitsPerSample, -1);
                                    // buffer now holds the WAV data the save handler sends as
                                    // @imgData17.
                                    buffer = headerStream.ToArray();
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Errors here are only logged, and buffer keeps its previous value.
                    Console.WriteLine("ERROR " + ex.Message);

                }
            }
            catch (Exception ex1)
            {
                // Rethrown errors reach Record_Clicked, an async void handler, where nothing
                // catches them.
                throw ex1;
            }
        }

        void Play_Clicked(object sender, EventArgs e)
        {
            PlayAudio();
        }

        /// <summary>
        /// Plays the recorder's last file, not the stored audio. Both buttons stay disabled until
        /// Player_FinishedPlaying re-enables them.
        /// </summary>
        void PlayAudio()
        {
            try
            {
                string filePath = recorder.GetAudioFilePath();
                // With no recording yet, the path is null and nothing plays.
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
        /// Runs when any playback ends, including the audio started by the constructor and by
        /// RecordButtononce_Clicked.
        /// </summary>
        void Player_FinishedPlaying(object sender, EventArgs e)
        {

            PlayButton.IsEnabled = true;
            RecordButton.IsEnabled = true;
        }



    }
}
