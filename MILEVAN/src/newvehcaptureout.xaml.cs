/*
 * Handles checking a vehicle out. The constructor puts the passed vehicle id into a label and
 * loads up to three stored photo file names from `CustomerMaster_SP`, showing each one as a remote
 * image. Three button handlers follow the same flow: take a rear-camera photo, upload its bytes
 * and generated name under their own query flag (`updatedata16`, `17` or `18`), then preview it
 * locally. A fourth handler sends the out date, the time and the release details; on success it
 * opens a web page and replaces the app's main page. Every database call goes through the single
 * shared `cn` field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MILEVAN
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class newvehcaptureout : ContentPage
    {
        /// <summary>
        /// Shared connection wrapper for every command on this page. `GetData` returns a table, and
        /// a `SetData` result of 0 is treated as a failed write.
        /// </summary>
        DBConnection cn = new DBConnection();
        /// <summary>
        /// Holds the answer to the exit prompt. While it is false, each back press is intercepted
        /// and the user is asked again.
        /// </summary>
        bool bExit = false;
        public newvehcaptureout(string sa)
        {
            InitializeComponent();
            vehicleid.Text = sa.ToString();
            // Runs during construction, so the images are requested before the page is shown. The
            // returned string is ignored.
            getcaptureddataold(vehicleid.Text.ToString());
        }

        /// <summary>
        /// Precondition: `getdataOUT` must return at least one row with at least three columns,
        /// otherwise `Rows[0][n]` throws. Columns 0, 1 and 2 hold the file names for `vehimage`,
        /// `FROimage` and `REAimage`.
        /// </summary>
        public string getcaptureddataold(string asa)
        {
            DataTable dt;
            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "getdataOUT");
            cmd.Parameters.AddWithValue("@cid", asa.ToString().Trim() );
            dt = cn.GetData(cmd);
            // An empty column leaves that image with its XAML source. A value such as `a.jpg`
            // becomes the `crmfollowup` folder path followed by `a.jpg`.
            if (dt.Rows[0][0].ToString() != (""))
            {
                vehimage.Source = "HTTPS://MILEVAN.example/crmfollowup/" + dt.Rows[0][0]?.ToString();
            }
            if (dt.Rows[0][1].ToString() != (""))
            {
                FROimage.Source = "HTTPS://MILEVAN.example/crmfollowup/" + dt.Rows[0][1]?.ToString();
            }
            if (dt.Rows[0][2].ToString() != (""))
            {
                REAimage.Source = "HTTPS://MILEVAN.example/crmfollowup/" + dt.Rows[0][2]?.ToString();
            }

            // The result is always "0" and carries no status.
            return "0";
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The plugin must be initialized before its camera capability flags are read below.
            await CrossMedia.Current.Initialize();


            // The name is the GUID text followed directly by the current date in `dd-MMM-yy`, with
            // no separator, then `.JPEG`. The same name is saved in the album and sent as
            // `@imgData16PATH`, so the device file and the database record match.
            string name = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }

            // Returns null if the user cancels the camera, which the check below handles by doing
            // nothing.
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Images",
                Name = name,
                SaveToAlbum = true,
                CompressionQuality = 40,
                CustomPhotoSize = 35,
                PhotoSize = PhotoSize.Small,
                MaxWidthHeight = 2000,
                DefaultCamera = CameraDevice.Rear
            });
            if (file != null)
            {
                byte[] bytes = null;
                using (var memoryStream = new MemoryStream())
                using (var stream = file.GetStream())
                {
                    // The whole photo is read into memory so it can be sent as a single byte-array
                    // parameter. Both streams are disposed when the block ends.
                    stream.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata16");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData16", bytes);
                cmd.Parameters.AddWithValue("@imgData16PATH", name);
                // A result of 0 only shows a retry message. Execution continues and the preview
                // below is still updated.
                if (cn.SetData(cmd) == 0)
                {
                    await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                }
                // The factory opens a new stream from the photo each time the image needs one,
                // because the stream used for the upload was already disposed.
                vehimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
            }
            
        }
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();


            string name = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }

            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Images",
                Name = name,
                SaveToAlbum = true,
                CompressionQuality = 40,
                CustomPhotoSize = 35,
                PhotoSize = PhotoSize.Small,
                MaxWidthHeight = 2000,
                DefaultCamera = CameraDevice.Rear
            });
            if (file != null)
            {
                byte[] bytes = null;
                using (var memoryStream = new MemoryStream())
                using (var stream = file.GetStream())
                {
                    stream.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata17");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData17", bytes);
                cmd.Parameters.AddWithValue("@imgData17PATH", name);
                if (cn.SetData(cmd) == 0)
                {
                    await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                }
                FROimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
            }
        }
        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();


            string name = string.Format("{0}.JPEG", Guid.NewGuid() + DateTime.Now.ToString("dd-MMM-yy"));
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Message", "Photo Click is not Supported", "ok");
                return;
            }

            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Images",
                Name = name,
                SaveToAlbum = true,
                CompressionQuality = 40,
                CustomPhotoSize = 35,
                PhotoSize = PhotoSize.Small,
                MaxWidthHeight = 2000,
                DefaultCamera = CameraDevice.Rear
            });
            if (file != null)
            {
                byte[] bytes = null;
                using (var memoryStream = new MemoryStream())
                using (var stream = file.GetStream())
                {
                    stream.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }
                SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@qryflg", "updatedata18");
                cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
                cmd.Parameters.AddWithValue("@imgData18", bytes);
                cmd.Parameters.AddWithValue("@imgData18PATH", name);
                if (cn.SetData(cmd) == 0)
                {
                    await DisplayAlert("Message", "Image is not not Uploaded.. Try Again", "ok");
                }
                REAimage.Source = ImageSource.FromStream(() => { return file.GetStream(); });
            }
        }
        private async void Button_Clicked_15(object sender, EventArgs e)
        {
            // Combines the date picker, formatted as `dd-MMM-yy`, with the time picker's
            // `TimeSpan` in its default `hh:mm:ss` form. The resulting text is shown and also sent
            // as `@out_date`.
            datetimes.Text = dp.Date.ToString("dd-MMM-yy") + " " + ti.Time.ToString();

            SqlCommand cmd = new SqlCommand("[CustomerMaster_SP]", cn.con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@qryflg", "updateonout");
            cmd.Parameters.AddWithValue("@out_date", datetimes.Text);
            cmd.Parameters.AddWithValue("@cid", vehicleid.Text);
            cmd.Parameters.AddWithValue("@CONFARMATION", txtnameofconfirm.Text);
            cmd.Parameters.AddWithValue("@RECIVED_PERSON", txtreceivedperson.Text);
            cmd.Parameters.AddWithValue("@ID_PROOF", txtIdproof.Text);
            cmd.Parameters.AddWithValue("@Release_by_yardperson", txtrelbyyardperson.Text);
            cmd.Parameters.AddWithValue("@PAYMENT_BY", txtpaymentby.Text);
            
            // On failure the method returns and the page stays open, so the user can correct the
            // fields and press the button again.
            if (cn.SetData(cmd) == 0)
            {
                await DisplayAlert("Message", "Vehicle With ID " + vehicleid.Text + " is not OUT.. Try Again", "ok");
                return;
            }

            await DisplayAlert("Message", "Vehicle With ID " + vehicleid.Text + " Has Sucefully OUT.. Now Clear The List from Software !", "ok");
            // Opens only after the success alert has been dismissed, because that alert is awaited
            // first.
            await Browser.OpenAsync("HTTPS://MILEVAN.example/OUTPENDING_VEHICLE.aspx", BrowserLaunchMode.SystemPreferred);
            
            // Replacing the main page discards this page and its navigation stack, so the user
            // cannot return to it.
            Application.Current.MainPage = new AppShell(App.UserName);
        }
        /// <summary>
        /// Returning true suppresses the default back behaviour. The prompt runs later on the main
        /// thread, so the method returns before the user has answered.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The base result is discarded; this method's own return value decides whether the
            // back press is handled.
            base.OnBackButtonPressed();
            if (!bExit)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bExit = await DisplayAlert("MILEVAN", "Are you sure you want to exit the App ? ", "Yes", "No");
                    if (bExit)
                    {
                        // Ends the process immediately, with no further page or lifecycle
                        // handling.
                        System.Diagnostics.Process.GetCurrentProcess().Kill(); // to close app in android
                    }

                });
            }
            else
            {
                // Reached only when `bExit` is already true, and it lets the platform handle the
                // back press.
                return false;
            }
            return true;
        }
    }
}
