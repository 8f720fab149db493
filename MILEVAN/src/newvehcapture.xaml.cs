/*
 * Lets a user photograph a vehicle from fifteen angles and record one short video, sending each
 * capture to a database through one stored procedure and showing it in a slot on the page. The
 * constructor takes the vehicle id, shows it, and loads the stored file names of earlier captures
 * so each slot can point at a web address. Every photo handler follows the same path: open the
 * rear camera, copy the photo into a byte array, send the bytes and a generated file name under a
 * slot-specific query flag, then preview the bytes in that slot. All database calls share the one
 * connection field and are keyed by the id shown in the vehicleid control. A closing handler opens
 * a web page and replaces the app shell, and the back button asks before ending the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Media;
using System.IO.Compression;
using System.Data.SqlClient;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Data;
using Xamarin.Essentials;
using Acr.UserDialogs;

namespace MILEVAN
{
     [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class newvehcapture : ContentPage
    {
        /// <summary>
        /// Starts false and is set only by the exit dialog in OnBackButtonPressed; it becomes true
        /// only when the user answers Yes.
        /// </summary>
        bool bExit;
        /// <summary>
        /// sa is the vehicle id. Field initializers, including cn, run before this body, so the
        /// connection exists when getcaptureddataold is called here. InitializeComponent must come
        /// first because it creates vehicleid and every image control that later code writes to.
        /// </summary>
        public newvehcapture(string sa)
        {
            InitializeComponent();
            vehicleid.Text = sa.ToString();
            // Runs synchronously while the page is built, so the page is not ready until the
            // database call returns. The returned string is ignored.
            getcaptureddataold(vehicleid.Text.ToString());
        }

        /// <summary>
        /// Expects the getdata result to have at least one row with at least sixteen columns in a
        /// fixed order: columns 0 to 14 hold photo file names for the fifteen slots and column 15
        /// holds the video name. With no rows, Rows[0] throws IndexOutOfRangeException. A DBNull
        /// cell turns into an empty string through ToString, so null and empty both leave that slot
        /// as it is.
        /// </summary>
        public string getcaptureddataold(string asa)
        {
            DataTable dtstable;
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getdata");
            cmd.Parameters.AddWithValue("@cid", asa.ToString().Trim());
            // The table from cn.GetData; only its first row is read below.
            dtstable = cn.GetData(cmd);
            if (dtstable.Rows[0][0].ToString() != "")
            {
                // Assigning a string to Source goes through ImageSource's implicit conversion,
                // which treats an absolute http(s) address as a web image. The stored name is
                // appended to a fixed base path, so it must be exactly the imageguid value the
                // upload handlers send.
                vehimage.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][0];
            }
            if (dtstable.Rows[0][1].ToString() != "")
            {
                // Column 1 fills the slot that Button_Clicked_1 uploads to, and the same pairing
                // holds for each column below: column k goes with the handler that sends
                // updatedata(k+1).
                FROimage.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][1];
            }
            if (dtstable.Rows[0][2].ToString() != "")
            {
                REAimage.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][2];
            }
            if (dtstable.Rows[0][3].ToString() != "")
            {
                LEFimage.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][3];
            }
            if (dtstable.Rows[0][4].ToString() != "")
            {
                RIGimage.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][4];
            }
            if (dtstable.Rows[0][5].ToString() != "")
            {
                // Columns 5 to 14 feed the numbered slots imgsix to imgfifteen, uploaded by
                // Button_Clicked_5 to Button_Clicked_14.
                imgsix.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][5];
            }
            if (dtstable.Rows[0][6].ToString() != "")
            {
                imgseven.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][6];
            }
            if (dtstable.Rows[0][7].ToString() != "")
            {
                imgeight.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][7];
            }
            if (dtstable.Rows[0][8].ToString() != "")
            {
                imgnine.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][8];
            }
            if (dtstable.Rows[0][9].ToString() != "")
            {
                imgten.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][9];
            }
            if (dtstable.Rows[0][10].ToString() != "")
            {
                imgeleven.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][10];
            }
            if (dtstable.Rows[0][11].ToString() != "")
            {
                imgtwelve.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][11];
            }
            if (dtstable.Rows[0][12].ToString() != "")
            {
                imgthirteen.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][12];
            }
            if (dtstable.Rows[0][13].ToString() != "")
            {
                imgfourteen.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][13];
            }
            if (dtstable.Rows[0][14].ToString() != "")
            {
                imgfifteen.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][14];
            }
            if (dtstable.Rows[0][15].ToString() != "")
            {
                // Column 15 holds the name sent with videodata20 by Button_Clicked_15.
                videoss.Source = "HTTPS://vehiclecapture.example/crmfollowup/" + dtstable.Rows[0][15];
            }

            // Always returns "0" whatever the data was; no caller in this class reads it.
            return "0";
        }



        /// <summary>
        /// Captures the photo for the first slot (vehimage, column 0 on reload) and uploads it with
        /// the updatedata1 flag. The other fourteen photo handlers repeat these steps and change
        /// only the flag, the parameter names and the target control.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Initialize must complete before the availability properties below are read.
            await CrossMedia.Current.Initialize();
            // The name is a GUID in its default 36-character hyphenated form, followed by the
            // current date as two-digit day, abbreviated month name and two-digit year, then
            // ".JPEG". The month name follows the device culture. The same string names the camera
            // file and is stored in the database as the path.
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            // Both a camera and photo support are required; otherwise the user sees an alert and
            // nothing is uploaded.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                // SaveToAlbum keeps a copy in the device gallery and Directory groups it under
                // Images. PhotoSize.Small chooses a preset scale, so CustomPhotoSize, which the
                // plugin uses only with PhotoSize.Custom, has no effect here. ConfigureAwait(true)
                // resumes on the UI context, which the later control updates need.
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                // TakePhotoAsync returns null when the user backs out of the camera, and the
                // handler then ends silently.
                if (file != null)
                {
                    byte[] imageData = null;

                    // The whole photo is copied into one array, and both streams are disposed
                    // before the upload, so the database call and the preview do not hold the
                    // camera file open.
                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    // Each call creates a new command on the shared cn.con. The flag picks the
                    // stored procedure branch, and the numbered parameter names must match what
                    // that branch expects for slot 1.
                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata1");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData1", imageData);
                    cmd.Parameters.AddWithValue("@imgData1PATH", imageguid);
                    // A SetData result of 0 counts as a failed upload. The alert is informational
                    // only: the preview below is set whether or not the upload succeeded.
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    // The preview reads the bytes that were sent, so it still shows after the
                    // captured file is let go below.
                    vehimage.Source = ImageSource.FromStream(
                      () =>
                      {
                          // The factory is called each time the image loads, and each call wraps
                          // the same array in a fresh stream, so a stream already read to the end
                          // is never reused.
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;
                }
            }
        }

        /// <summary>
        /// Holds the table last returned by getdatsss; that method replaces it on every call.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// The single connection wrapper shared by every query in this page. Its con is passed to
        /// each SqlCommand, and its GetData and SetData run them.
        /// </summary>
        DBConnection cn = new DBConnection();

        /// <summary>
        /// Slot 11: sends flag updatedata11 with imgData11 and previews in imgeleven, matching
        /// column 10 on reload.
        /// </summary>
        private async void Button_Clicked_10(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The flag number and both parameter names must change together when a slot is
                    // added or renumbered, or the procedure stores the photo under the wrong slot.
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata11");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData11", imageData);
                    cmd.Parameters.AddWithValue("@imgData11PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgeleven.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;
                }
            }
        }

        /// <summary>
        /// Slot 12: sends flag updatedata12 and previews in imgtwelve, matching column 11 on
        /// reload.
        /// </summary>
        private async void Button_Clicked_11(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata12");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData12", imageData);
                    cmd.Parameters.AddWithValue("@imgData12PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgtwelve.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;
                }
            }
        }

        /// <summary>
        /// Slot 13: sends flag updatedata13 and previews in imgthirteen, matching column 12 on
        /// reload.
        /// </summary>
        private async void Button_Clicked_12(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata13");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData13", imageData);
                    cmd.Parameters.AddWithValue("@imgData13PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgthirteen.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;
                }
            }
        }

        /// <summary>
        /// Slot 14: sends flag updatedata14 and previews in imgfourteen, matching column 13. It
        /// returns early when no camera is available instead of using an else branch, which gives
        /// the same behavior.
        /// </summary>
        private async void Button_Clicked_13(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                // Leaving here skips the capture entirely, just as the else branch does in the
                // other handlers.
                return;
            }
            var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
           new Plugin.Media.Abstractions.StoreCameraMediaOptions()
           {
               SaveToAlbum = true,
               Directory = "Images",
               Name = imageguid,
               CompressionQuality = 40,
               CustomPhotoSize = 35,
               PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
               MaxWidthHeight = 2000,
               DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
           }).ConfigureAwait(true);

            if (file != null)
            {
                byte[] imageData = null;

                using (var memoryStream = new MemoryStream())
                using (var stream = file.GetStream())
                {
                    stream.CopyTo(memoryStream);
                    imageData = memoryStream.ToArray();
                }

                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata14");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData14", imageData);
                cmd.Parameters.AddWithValue("@imgData14PATH", imageguid);
                if (cn.SetData(cmd) == 0)
                {
                    await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                }
                imgfourteen.Source = ImageSource.FromStream(
                  () =>
                  {
                      return new MemoryStream(imageData);
                  }
               );
                file = null;

            }
        }

        /// <summary>
        /// Slot 15: sends flag updatedata15 and previews in imgfifteen, matching column 14. Unlike
        /// the other photo handlers, it shows a loading overlay while the upload runs.
        /// </summary>
        private async void Button_Clicked_14(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    // The overlay is shown only after a photo has been taken, so cancelling the
                    // camera never leaves it on screen.
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("MILEVAN Loading Please Wait.....");

                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata15");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData15", imageData);
                    cmd.Parameters.AddWithValue("@imgData15PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        // When the upload returns 0, this alert appears while the loading overlay
                        // is still showing; the overlay is hidden afterwards.
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgfifteen.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    // Hidden only after the preview is assigned.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    file = null;
                }
            }
        }

        /// <summary>
        /// Deflates the bytes with the raw Deflate format, which has no zlib or gzip header, so the
        /// reader must inflate with a matching DeflateStream. Disposing the DeflateStream writes
        /// its final block and also closes output. ToArray still returns the contents of a closed
        /// MemoryStream, so reading output after the using block is valid. A null array throws
        /// NullReferenceException at data.Length.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (DeflateStream dstream = new DeflateStream(output, System.IO.Compression.CompressionLevel.Optimal))
            {
                dstream.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Runs the getclientdetailscompIMG query for the given id. It stores the result in the dt
        /// field and returns that same table object, so a caller holding it sees the instance that
        /// a later call replaces.
        /// </summary>
        public DataTable getdatsss(string name)
        {
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getclientdetailscompIMG");
            cmd.Parameters.AddWithValue("@cid", name);
            dt = cn.GetData(cmd);
            return dt;
        }





        /// <summary>
        /// Slot 2: sends flag updatedata2 with imgData2 and previews in FROimage, matching column 1
        /// on reload.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata2");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData2", imageData);
                    cmd.Parameters.AddWithValue("@imgData2PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    FROimage.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;
                }
            }
        }

        /// <summary>
        /// Slot 3: sends flag updatedata3 and previews in REAimage, matching column 2 on reload.
        /// </summary>
        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata3");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData3", imageData);
                    cmd.Parameters.AddWithValue("@imgData3PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    REAimage.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;

                }
            }
        }

        /// <summary>
        /// Slot 4: sends flag updatedata4 and previews in LEFimage, matching column 3 on reload.
        /// </summary>
        private async void Button_Clicked_3(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata4");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData4", imageData);
                    cmd.Parameters.AddWithValue("@imgData4PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    LEFimage.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;

                }
            }
        }

        /// <summary>
        /// Slot 5: sends flag updatedata5 and previews in RIGimage, matching column 4 on reload.
        /// </summary>
        private async void Button_Clicked_4(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata5");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData5", imageData);
                    cmd.Parameters.AddWithValue("@imgData5PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    RIGimage.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;

                }
            }
        }

        /// <summary>
        /// Slot 6: sends flag updatedata6 and previews in imgsix, matching column 5. It uses an
        /// early return for the no-camera case, the same way Button_Clicked_13 does.
        /// </summary>
        private async void Button_Clicked_5(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }

            var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
           new Plugin.Media.Abstractions.StoreCameraMediaOptions()
           {
               SaveToAlbum = true,
               Directory = "Images",
               Name = imageguid,
               CompressionQuality = 40,
               CustomPhotoSize = 35,
               PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
               MaxWidthHeight = 2000,
               DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
           }).ConfigureAwait(true);

            if (file != null)
            {
                byte[] imageData = null;

                using (var memoryStream = new MemoryStream())
                using (var stream = file.GetStream())
                {
                    stream.CopyTo(memoryStream);
                    imageData = memoryStream.ToArray();
                }

                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata6");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData6", imageData);
                cmd.Parameters.AddWithValue("@imgData6PATH", imageguid);
                if (cn.SetData(cmd) == 0)
                {
                    await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                }
                imgsix.Source = ImageSource.FromStream(
                  () =>
                  {
                      return new MemoryStream(imageData);
                  }
               );
                file = null;

            }
        }

        /// <summary>
        /// Slot 7: sends flag updatedata7 and previews in imgseven, matching column 6 on reload.
        /// </summary>
        private async void Button_Clicked_6(object sender, EventArgs e)
        {

            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata7");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData7", imageData);
                    cmd.Parameters.AddWithValue("@imgData7PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgseven.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;

                }
            }
        }

        /// <summary>
        /// Slot 8: sends flag updatedata8 and previews in imgeight, matching column 7 on reload.
        /// </summary>
        private async void Button_Clicked_7(object sender, EventArgs e)
        {

            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata8");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData8", imageData);
                    cmd.Parameters.AddWithValue("@imgData8PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgeight.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;

                }
            }
        }

        /// <summary>
        /// Slot 9: sends flag updatedata9 and previews in imgnine, matching column 8 on reload.
        /// </summary>
        private async void Button_Clicked_8(object sender, EventArgs e)
        {

            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata9");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData9", imageData);
                    cmd.Parameters.AddWithValue("@imgData9PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgnine.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;

                }
            }
        }

        /// <summary>
        /// Slot 10: sends flag updatedata10 and previews in imgten, matching column 9 on reload.
        /// </summary>
        private async void Button_Clicked_9(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            string imageguid = $"{Guid.NewGuid()}{DateTime.Now.ToString("dd-MMM-yy")}.JPEG";
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
            }
            else
            {
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    SaveToAlbum = true,
                    Directory = "Images",
                    Name = imageguid,
                    CompressionQuality = 40,
                    CustomPhotoSize = 35,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                    MaxWidthHeight = 2000,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                }).ConfigureAwait(true);

                if (file != null)
                {
                    byte[] imageData = null;

                    using (var memoryStream = new MemoryStream())
                    using (var stream = file.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                        imageData = memoryStream.ToArray();
                    }

                    SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@qryflg", "updatedata10");
                    cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                    cmd.Parameters.AddWithValue("@imgData10", imageData);
                    cmd.Parameters.AddWithValue("@imgData10PATH", imageguid);
                    if (cn.SetData(cmd) == 0)
                    {
                        await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                    }
                    imgten.Source = ImageSource.FromStream(
                      () =>
                      {
                          return new MemoryStream(imageData);
                      }
                   );
                    file = null;

                }
            }
        }

        /// <summary>
        /// Records a short video, reads the saved file back from disk and uploads its bytes with
        /// the videodata20 flag, then points the video control at the local file. Its name is built
        /// differently from the photo names.
        /// </summary>
        private async void Button_Clicked_15(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            // Converts the 16 GUID bytes to Base64, which gives 24 characters ending in "==". The
            // character class includes the range from & to /, which covers '+' and '/', and it
            // also lists '='. So every non-alphanumeric Base64 character is removed, leaving at
            // most 22 letters and digits.
            string _guid = System.Text.RegularExpressions.Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[@%&-/+=]", "");
            // The same date suffix as the photo names is added, then ".mp4". This value is stored
            // as the video path that column 15 returns on reload.
            string imageguid = $"{_guid}{DateTime.Now.ToString("dd-MMM-yy")}.mp4";
            // Checks video support rather than photo support; a device may allow one and not the
            // other.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
            {
                await DisplayAlert("Message", "Video Click is not Supported", "ok");
            }
            else
            {
                // DesiredLength asks the camera to stop at 14 seconds, and Low quality keeps the
                // file small, because the whole clip is read into memory and sent in one
                // parameter.
                var mediaFile = await CrossMedia.Current.TakeVideoAsync(new Plugin.Media.Abstractions.StoreVideoOptions()
                {
                    Name = imageguid,
                    CompressionQuality = 40,
                    SaveToAlbum = true,
                    Directory = "Images",
                    DesiredLength = TimeSpan.FromSeconds(14),
                    Quality = Plugin.Media.Abstractions.VideoQuality.Low
                }).ConfigureAwait(true); ;
                // TakeVideoAsync returns null when the user cancels; nothing is uploaded and the
                // preview is unchanged.
                if (mediaFile == null)
                    return;
                // The saved path is written into the entry field, and the next lines and the
                // preview read it back from there, so that field's text must stay the file path.
                entVideoUrl.Text = mediaFile.Path;
                byte[] filedata = null;
                // Loads the entire recording into one array before the upload.
                filedata = File.ReadAllBytes(entVideoUrl.Text);

                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "videodata20");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@videodata20", filedata);
                cmd.Parameters.AddWithValue("@videodata20PATH", imageguid);
                // As with the photos, a 0 result only triggers the alert; the preview is still
                // set.
                if (cn.SetData(cmd) == 0)
                {
                    await DisplayAlert("Message", "Video is not not Uploaded.. Try Again", "ok");
                }
                // Plays from the local file path, not from the uploaded bytes or the web address
                // that getcaptureddataold uses.
                videoss.Source = entVideoUrl.Text;
            }
        }



        /// <summary>
        /// Finishes the capture session: after the alert it opens the pending-vehicle web page in
        /// the system browser, then replaces the app's root page.
        /// </summary>
        private async void Button_Clicked_16(object sender, EventArgs e)
        {

            await DisplayAlert("Message", "Data Submit SucessFully Now CLEAR THE LIst from Software TO GET IMAGE !", "ok");
            await Browser.OpenAsync(new Uri("HTTPS://vehiclecapture.example/PENDING_VEHICLE.aspx"), BrowserLaunchMode.SystemPreferred);
            // Setting MainPage discards this page and its navigation stack. A new shell is built
            // with the user name kept on App, so returning here requires constructing the page
            // again with a vehicle id.
            Application.Current.MainPage = new AppShell(App.UserName);
        }

        /// <summary>
        /// Turns the hardware back button into an exit prompt for the whole app instead of a normal
        /// back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The base result is not used; the return value is decided below.
            base.OnBackButtonPressed();
            if (bExit == false)
            {
                // DisplayAlert is asynchronous, but this override must return synchronously. So
                // the dialog is queued on the main thread, and the method returns true at once to
                // cancel the default back action while the user decides.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Answering No leaves bExit false, so the next back press asks again.
                    bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                    if (bExit == true)
                    {
                        // Ends the process immediately, without the normal app lifecycle such as
                        // sleep or the page disappearing events.
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                });
            }
            else
            {
                // Reached only when bExit is already true. Returning false lets the default back
                // behavior run.
                return false;
            }
            // Returning true marks the back press as handled, so the page stays while the dialog
            // is open.
            return true;
        }
    }
}
