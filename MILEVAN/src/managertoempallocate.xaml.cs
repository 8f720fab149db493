/*
 * Lets a manager assign an employee and a work item to one record, identified by the id the page
 * is opened with, and attach photos and a voice note to it. The constructor loads the record and
 * fills the employee and work pickers through the stored procedure. The add button puts the chosen
 * pair into LISTBELOWS. Button_Clicked_15 sends that pair, the captured image and any recorded
 * audio, then writes a comment row for each pair and returns to the shell. The capture and record
 * handlers only fill the shared fields filename, imageArray and buffer, so they must run before
 * submitting for their data to be included.
 */
using Acr.UserDialogs;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using MILEVAN;
using MILEVAN.Models;
using Plugin.AudioRecorder;
using Plugin.Connectivity;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace MILEVAN
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class managertoempallocate : ContentPage
    {
        /// <summary>
        /// Set up in the constructor to stop on its own after 15 seconds in total, or after 2
        /// seconds of silence when RecordAudio turns on StopRecordingOnSilence from the switch.
        /// </summary>
        private AudioRecorderService recorder;
        /// <summary>
        /// Plays both the stored voice note when the page opens and a fresh recording from
        /// PlayAudio. Its FinishedPlaying event re-enables the record and play buttons.
        /// </summary>
        private AudioPlayer player;

        /// <summary>
        /// Bound to the PICK picker. Each entry takes its Cname from the first column of a row
        /// returned by AddSalesTransaction.
        /// </summary>
        private ObservableCollection<cnames> studentList = new ObservableCollection<cnames>();
        /// <summary>
        /// Bound to PICKWORK. It is filled the same way from AddSalesTransactionWRK.
        /// </summary>
        private ObservableCollection<EMPWORK> studentListWRK = new ObservableCollection<EMPWORK>();

        /// <summary>
        /// Holds the pending employee and work pairs. Buttonemp_Clicked refuses to add when one
        /// entry is already present, so it holds at most one. ButtonempCLR_Clicked empties it, and
        /// Button_Clicked_15 turns it into a DataTable to submit.
        /// </summary>
        private ObservableCollection<LISTBELOW> LISTBELOWS = new ObservableCollection<LISTBELOW>();

        private string filename = ""; private byte[] imageArray;

        DBConnection cn = new DBConnection();
        public managertoempallocate(string idsfrom)
        {
            InitializeComponent();
            recorder = new AudioRecorderService
            {
                // Audio configuration setup
                StopRecordingAfterTimeout = true,
                AudioSilenceTimeout = TimeSpan.FromSeconds(2),
                TotalAudioTimeout = TimeSpan.FromSeconds(15)
            };

            // Player Setup
            player = new AudioPlayer();
            // Subscribed before any Play call, so the buttons come back on even after the
            // automatic playback below.
            player.FinishedPlaying += Player_FinishedPlaying;

            vehicleid.Text = idsfrom;
            // If no row is returned, the text fields, image and audio all keep their XAML
            // defaults.
            DataTable dt = AddSalesTransactionOLDS(vehicleid.Text);
            if (dt.Rows.Count > 0)
            {
                txtnameofconfirm.Text = dt.Rows[0]["CONFARMATION"].ToString();

                // The comment box starts empty, and Button_Clicked_15 will not submit until it is
                // filled.
                txtpaymentby.Text = "";


                // The in_time column is shown here and later sent back as @RECIVED_PERSON.
                txtreceivedperson.Text = dt.Rows[0]["in_time"].ToString();

                // A database null converts to an empty string, so this test skips a null image
                // column before the byte-array cast.
                if (dt.Rows[0]["imgdata16"].ToString() != "")
                {
                    byte[] imageAsBytes = (byte[])dt.Rows[0]["imgdata16"];
                    // The lambda captures the bytes, so each time the image source asks for data
                    // it gets a fresh MemoryStream over the same array.
                    vehimage.Source = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                }

                if (dt.Rows[0]["imgdata17"].ToString() != "")
                {
                    // The stored audio is written to one fixed file in the documents folder. That
                    // file is overwritten every time the page opens and is then played at once.
                    byte[] audioBytes = (byte[])dt.Rows[0]["imgdata17"];


                    string FILELOCATIONS;


                    string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    FILELOCATIONS = Path.Combine(documents, "piousnotification.wav");

                    File.WriteAllBytes(FILELOCATIONS, audioBytes);

                    File.ReadAllBytes(FILELOCATIONS);

                    player.Play(FILELOCATIONS);
                }
            }



            // Employees are fetched for the logged-in manager, App.UserName. Only column 0 of each
            // row is used.
            DataTable dtt = AddSalesTransaction();
            if (dtt.Rows.Count > 0)
            {
                for (int i = 0; i < dtt.Rows.Count; i++)
                {
                    studentList.Add(new cnames
                    {
                        Cname = dtt.Rows[i][0].ToString()
                    }
                    );
                }

            }


            // Assigned after filling. Later changes would still reach the picker, because the
            // collection raises change events.
            PICK.ItemsSource = studentList;




            // The work list takes no user parameter, so every manager sees the same list.
            DataTable dttWRK = AddSalesTransactionWRK();
            if (dttWRK.Rows.Count > 0)
            {
                for (int i = 0; i < dttWRK.Rows.Count; i++)
                {
                    studentListWRK.Add(new EMPWORK
                    {
                        Cname = dttWRK.Rows[i][0].ToString()

                    }
                    );
                }

            }


            PICKWORK.ItemsSource = studentListWRK;







        }




        /// <summary>
        /// Runs the stored procedure with the "subdetails" flag for one id. The constructor expects
        /// the columns CONFARMATION, in_time, imgdata16 and imgdata17 in the first row.
        /// </summary>
        public DataTable AddSalesTransactionOLDS(string idss)
        {
            SqlCommand Cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@qryflg", "subdetails");
            Cmd.Parameters.AddWithValue("@cid", idss);

            return cn.GetData(Cmd);
        }





        public DataTable AddSalesTransaction()
        {
            SqlCommand Cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@qryflg", "getalllistemptomanager");
            Cmd.Parameters.AddWithValue("@manager", App.UserName);

            return cn.GetData(Cmd);
        }


        /// <summary>
        /// Uses the "getalllistWRK" flag with no further parameters.
        /// </summary>
        public DataTable AddSalesTransactionWRK()
        {
            SqlCommand Cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@qryflg", "getalllistWRK");

            return cn.GetData(Cmd);
        }




        /// <summary>
        /// Fetches three stored file names for the id. Each non-empty one becomes a fixed base
        /// address plus the name, set in turn as the source of vehimage, FROimage and REAimage. It
        /// needs at least one row, since Rows[0] is read directly. The returned string is always
        /// "0".
        /// </summary>
        public string getcaptureddataold(string asa)
        {
            DataTable dt;
            SqlCommand Cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            Cmd.CommandType = CommandType.StoredProcedure;
            Cmd.Parameters.AddWithValue("@qryflg", "getdataOUT");
            Cmd.Parameters.AddWithValue("@cid", asa.ToString().Trim());

            dt = cn.GetData(Cmd);

            if (dt.Rows[0][0].ToString() != "")
            {
                vehimage.Source = "HTTPS://portal.example/crmfollowup/" + dt.Rows[0][0];
            }
            if (dt.Rows[0][1].ToString() != "")
            {
                FROimage.Source = "HTTPS://portal.example/crmfollowup/" + dt.Rows[0][1];
            }
            if (dt.Rows[0][2].ToString() != "")
            {
                REAimage.Source = "HTTPS://portal.example/crmfollowup/" + dt.Rows[0][2];
            }


            return "0";
        }




        /// <summary>
        /// Adds the currently selected employee and work as one pair. Each check that fails shows a
        /// toast and returns without changing the list.
        /// </summary>
        void Buttonemp_Clicked(System.Object sender, System.EventArgs e)
        {
            if (PICK.SelectedItem == null)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "PICK atleast one EMPLOYEE", Android.Widget.ToastLength.Long).Show();
                    return;
            }

            if (PICKWORK.SelectedItem == null)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "PICK atleast one WORK", Android.Widget.ToastLength.Long).Show();
                return;
            }

            // The limit is checked before adding, so a second pair can only be added after
            // ButtonempCLR_Clicked empties the list.
            if (LISTBELOWS.Count == 1)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "ONLY ONE MANAGER IS ALLOWED", Android.Widget.ToastLength.Long).Show();
                return;
            }


            // The casts rely on the pickers being bound to cnames and EMPWORK collections, as set
            // in the constructor.
            var employeeName = ((cnames)PICK.SelectedItem).Cname;
            var workName = ((EMPWORK)PICKWORK.SelectedItem).Cname;
            LISTBELOWS.Add(
                       new LISTBELOW
                       {
                           employeename = employeeName,
                           employeenameWORK= workName
                       }
                       );

            // Rebinding the same collection is harmless, because the ObservableCollection has
            // already notified the ListView of the Add.
            listView.ItemsSource = LISTBELOWS;
        }



        /// <summary>
        /// Clears the pending pair so a different one can be added.
        /// </summary>
        void ButtonempCLR_Clicked(System.Object sender, System.EventArgs e)
        {
            LISTBELOWS.Clear();


            listView.ItemsSource = LISTBELOWS;

        }

        /// <summary>
        /// Picks a photo from the gallery and stores its bytes in imageArray and its path in
        /// filename, then previews it in vehimage.
        /// </summary>
        async void Buttonupload_Clicked(System.Object sender, System.EventArgs e)
        {
            await CrossMedia.Current.Initialize();


            // The name is a new GUID followed directly by the current date in dd-MMM-yy form, with
            // ".JPEG" appended. Here it is only a placeholder until the picked file's path
            // replaces it.
            filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";


            if (!CrossMedia.Current.IsPickPhotoSupported && !CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }

            else
            {

                // The picked image is scaled so that its longer side is at most 2000 pixels, and
                // it is compressed at quality 40.
                var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight, //half, Large, Medium, Small,MaxWidthHeight
                    MaxWidthHeight = 2000,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35
                });

                // The picker returns null when the user cancels. filename then keeps the generated
                // name, while imageArray keeps whatever it held before.
                if (file == null)
                {
                    return;
                }

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    // The whole file is copied into memory, and the file stream is disposed right
                    // after the copy.
                    using (Stream stream = file.GetStream()) stream.CopyTo(memoryStream);
                    imageArray = memoryStream.ToArray();
                }



                // The device path of the picked file replaces the generated name. That path is
                // what submit sends as @imgData16PATH.
                filename = file.Path;

                if (filename == null)
                {
                    return;
                }

                // The preview reopens the file through GetStream rather than reusing imageArray.
                vehimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
            }
        }

        /// <summary>
        /// Takes a rear-camera photo, saved to the album under "Images" with the generated name. It
        /// fills imageArray and previews it in vehimage, but unlike the gallery path it keeps the
        /// generated name in filename.
        /// </summary>
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            await CrossMedia.Current.Initialize();


            filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";


            // Both the camera and photo capture must be available, otherwise an alert is shown and
            // nothing changes.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }
            else
            {

                // ConfigureAwait(true) resumes on the UI context, which the code after the await
                // needs in order to set image sources.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    SaveToAlbum = true,

                    Directory = "Images",
                    Name = filename,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,

                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                // file is null when the user cancels the camera, leaving imageArray as it was.
                if (filename == null || file == null)
                {
                    return;
                }


                vehimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    using (Stream stream = file.GetStream()) stream.CopyTo(memoryStream);
                    imageArray = memoryStream.ToArray();
                }







            }
        }



        async void radios_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
        }
              async void Button_Clicked_1(System.Object sender, System.EventArgs e)
        {
            await CrossMedia.Current.Initialize();


            filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";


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
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,

                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (filename == null || file == null)
                {
                    return;
                }


                // A local array, so this photo never reaches the imageArray that submit sends.
                byte[] array = null;

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    using (Stream stream = file.GetStream()) stream.CopyTo(memoryStream);
                    array = memoryStream.ToArray();
                }






                // The photo is sent as @imgData17 together with its generated name as
                // @imgData17PATH, keyed by the id in vehicleid.
                SqlCommand Cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Parameters.AddWithValue("@qryflg", "updatedata17");
                Cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                Cmd.Parameters.AddWithValue("@imgData17", array);

                Cmd.Parameters.AddWithValue("@imgData17PATH", filename);

                cn.SetData(Cmd);



                FROimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });


            }
        }
            async void Button_Clicked_2(System.Object sender, System.EventArgs e)
        {
            await CrossMedia.Current.Initialize();


            filename = $"{Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy")}.JPEG";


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
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,

                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (filename == null || file == null)
                {
                    return;
                }


                byte[] array = null;

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    using (Stream stream = file.GetStream()) stream.CopyTo(memoryStream);
                    array = memoryStream.ToArray();
                }


                SqlCommand Cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                Cmd.CommandType = CommandType.StoredProcedure;
                Cmd.Parameters.AddWithValue("@qryflg", "updatedata18");
                Cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                Cmd.Parameters.AddWithValue("@imgData18", array);

                Cmd.Parameters.AddWithValue("@imgData18PATH", filename);

                cn.SetData(Cmd);



                REAimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });


            }
        }
        /// <summary>
        /// Turns the list into a DataTable with one column per public property of LISTBELOW, named
        /// after that property, and one row per item. Button_Clicked_15 reads columns 0 and 1 by
        /// position as employee and work, so it depends on the order in which GetProperties returns
        /// LISTBELOW's properties.
        /// </summary>
        private DataTable CreateDataTable(IList<LISTBELOW> item)
        {
            PropertyInfo[] properties = typeof(LISTBELOW).GetProperties();

            DataTable dt = new DataTable();

            foreach (PropertyInfo info in properties)
            {
                // DataColumn does not accept Nullable<T> types, so a nullable property's column
                // uses the underlying type instead.
                dt.Columns.Add(new DataColumn(info.Name, Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType));
            }

            foreach (LISTBELOW entity in item)
            {
                object[] values = new object[properties.Length];
                for (int i = 0; i < properties.Length; i++)
                {
                    values[i] = properties[i].GetValue(entity);
                }

                dt.Rows.Add(values);
            }
            return dt;
        }




        /// <summary>
        /// Submits the allocation. It validates the subject, the comment and the pending pair, runs
        /// the main stored-procedure update, then writes a comment row for each pair, calls a
        /// server page and finally returns to the shell.
        /// </summary>
        void Button_Clicked_15(System.Object sender, System.EventArgs e)
        {



            // The checks run in this order, and the first one that fails shows a toast and stops
            // the submit.
            if (string.IsNullOrEmpty(txtnameofconfirm.Text))
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "INSERT MAIN SUBJECT", Android.Widget.ToastLength.Long).Show();
                return;
            }

            if (string.IsNullOrEmpty(txtpaymentby.Text))
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "INSERT COMMENT", Android.Widget.ToastLength.Long).Show();
                return;

            }



            // Since the add button caps the list at one, exactly one pair remains once this check
            // passes.
            if (LISTBELOWS.Count == 0)
            {
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "PICK atleast one EMPLOYEE", Android.Widget.ToastLength.Long).Show();
                return;
            }


            // Every early return after this point hides the loading indicator first.
            UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....", Acr.UserDialogs.MaskType.None);


            DataTable dtterm = CreateDataTable(LISTBELOWS);

            // The first row gives the employee and work used in the main update.
            string employeeName = dtterm.Rows[0][0].ToString();
            string workName = dtterm.Rows[0][1].ToString();




            SqlCommand Cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            Cmd.CommandType = CommandType.StoredProcedure;


            // buffer is set only by RecordAudio. With a recording present, the "reco" flag variant
            // is used and the audio is sent as @imgData17; otherwise the flag without audio is
            // sent.
            if (buffer == null)
            {
                Cmd.Parameters.AddWithValue("@qryflg", "updateonoutMANAGERtoemp");
            }
            else
            {
                Cmd.Parameters.AddWithValue("@qryflg", "updateonoutrecoMANAGERtoemp");
                Cmd.Parameters.AddWithValue("@imgData17", this.buffer);
            }


            // @Release_by_yardperson receives the employee name and @IN_TIME receives the work
            // name. The image goes as @imgData16 with filename as its path.
            Cmd.Parameters.AddWithValue("@out_date", datetimes.Text);
            Cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
            Cmd.Parameters.AddWithValue("@CONFARMATION", txtnameofconfirm.Text);
            Cmd.Parameters.AddWithValue("@RECIVED_PERSON", txtreceivedperson.Text);
            Cmd.Parameters.AddWithValue("@ID_PROOF", txtIdproof.Text);
            Cmd.Parameters.AddWithValue("@Release_by_yardperson", employeeName);
            Cmd.Parameters.AddWithValue("@IN_TIME", workName);
            Cmd.Parameters.AddWithValue("@PAYMENT_BY", txtpaymentby.Text);
            Cmd.Parameters.AddWithValue("@imgData16", imageArray);

            Cmd.Parameters.AddWithValue("@imgData16PATH", filename);

            // A return of 0 from SetData is treated as not saved, and the comment rows below are
            // then skipped.
            if (cn.SetData(Cmd) == 0)
            {
                UserDialogs.Instance.HideLoading();
                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Not saved. Try again", Android.Widget.ToastLength.Long).Show();
                return;
            }



            // For each pair, the code reads the highest comment id for this id in commentstbl,
            // marks that row with STATUS 'Y', and inserts a new row numbered one higher. For
            // example, if the highest id is 7, row 7 gets STATUS 'Y' and the new row gets id 8.
            for (int i = 0; i < dtterm.Rows.Count; i++)
            {
 

                String CID = vehicleid.Text;

                String EMPLOYEENAME = dtterm.Rows[i][0].ToString();

                String roles = dtterm.Rows[i][1].ToString();

                int nextId;

                DataTable dt = new DataTable();
                // Each step opens its own connection in a using block, which disposes it when the
                // step ends.
                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
                {


                    // An aggregate without GROUP BY still returns one row. With no comments for
                    // the id, ISNULL makes that row 0, so the update only touches a row with id 0
                    // if one exists, and nextId becomes 0 + 1 = 1.
                    String query = "SELECT isnull(max(CONVERT(BIGINT,ID)),'0') FROM commentstbl WHERE CID=@cid";





                    SqlCommand comss = new SqlCommand(query, con);
                    comss.CommandTimeout = 30;
                    try
                    {
                        // The adapter builds its own select command from the query text, and the
                        // @cid parameter is added to that command.
                        SqlDataAdapter da = new SqlDataAdapter(query, con);
                        da.SelectCommand.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                        dt.Locale = CultureInfo.InvariantCulture;
                        comss.CommandTimeout = 30;


                        if (con.State == System.Data.ConnectionState.Open)
                        {
                            con.Close();
                        }
                        con.Open();
                        da.Fill(dt);


                    }
                    catch (Exception ex)
                    {
                        // On failure the main update, and any rows written by earlier iterations,
                        // stay in place. Only the remaining steps are skipped.
                        UserDialogs.Instance.HideLoading();
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        return;
                    }
                }


                if (dt.Rows.Count > 0)
                {

                    using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
                    {
                        SqlCommand comss = new SqlCommand("update  commentstbl set STATUS = 'Y' where CID=@cid and id=@id", con);
                        comss.Parameters.AddWithValue("@cid", vehicleid.Text ?? "");
                        // The highest id is passed as the string from the first cell of the
                        // result.
                        comss.Parameters.AddWithValue("@id", dt.Rows[0][0].ToString());
                        comss.CommandTimeout = 30;
                        try
                        {
                            if (con.State == System.Data.ConnectionState.Closed)
                            {
                                con.Open();
                            }
                            comss.ExecuteNonQuery();

                            con.Close();

                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.HideLoading();
                            Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                            return;
                        }
                    }

                    // Values above Int32.MaxValue make Convert.ToInt32 throw an OverflowException
                    // here, and this line is outside any try block.
                    nextId = Convert.ToInt32(dt.Rows[0][0]) + 1;
                }

                else
                {
                    nextId = 1;
                }


                // This literal is concatenated into the SQL text. SQL Server converts it to a
                // datetime and adds it to getdate(), so xtr1 holds the server's current time plus
                // 5 hours 30 minutes.
                string time = "05:30:00";


                using (SqlConnection con = new SqlConnection("Data Source=203.0.113.10;Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
                {
                    // The new row has in_time set to the work name, roles fixed to 'MANAGER', and
                    // xtr2 and xtr3 set to '0'.
                    SqlCommand comss = new SqlCommand("INSERT INTO  commentstbl (CID,id,EMPLOYEENAME,comments,xtr1,xtr2,xtr3,in_time,roles) VALUES (@cid," +
                        "@id," +
                        "@employeename,@comments,getdate()+'" + time + "'," +
                        "'0','0',@intime,'MANAGER')", con);
                    comss.Parameters.AddWithValue("@cid", CID ?? "");
                    comss.Parameters.AddWithValue("@id", nextId.ToString());
                    comss.Parameters.AddWithValue("@employeename", EMPLOYEENAME);
                    // Every pair gets the same comment text from txtpaymentby.
                    comss.Parameters.AddWithValue("@comments", txtpaymentby.Text ?? "");
                    comss.Parameters.AddWithValue("@intime", roles);
                    comss.CommandTimeout = 30;
                    try
                    {
                        if (con.State == System.Data.ConnectionState.Closed)
                        {
                            con.Open();
                        }
                        comss.ExecuteNonQuery();

                        con.Close();

                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.HideLoading();
                        Android.Widget.Toast.MakeText(Android.App.Application.Context, ex.Message, Android.Widget.ToastLength.Long).Show();
                        return;
                    }
                }




            }




            // The loading indicator is hidden before the blocking server call below.
            UserDialogs.Instance.HideLoading();



            // Sends a synchronous GET to a server page, passing the id as Name, and reads the
            // response only to discard it. Any exception is swallowed, so navigation happens
            // whether or not the call succeeds.
            try
            {

            
            HttpWebResponse firebaseResponseCS;

            HttpWebRequest firebasetokensCS = (HttpWebRequest)WebRequest.Create("HTTPS://portal.example/MILEVANNO/ALLOCATION.aspx?Name=" + vehicleid.Text + "" + ""); ;
            using (firebaseResponseCS = (HttpWebResponse)firebasetokensCS.GetResponse())
            using (var firebasestreamRdrCS = new StreamReader(firebaseResponseCS.GetResponseStream()))
            {
            firebasestreamRdrCS.ReadToEnd();
            firebasestreamRdrCS.Close();
            firebaseResponseCS.Close();
            }

            }
            catch (Exception)
            {

            }




            // Replacing MainPage with a new AppShell for the same user drops this page and its
            // navigation stack.
            Application.Current.MainPage = new AppShell(App.UserName);
        }
        /// <summary>
        /// The override must return at once, so the confirm dialog is queued on the main thread.
        /// Returning true marks the back press as handled, which keeps the page open while the
        /// dialog shows. Answering Yes kills the process.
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
                        // Killing the current process ends the app immediately, without normal
                        // shutdown.
                        System.Diagnostics.Process.GetCurrentProcess().Kill();

                    }
                });
            }
            else
            {
                return false;
            }


            return true;


        }


        /// <summary>
        /// Holds the answer from the exit dialog. It only stays true on the path that kills the
        /// process.
        /// </summary>
        private bool bExit = false;
        /// <summary>
        /// WAV bytes from the last completed recording. It is null until RecordAudio stores audio,
        /// and its value chooses the submit flag in Button_Clicked_15.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Returns the tokens rows for the given cname, excluding tokens equal to '0'. Any error is
        /// swallowed, and an empty table is returned instead.
        /// </summary>
        public DataTable gettc(String a)
        {
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection("Data Source=203.0.113.20; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
            {

                String query = "select tokens from newdeviceacess  WHERE tokens!='0' and cname=@cname ";

                SqlCommand comss = new SqlCommand(query, con);
                comss.Parameters.AddWithValue("@cname", a ?? "");
                SqlDataAdapter da = new SqlDataAdapter(comss);
                dt.Locale = CultureInfo.InvariantCulture;
                comss.CommandTimeout = 30;
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    da.Fill(dt);
                    con.Close();
                }
                catch (Exception)
                {
                }
            }

            return dt;
        }


        /// <summary>
        /// Returns every KEYs row from KEYacess. As with gettc, errors give an empty table.
        /// </summary>
        public DataTable gettKEY()
        {
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection("Data Source=203.0.113.20; Initial Catalog=MILEVAN;Persist Security Info=True;connection timeout=30;User ID=YOUR_DB_USER;password=YOUR_DB_PASSWORD"))
            {

                String query = "select KEYs from KEYacess";

                SqlCommand comss = new SqlCommand(query, con);
                SqlDataAdapter da = new SqlDataAdapter(comss);
                dt.Locale = CultureInfo.InvariantCulture;
                comss.CommandTimeout = 30;
                try
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    da.Fill(dt);
                    con.Close();
                }
                catch (Exception)
                {
                }
            }

            return dt;
        }


        /// <summary>
        /// Builds a push message for one device token. The title comes from the subject box, the
        /// body from the comment box, and the four data keys are empty. Any exception while
        /// building or sending is swallowed.
        /// </summary>
        public void sendnotify(string tokens, string key)
        {
            try
            {
                string deviceToken = tokens;




                FCMBody sampleFcmBody = new FCMBody();
                FCMNotification notification = new FCMNotification();
                notification.title = txtnameofconfirm.Text;
                notification.body = txtpaymentby.Text;

                FCMData sampleData = new FCMData();
                sampleData.key1 = "";
                sampleData.key2 = "";
                sampleData.key3 = "";
                sampleData.key4 = "";
                sampleFcmBody.registration_ids = new string[] { deviceToken };
                sampleFcmBody.notification = notification;
                sampleFcmBody.data = sampleData;


                SendNotification(sampleFcmBody, key);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Serializes the body with Json.NET and posts it as JSON with a bearer authorization
        /// header. The PostAsync task is not awaited, so true only means the request was started,
        /// and false comes only from exceptions thrown before that point.
        /// </summary>
        public bool SendNotification(FCMBody fcmBody, string key)
        {
            try
            {
                //push
                string fcmJsonBody = JsonConvert.SerializeObject(fcmBody);

                HttpClient httpClient = new HttpClient();

                // The format string only inserts its single argument, so the header value is
                // "Bearer " followed by the key.
                string authorizationKey = string.Format("{0}", "Bearer " + key);

                // TryAddWithoutValidation adds the header without HttpClient checking its format.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authorizationKey);

                StringContent httpContent = new StringContent(fcmJsonBody);

                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");


                string address = "https://fcm.googleapis.com/V1/projects/your-project-id/messages:send";



                httpClient.PostAsync(address, httpContent);
                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }




        /// <summary>
        /// One button both starts and stops recording, depending on whether the recorder is
        /// currently recording.
        /// </summary>
        async void Record_Clicked(System.Object sender, System.EventArgs e)
        {
            await RecordAudio();
        }
        /// <summary>
        /// When not recording, the method starts a recording and awaits the task it returns, which
        /// completes when recording ends by stop, silence or the 15-second limit. While it waits,
        /// the button reads "Stop Recording". Otherwise it stops the current recording. After
        /// either path it copies the recorder's audio file into memory, writes a WAV header using
        /// the recorder's channel count, sample rate and bit depth, and keeps the bytes in buffer
        /// for submit.
        /// </summary>
        async Task RecordAudio()
        {
            try
            {
                if (!recorder.IsRecording)
                {
                    recorder.StopRecordingOnSilence = TimeoutSwitch.IsToggled; //will stop recording after 2 seconds (default)
                    // Both buttons are disabled while the recorder starts. Only the record button
                    // is re-enabled, so it can be used to stop.
                    RecordButton.IsEnabled = false;
                    PlayButton.IsEnabled = false;
                    var recordTask = await recorder.StartRecording();

                    RecordButton.Text = "Stop Recording";
                    RecordButton.IsEnabled = true;
                    await recordTask;
                    RecordButton.Text = "Record";
                    PlayButton.IsEnabled = true;
                }
                else
                {
                    //stop our recording
                    RecordButton.IsEnabled = false;
                    await recorder.StopRecording(true);
                    RecordButton.IsEnabled = true;
                }

                try
                {
                    if (recorder != null)
                    {
                        using (Stream stream = recorder.GetAudioFileStream())
                        {
                            // With no stream or an empty one, buffer keeps its previous value.
                            if (stream != null && stream.Length > 0)
                            {
                                using (MemoryStream headerStream = new MemoryStream())
                                {
                                    await stream.CopyToAsync(headerStream);
                                    headerStream.Seek(0, SeekOrigin.Begin);

                                    //NOTE: THIS CAN BE REMOVED JUST MAKING WAV FILE
                                    AudioFunctions.WriteWavHeader(headerStream, recorder.AudioStreamDetails.ChannelCount, recorder.AudioStreamDetails.SampleRate, recorder.AudioStreamDetails.BitsPerSample, -1);

                                    buffer = headerStream.ToArray();
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Errors while reading the audio are only logged, and buffer stays as it was.
                    Console.WriteLine("ERROR " + exception.Message);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        void Play_Clicked(System.Object sender, System.EventArgs e)
        {
            PlayAudio();
        }

        /// <summary>
        /// Plays the recorder's own audio file, if it has a path. Both buttons stay disabled until
        /// Player_FinishedPlaying runs.
        /// </summary>
        void PlayAudio()
        {
            try
            {
                String filePath = recorder.GetAudioFilePath();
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
        /// Raised by the player at the end of playback, for both the stored note and new
        /// recordings.
        /// </summary>
        private void Player_FinishedPlaying(object sender, EventArgs e)
        {
            PlayButton.IsEnabled = true;
            RecordButton.IsEnabled = true;
        }
    }
}
