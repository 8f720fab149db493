/*
 * Runs a page where a user picks employee and work pairs, attaches vehicle photos and an optional
 * voice note, and submits them to a SQL Server stored procedure. The constructor sets up the audio
 * recorder and player and fills the two pickers from CustomerMaster_SP; the add button fills
 * LISTBELOWS, which the submit handler reads. The gallery and main camera buttons and the recorder
 * leave their results in the shared fields imageArray, filename and buffer, so they must run
 * before Button_Clicked_15 for that data to be sent; the front and rear photo buttons instead save
 * straight away against vehicleid.Text. Submitting saves the main record, looks up the newest
 * matching cid, writes one commentstbl row per pair and then replaces the main page. Separate
 * helpers read notification tokens and keys and post a push message over HTTP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.AudioRecorder;
using Plugin.Media;
using Plugin.Media.Abstractions;
using MILEVAN.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

    namespace MILEVAN.Views
    {
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class vehicleCapturework : ContentPage
        {
            /// <summary>
            /// Configured in the constructor; RecordAudio starts and stops it and reads its audio
            /// file, and PlayAudio asks it for the file path.
            /// </summary>
            AudioRecorderService recorder;
            /// <summary>
            /// Plays the last recording; its FinishedPlaying event turns the record and play
            /// buttons back on.
            /// </summary>
            AudioPlayer player;
            /// <summary>
            /// Backs the PICK picker; each item wraps column 0 of the getalllist result.
            /// </summary>
            ObservableCollection<cnames> studentList = new ObservableCollection<cnames>();
            /// <summary>
            /// Backs the PICKWORK picker; each item wraps column 0 of the getalllistWRK result.
            /// </summary>
            ObservableCollection<EMPWORK> studentListWRK = new ObservableCollection<EMPWORK>();
            /// <summary>
            /// Holds the chosen employee and work pairs shown in listView; the submit handler turns
            /// it into a table and writes one comment row per entry.
            /// </summary>
            ObservableCollection<LISTBELOW> LISTBELOWS = new ObservableCollection<LISTBELOW>();
            DBConnection cn = new DBConnection();
            string filename = "";
            byte[] imageArray, buffer;
            /// <summary>
            /// Becomes true only when the user answers Yes to the exit prompt.
            /// </summary>
            bool bExit;

            public vehicleCapturework()
            {
                // The XAML controls must exist before the pickers and buttons below are touched.
                InitializeComponent();
                // Recording stops by itself after 15 seconds in total, or after 2 seconds of
                // silence when StopRecordingOnSilence is switched on in RecordAudio.
                recorder = new AudioRecorderService
                {
                    StopRecordingAfterTimeout = true,
                    TotalAudioTimeout = TimeSpan.FromSeconds(15),
                    AudioSilenceTimeout = TimeSpan.FromSeconds(2)
                };
                player = new AudioPlayer();
                player.FinishedPlaying += Player_FinishedPlaying;
                // Only column 0 of each returned row is used; an empty result leaves the picker
                // empty.
                DataTable dt = AddSalesTransaction();
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        studentList.Add(new cnames { Cname = dt.Rows[i][0].ToString() });
                    }

                }
                PICK.ItemsSource = studentList;

                DataTable dtwork = AddSalesTransactionWRK();
                if (dtwork.Rows.Count > 0)
                {
                    for (int i = 0; i < dtwork.Rows.Count; i++)
                    {

                        studentListWRK.Add(new EMPWORK { Cname = dtwork.Rows[i][0].ToString() });
                    }

                }
                PICKWORK.ItemsSource = studentListWRK;
            }

            /// <summary>
            /// Asks CustomerMaster_SP for the employee list through the getalllist flag; the table
            /// comes back from cn.GetData.
            /// </summary>
            public DataTable AddSalesTransaction()
            {
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "getalllist");
                return cn.GetData(cmd);
            }
            /// <summary>
            /// Same stored procedure as AddSalesTransaction, with the getalllistWRK flag that
            /// supplies the work list.
            /// </summary>
            public DataTable AddSalesTransactionWRK()
            {
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "getalllistWRK");
                return cn.GetData(cmd);
            }
            /// <summary>
            /// Loads the stored file names for vehicle asa with the getdataOUT flag and shows them
            /// in the three images. It reads Rows[0], so the result needs at least one row with
            /// three columns; a column that is an empty string leaves its image unchanged. It
            /// always returns "0".
            /// </summary>
            public string getcaptureddataold(String asa)
            {
                DataTable dt;
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "getdataOUT");
                cmd.Parameters.AddWithValue("@cid", asa.ToString().Trim());
                dt = cn.GetData(cmd);
                if (dt.Rows[0][0].ToString() != "")
                {
                    // A non-empty value in column 0 is appended to a fixed base address to form
                    // the vehicle image source; columns 1 and 2 do the same for the front and rear
                    // images below.
                    vehimage.Source = "HTTPS://crm-files.example/crmfollowup/" + dt.Rows[0][0];
                }
                if (dt.Rows[0][1].ToString() != "")
                {
                    FROimage.Source = "HTTPS://crm-files.example/crmfollowup/" + dt.Rows[0][1];
                }
                if (dt.Rows[0][2].ToString() != "")
                {
                    REAimage.Source = "HTTPS://crm-files.example/crmfollowup/" + dt.Rows[0][2];
                }
                return "0";
            }
            /// <summary>
            /// Adds one employee and work pair to the list. Both pickers must have a selection;
            /// otherwise a toast names the missing one and nothing is added.
            /// </summary>
            private void Buttonemp_Clicked(object sender, EventArgs e)
            {
                if (PICK.SelectedItem == null)
                {
                    Toast.MakeText(global::Android.App.Application.Context, "PICK atleast one EMPLOYEE", ToastLength.Long).Show();
                }
                else if (PICKWORK.SelectedItem == null)
                {
                    Toast.MakeText(global::Android.App.Application.Context, "PICK atleast one WORK", ToastLength.Long).Show();
                }
                else
                {
                        string employeename = ((cnames)PICK.SelectedItem).Cname;
                        string employeenameWORK = ((EMPWORK)PICKWORK.SelectedItem).Cname;
                        LISTBELOWS.Add(new LISTBELOW { employeename = employeename, employeenameWORK = employeenameWORK });
                        // The collection is observable, so later Add and Clear calls refresh the
                        // list on their own; reassigning the same instance only binds it the first
                        // time.
                        listView.ItemsSource = LISTBELOWS;
                }
            }

            /// <summary>
            /// Removes every pair, so a later submit is refused until a new pair is added.
            /// </summary>
            private void ButtonempCLR_Clicked(object sender, EventArgs e)
            {
                LISTBELOWS.Clear();
                listView.ItemsSource = LISTBELOWS;
            }

            /// <summary>
            /// Lets the user pick an existing photo, keeps its bytes in imageArray for the submit
            /// and shows it in vehimage.
            /// </summary>
            private async void Buttonupload_Clicked(object sender, EventArgs e)
            {
                // The plugin has to be initialised before its capability flags and pick calls are
                // used.
                await CrossMedia.Current.Initialize();
                // The name is the GUID text followed directly by a day, short month and two-digit
                // year, then ".JPEG"; on this path it is replaced by the picked file's path
                // further down.
                filename = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));
                if (!CrossMedia.Current.IsPickPhotoSupported && !CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                    return;
                }
                else
                {

                    // The picked image is limited to 2000 pixels on its longest side and saved at
                    // quality 40.
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 2000,
                        CompressionQuality = 40,
                        CustomPhotoSize = 35
                    });

                    // A cancelled pick returns null and leaves imageArray, the preview and the
                    // generated filename as they were.
                    if (file == null) return;

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The bytes are copied out before the preview is set, so imageArray does
                        // not depend on the picked file's stream staying open.
                        using (Stream stream = file.GetStream()) stream.CopyTo(ms);
                        imageArray = ms.ToArray();  // Store your byte[] here
                    }
                    // filename now holds the device path of the picked file, and that path is sent
                    // as @imgData16PATH on submit.
                    filename = file.Path;
                    if (filename != null)
                    {
                        // The lambda opens a fresh stream from the file each time the image needs
                        // loading.
                        vehimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                    }
                    else return;
                }
            }

            /// <summary>
            /// Takes a photo with the rear camera, keeps its bytes in imageArray for the submit and
            /// shows it in vehimage; unlike the gallery path, filename keeps the generated name,
            /// which is also the saved photo's name.
            /// </summary>
            private async void Button_Clicked(object sender, EventArgs e)
            {
                await CrossMedia.Current.Initialize();
                filename = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));
                // Both a camera and photo support are needed; if either is missing the user is
                // told, but filename has already been replaced.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                    return;
                }
                else
                {

                    // ConfigureAwait(true) brings the code after the await back onto the UI
                    // context, which the vehimage update below needs.
                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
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
                    // A cancelled capture returns null, and imageArray keeps any earlier photo.
                    if (file != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (Stream stream = file.GetStream()) stream.CopyTo(ms);
                            imageArray = ms.ToArray();  // Store your byte[] here
                        }
                        vehimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                    }
                    else return;
                }
            }

            private async void radios_CheckedChanged(object sender, CheckedChangedEventArgs e)
            {
            }
            /// <summary>
            /// Takes the front photo and saves it at once with the updatedata17 flag against the
            /// current vehicleid.Text, then shows it in FROimage. The local filename hides the
            /// field, so the submit's file name is not changed.
            /// </summary>
            private async void Button_Clicked_1(object sender, EventArgs e)
            {
                await CrossMedia.Current.Initialize();
                string filename = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                    return;
                }
                else
                {

                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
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

                    if (file != null)
                    {
                        // Holds the captured bytes for this save only; imageArray is left alone.
                        byte[] imageData = null;

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (Stream stream = file.GetStream()) stream.CopyTo(ms);
                            imageData = ms.ToArray();
                        }
                        // The bytes and the generated name go to @imgData17 and @imgData17PATH,
                        // and the save runs before the preview is set.
                        SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@qryflg", "updatedata17");
                        cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                        cmd.Parameters.AddWithValue("@imgData17", imageData);
                        cmd.Parameters.AddWithValue("@imgData17PATH", filename);
                        cn.SetData(cmd);
                        FROimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                    }
                    else return;
                }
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
                else
                {

                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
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

                    if (file != null)
                    {
                        // Holds the captured bytes for this save only; imageArray is left alone.
                        byte[] imageData = null;

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (Stream stream = file.GetStream()) stream.CopyTo(ms);
                            imageData = ms.ToArray();
                        }
                        // The bytes and the generated name go to @imgData18 and @imgData18PATH for
                        // the vehicle in vehicleid.Text.
                        SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@qryflg", "updatedata18");
                        cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                        cmd.Parameters.AddWithValue("@imgData18", imageData);
                        cmd.Parameters.AddWithValue("@imgData18PATH", filename);
                        cn.SetData(cmd);
                        REAimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                    }
                    else return;
                }
            }
            /// <summary>
            /// Turns the pair list into a DataTable with one column per public property of
            /// LISTBELOW and one row per item; an empty list gives columns and no rows. The submit
            /// handler reads column 0 as the employee and column 1 as the work, so it relies on the
            /// order GetProperties returns.
            /// </summary>
            private DataTable CreateDataTable(IList<LISTBELOW> item)
            {
                PropertyInfo[] Props = typeof(LISTBELOW).GetProperties();
                DataTable dataTable = new DataTable();
                foreach (var prop in Props)
                {
                    // Nullable property types are unwrapped, because a DataColumn takes the
                    // underlying type, not Nullable<T>.
                    dataTable.Columns.Add(new DataColumn(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
                }
                foreach (var eachitem in item)
                {
                    var values = new object[Props.Length];
                    for (int i = 0; i < Props.Length; i++)
                    {
                        // Values are read in the same property order as the columns were made, so
                        // each row lines up with its columns.
                        values[i] = Props[i].GetValue(eachitem);
                    }
                    dataTable.Rows.Add(values);
                }
                return dataTable;
            }
            /// <summary>
            /// Submits the release record. After the checks it saves the main record through the
            /// stored procedure, finds the newest cid for this subject and first employee, adds one
            /// comment row per listed pair and then replaces the main page. A zero result from the
            /// save stops everything after a toast; failures in the lookup or inserts only show a
            /// toast, and the page is still replaced.
            /// </summary>
            private void Button_Clicked_15(object sender, EventArgs e)
            {
                // Only null is rejected here; an empty string passes this check.
                if(txtnameofconfirm.Text == null)
                {
                    Toast.MakeText(global::Android.App.Application.Context, "INSERT MAIN SUBJECT", ToastLength.Long).Show();
                }
                else if (txtpaymentby.Text == null)
                {
                    Toast.MakeText(global::Android.App.Application.Context, "INSERT COMMENT", ToastLength.Long).Show();
                }
                else if (LISTBELOWS.Count == 0)
                {
                    Toast.MakeText(global::Android.App.Application.Context, "PICK atleast one EMPLOYEE", ToastLength.Long).Show();
                }
                else
                {
                    UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....", MaskType.Black);
                    // Only row 0 feeds the main record's employee and work fields; every row is
                    // used later for the comment inserts.
                    DataTable dt = CreateDataTable(LISTBELOWS);
                    string employeename = dt.Rows[0][0].ToString();
                    string employeenameWORK = dt.Rows[0][1].ToString();
                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // With no recording the updateonout flag is used; once RecordAudio has filled
                    // buffer, updateonoutreco is used and the audio goes in @imgData17.
                    if (buffer == null)
                    {
                        cmd.Parameters.AddWithValue("@qryflg", "updateonout");
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@qryflg", "updateonoutreco");
                        cmd.Parameters.AddWithValue("@imgData17", buffer);
                    }
                    cmd.Parameters.AddWithValue("@out_date", datetimes.Text);
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@CONFARMATION", txtnameofconfirm.Text);
                    cmd.Parameters.AddWithValue("@RECIVED_PERSON", txtreceivedperson.Text);
                    cmd.Parameters.AddWithValue("@ID_PROOF", txtIdproof.Text);
                    cmd.Parameters.AddWithValue("@Release_by_yardperson", employeename);
                    // The work value from the first pair is sent in the @IN_TIME parameter.
                    cmd.Parameters.AddWithValue("@IN_TIME", employeenameWORK);
                    cmd.Parameters.AddWithValue("@PAYMENT_BY", txtpaymentby.Text);
                    // imageArray and filename hold whatever the last gallery or main camera action
                    // left; if neither ran, imageArray is null and filename is empty.
                    cmd.Parameters.AddWithValue("@imgData16", imageArray);
                    cmd.Parameters.AddWithValue("@imgData16PATH", filename);
                    // A zero result from cn.SetData is treated as not saved: the loader is hidden
                    // and the user stays on the page to retry.
                    if (cn.SetData(cmd) == 0)
                    {
                        UserDialogs.Instance.HideLoading();
                        Toast.MakeText(global::Android.App.Application.Context, "Not saved. Try again", ToastLength.Long).Show();
                        return;
                    }
                    DataTable dts = new DataTable();
                    // Uses its own connection to find the cid of the record just saved.
                    using (var con = new SqlConnection("Data Source=203.0.113.20;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
                    {
                        // cid is converted to bigint before MAX, so the largest number wins rather
                        // than the largest text. As an aggregate without GROUP BY it returns one
                        // row even with no match, holding NULL, which becomes an empty cid further
                        // down.
                        string query = "select max(convert(bigint,cid)) from customermaster where CONFARMATION=@CONFARMATION and Release_by_yardperson=@Release_by_yardperson";
                        SqlCommand com = new SqlCommand(query, con);
                        com.CommandTimeout = 30;
                        try
                        {
                            // The adapter is built from the query text and the connection, so the
                            // parameters are added to its own SelectCommand.
                            SqlDataAdapter da = new SqlDataAdapter(query, con);
                            da.SelectCommand.Parameters.AddWithValue("@CONFARMATION", txtnameofconfirm.Text);
                            da.SelectCommand.Parameters.AddWithValue("@Release_by_yardperson", employeename);
                            dts.Locale = System.Globalization.CultureInfo.InvariantCulture;
                            com.CommandTimeout = 30;
                            if (con.State == ConnectionState.Open)
                            {
                                con.Close();
                            }
                            con.Open();
                            da.Fill(dts);
                        }
                        catch (Exception ex)
                        {
                            // On failure dts stays empty, so the comment inserts below are
                            // skipped.
                            Toast.MakeText(global::Android.App.Application.Context, ex.Message, ToastLength.Long).Show();
                        }
                    }
                    // The loop walks the pair table dt, not dts; every pair uses the single cid
                    // from row 0 of dts. With two pairs, rows get id "1" and "2" with the same cid
                    // and comment text.
                    if (dts.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string cid = dts.Rows[0][0].ToString();
                            // Shows the found cid in the vehicle id field; every iteration writes
                            // the same value.
                            vehicleid.Text = cid;
                            string employeenames = dt.Rows[i][0].ToString();
                            string docnumber = dt.Rows[i][1].ToString();
                            // Numbers the comment rows from 1 in list order.
                            int s = i + 1;
                            string times = "05:30:00";
                            using (var con = new SqlConnection("Data Source=203.0.113.20;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
                            {
                                // xtr1 is getdate() with a fixed time string joined into the SQL
                                // text; xtr2 and xtr3 are '0', and in_time takes the pair's work
                                // value.
                                string query = "INSERT INTO  commentstbl (CID,id,EMPLOYEENAME,comments,xtr1,xtr2,xtr3,in_time) VALUES (@cid,@id,@employeename,@comments,getdate()+'" + times + "','0','0',@docnumber)";
                                SqlCommand com = new SqlCommand(query, con);
                                com.Parameters.AddWithValue("@cid", cid);
                                com.Parameters.AddWithValue("@id", s.ToString());
                                com.Parameters.AddWithValue("@employeename", employeenames);
                                com.Parameters.AddWithValue("@comments", txtpaymentby.Text);
                                com.Parameters.AddWithValue("@docnumber", docnumber);
                                com.CommandTimeout = 30;
                                try
                                {
                                    if (con.State != ConnectionState.Open)
                                    {
                                        con.Open();
                                    }
                                    com.ExecuteNonQuery();
                                    con.Close();
                                }
                                catch (Exception ex)
                                {
                                    // A failed insert is reported and the loop goes on with the
                                    // next pair.
                                    Toast.MakeText(global::Android.App.Application.Context, ex.Message, ToastLength.Long).Show();
                                }
                            }
                        }
                    }
                    UserDialogs.Instance.HideLoading();
                    // Leaves the page by replacing the whole main page with a new shell for the
                    // current user name.
                    Application.Current.MainPage = new AppShell(App.UserName);
                }
            }
            /// <summary>
            /// Turns the back button into an exit prompt. OnBackButtonPressed has to return at
            /// once, so the async dialog is posted to the main thread and true is returned to
            /// swallow the press; Yes ends the process, and No leaves bExit false so the next press
            /// asks again.
            /// </summary>
            protected override bool OnBackButtonPressed()
            {
                base.OnBackButtonPressed();
                if (!bExit)
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                        if (bExit is true)
                        {
                            // Ends the whole app process instead of going back a page.
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                    });
                    return true;
                }

                // Reached only while bExit is true.
                return false;
            }
            /// <summary>
            /// Returns the non-zero tokens stored for device name a. A null a is sent as an empty
            /// string, and any error is swallowed, giving an empty table.
            /// </summary>
            public DataTable gettc(String a)
            {
                DataTable dt = new DataTable();
                using (var con = new SqlConnection("Data Source=203.0.113.10; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
                {
                    SqlDataAdapter da;
                    string query = "select tokens from newdeviceacess  WHERE tokens!='0' and cname=@cname ";
                    SqlCommand com = new SqlCommand(query, con);
                    com.Parameters.AddWithValue("@cname", a ?? "");
                    da = new SqlDataAdapter(com);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    com.CommandTimeout = 30;
                    try
                    {
                        if (con.State != ConnectionState.Open)
                        {
                            con.Open();
                        }
                        da.Fill(dt);
                        con.Close();
                    }
                    catch (Exception ex)
                    {

                    }
                }
                return dt;
            }

            /// <summary>
            /// Returns every value in the KEYs column of KEYacess; on any error the table comes
            /// back empty.
            /// </summary>
            public DataTable gettKEY()
            {
                DataTable dt = new DataTable();
                using (var con = new SqlConnection("Data Source=203.0.113.10; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
                {
                    SqlDataAdapter da;
                    string query = "select KEYs from KEYacess";
                    SqlCommand com = new SqlCommand(query, con);
                    da = new SqlDataAdapter(com);
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    com.CommandTimeout = 30;
                    try
                    {
                        if (con.State != ConnectionState.Open)
                        {
                            con.Open();
                        }
                        da.Fill(dt);
                        con.Close();
                    }
                    catch (Exception ex)
                    {

                    }
                }
                return dt;
            }
            /// <summary>
            /// Builds a push message for one device token, with the subject as title and the
            /// comment as body, four empty data keys, and sends it with key as the bearer token.
            /// Errors are swallowed, and SendNotification's result is not checked.
            /// </summary>
            public void sendnotify(String tokens, string key)
            {
                try
                {
                    var deviceToken = tokens;
                    FCMBody fcmModel = new FCMBody();
                    FCMNotification body = new FCMNotification();
                    body.title = txtnameofconfirm.Text;
                    body.body = txtpaymentby.Text;

                    FCMData extraPayload = new FCMData();
                    extraPayload.key1 = "";
                    extraPayload.key2 = "";
                    extraPayload.key3 = "";
                    extraPayload.key4 = "";


                    // The message is addressed only to the single token passed in.
                    fcmModel.registration_ids = new string[] { deviceToken };
                    fcmModel.notification = body;
                    fcmModel.data = extraPayload;

                    SendNotification(fcmModel, key);

                }
                catch (Exception ex)
                {

                }
            }
            /// <summary>
            /// Serialises the message to JSON and posts it with an Authorization Bearer header. The
            /// post is started but not awaited, so true only means the request was issued; a failed
            /// HTTP response never reaches these catch blocks.
            /// </summary>
            public bool SendNotification(FCMBody fcmBody, string key)
            {
                try
                {
                    var jsonBody = JsonConvert.SerializeObject(fcmBody);

                    var httpClient = new HttpClient();
                    // TryAddWithoutValidation adds the header as given, without the client's own
                    // format checks.
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", string.Format("Bearer {0}", key));
                    StringContent content = new StringContent(jsonBody);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    string url = "https://fcm.googleapis.com/V1/projects/YOUR_FIREBASE_PROJECT_ID/messages:send";
                    httpClient.PostAsync(url, content);

                    return true;
                }
                catch (System.Threading.Tasks.TaskCanceledException taskFailed)
                {
                    return false;
                }
                catch (Exception e)
                {
                    return false;
                }
            }

            /// <summary>
            /// Event handlers have to return void, so this wraps the Task-returning recorder logic.
            /// </summary>
            async void Record_Clicked(object sender, EventArgs e) => await RecordAudio();

            /// <summary>
            /// Starts a recording when none is running, otherwise stops it; afterwards the recorded
            /// file is copied into buffer with a WAV header for the submit. Stopping also resumes
            /// the earlier call waiting on audioRecordTask, so buffer can be written by either
            /// call.
            /// </summary>
            async Task RecordAudio()
            {
                try
                {
                    if (!recorder.IsRecording)
                    {
                        // The switch decides, at the start of each recording, whether 2 seconds of
                        // silence ends it.
                        recorder.StopRecordingOnSilence = TimeoutSwitch.IsToggled;
                        RecordButton.IsEnabled = false;
                        PlayButton.IsEnabled = false;
                        // The first await only waits for recording to start; the task it returns
                        // finishes when recording ends by stop, the 15-second limit or silence.
                        var audioRecordTask = await recorder.StartRecording();
                        RecordButton.Text = "Stop Recording";
                        RecordButton.IsEnabled = true;
                        // Play stays disabled until the recording has ended, so a file still being
                        // written cannot be played.
                        await audioRecordTask;
                        RecordButton.Text = "Record";
                        PlayButton.IsEnabled = true;
                    }
                    else
                    {
                        RecordButton.IsEnabled = false;
                        // Record is disabled while the stop completes, so a second press cannot
                        // start a new recording meanwhile.
                        await recorder.StopRecording(true);
                        RecordButton.IsEnabled = true;
                    }
                    try
                    {
                        if (recorder != null)
                        {

                            using (var stream = recorder.GetAudioFileStream())
                            {
                                // A missing or empty file leaves buffer as it was, so an earlier
                                // recording can still be sent.
                                if (stream != null && stream.Length > 0)
                                {


                                    using (MemoryStream headerStream = new MemoryStream())
                                    {
                                        await stream.CopyToAsync(headerStream);
                                        // Rewinds the copy so the header is written from its
                                        // start, using the recorder's channel count, sample rate
                                        // and bits per sample.
                                        headerStream.Seek(0, SeekOrigin.Begin);
                                        AudioFunctions.WriteWavHeader(headerStream, recorder.AudioStreamDetails.ChannelCount, recorder.AudioStreamDetails.SampleRate, recorder.AudioStreamDetails.BitsPerSample, -1);
                                        buffer = headerStream.ToArray();
                                    }
                                }


                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read failures are only logged; buffer keeps its earlier value.
                        Console.WriteLine("ERROR " + ex.Message);
                    }

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            void Play_Clicked(object sender, EventArgs e) => PlayAudio();

            /// <summary>
            /// Plays the last recorded file. Both buttons stay disabled until
            /// Player_FinishedPlaying turns them back on; with no file path nothing changes.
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
            /// Turns the buttons back on once playback ends, undoing what PlayAudio disabled.
            /// </summary>
            void Player_FinishedPlaying(object sender, EventArgs e)
            {
                PlayButton.IsEnabled = true;
                RecordButton.IsEnabled = true;
            }
        }
    }
