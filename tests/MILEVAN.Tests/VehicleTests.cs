/*
 * Exercises the vehicle pages reached by route: the pending list with its capture page, the exit
 * capture page, the all-in/out tabs and the bank filter. Every company, vehicle and user name
 * inserted carries the instance's eight-character id, so rows from other runs in the shared table
 * do not match its searches. The constructor writes a six-byte file and points both camera
 * variables at it, which lets Stored recognise a camera-filled slot by its length; Dispose clears
 * the variables. Helpers insert a vehicle and return its id, open an approved device on a route,
 * type into an entry found by its label, and check that each search box filters on its own.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using MILEVAN.Views;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace MILEVAN.Tests
{
    // Pending Images/Out (capture, exit), ALL IN OUT and Bank filter, reached by route (the menu hides
    // them); the camera and video camera hand over a small file made here.
    [Collection("db")]
    public class VehicleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own id suffix.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        public VehicleTests()
        {
            // The file sits in a fixed temp folder and is rewritten by each test's constructor.
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MILEVAN-vehicle-media")).FullName, "car");
            File.WriteAllBytes(file, new byte[] { 137, 80, 78, 71, 13, 10 });
            // The camera and video camera both hand over this same file, so every stored photo and
            // the video are six bytes long.
            Environment.SetEnvironmentVariable("MILEVAN_CAMERA", file);
            Environment.SetEnvironmentVariable("MILEVAN_VIDEO", file);
        }

        public void Dispose()
        {
            // Setting the variables to null removes them from the process environment after each
            // test.
            Environment.SetEnvironmentVariable("MILEVAN_CAMERA", null);
            Environment.SetEnvironmentVariable("MILEVAN_VIDEO", null);
        }

        // A vehicle of the company, contract "CN-" + vehicle no; returns its id.
        static string Vehicle(string company, string vehicle, string state = "INWARD", string photo = null)
        {
            // The contract number "CN-" plus the vehicle number goes in PAYMENT_BY and the vehicle
            // number in CONFARMATION. The photo path goes in the slot-16 path column, or DBNull
            // when none is given.
            Phone.Sql("insert into customermaster(Cname,PAYMENT_BY,CONFARMATION,inward_outward,in_date,imgData16PATH) values(@p0,@p1,@p2,@p3,now(),@p4)",
                company, "CN-" + vehicle, vehicle, state, (object)photo ?? DBNull.Value);
            // The vehicle number carries the id suffix, so this lookup finds exactly the row just
            // inserted.
            return Phone.Sql("select CID from customermaster where CONFARMATION=@p0", vehicle).Rows[0][0].ToString();
        }

        static ConsoleDevice Open(string user, string route)
        {
            // A fresh device id for each call gives every opened page its own approval row.
            var device = "veh-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Phone.Approve(device, user);
            var phone = Phone.Start(device);
            // "route" navigates straight to the page, since the menu does not list these pages.
            phone.Do("route " + route);
            return phone;
        }

        static string Type(ConsoleDevice device, string entry, string text)
        {
            // Number finds the entry whose rendering begins with "entry (" plus the label. The
            // screen is rendered again after typing so callers can check the filtered list.
            device.Do("type " + device.Number("entry (" + entry) + " " + text);
            return device.Render();
        }

        // Each box filters the whole list by itself: the vehicle box finds a, then the contract box b.
        static void Searches(ConsoleDevice device, string a, string b)
        {
            // The search text is typed in lower case, so the check also shows that the filter
            // ignores case.
            var screen = Type(device, "Vehicle No", a.ToLower());
            Assert.True(screen.Contains("label: " + a) && !screen.Contains("label: " + b), screen);
            // The vehicle box still holds a's text, so seeing b and not a proves the contract box
            // replaces that filter instead of combining with it.
            screen = Type(device, "Contract No", "cn-" + b.ToLower());
            Assert.True(screen.Contains("label: " + b) && !screen.Contains("label: " + a), screen);
        }

        static DataRow Row(string cid) => Phone.Sql("select * from customermaster where CID=@p0", cid).Rows[0];

        // The file names stored in the slots, each with the camera's 6 bytes.
        static string[] Stored(DataRow row, params int[] slots) =>
            slots.Select(n => (row["imgData" + n] as byte[])?.Length == 6 ? row["imgData" + n + "PATH"] as string : null).ToArray();

        [Fact]
        public void Pending_images_lists_the_vehicles_in_with_searches_and_opens_capture()
        {
            Vehicle("bank" + id, "KA" + id);
            // Only this vehicle is left visible after Searches, so Capture Photos acts on it and
            // the capture page shows its id as the first label.
            var cid = Vehicle("bank" + id, "TN" + id);
            var device = Open("clerk" + id, "vehicleCapture");
            Searches(device, "KA" + id, "TN" + id);
            device.Tap("Capture Photos");
            Assert.Contains("== newvehcapture: Vehicle Capture ==\n[1] label: " + cid + "\n", device.Render());
        }

        [Fact]
        public void Capture_shows_stored_photos_stores_each_photo_and_the_video_and_submit_reloads()
        {
            var cid = Vehicle("bank" + id, "MH" + id);
            // Presets a slot-3 photo name and a video name so the capture page must show the
            // stored media from the server.
            Phone.Sql("update customermaster set imgData3PATH=@p0, videodata20PATH=@p1 where CID=@p2", "rear" + id + ".jpg", "clip" + id + ".mp4", cid);
            var device = Open("clerk" + id, "vehicleCapture");
            Type(device, "Vehicle No", "mh" + id);
            device.Tap("Capture Photos");
            // Control 7 is the slot-3 preview, loaded from the stored name.
            Assert.Contains("[7] image: https://vehiclecapture.example/crmfollowup/rear" + id + ".jpg", device.Render());
            Assert.Contains("video: HTTPS://vehiclecapture.example/crmfollowup/clip" + id + ".mp4", device.Shown);
            // Each button fills one of the fifteen photo slots; no alert afterwards means every
            // store found the row.
            foreach (var button in new[] { "Vehicle Images(Front)", "Inventory", "REAR", "LEFT", "RIGHT", "INTERIOR FRONT", "ENGINE", "CHASIS",
                         "INTERIOR REAR", "SPEEDOMETER", "SPARE", "TRYE1", "TRYE2", "TRYE3", "TRYE4" })
                device.Tap(button);
            Assert.Null(device.Alert);
            Assert.Equal(15, device.Render().Split('\n').Count(line => line.EndsWith("image: picture")));
            // The fifteenth preview is a stream source holding the camera's six bytes.
            var preview = (StreamImageSource)((Page)device.ShownPage).FindByName<Image>("imgfifteen").Source;
            using (var stream = preview.Stream(default).Result)
                Assert.Equal(6, stream.Length);
            device.Tap("Capture video");
            var row = Row(cid);
            // All fifteen slots hold six bytes and a ".JPEG" name, and Distinct counting fifteen
            // proves no two slots share a name.
            Assert.Equal(15, Stored(row, Enumerable.Range(1, 15).ToArray()).Where(name => name?.EndsWith(".JPEG") == true).Distinct().Count());
            Assert.Equal(6, ((byte[])row["videodata20"]).Length);
            // The video's stored name is shown as a path under the local media folder.
            Assert.Contains("/MILEVAN-media/Images/" + row["videodata20PATH"] + "\n", device.Render());
            device.Tap("SUBMIT");
            Assert.Equal("Data Submit SucessFully Now CLEAR THE LIst from Software TO GET IMAGE !", device.Alert.Message);
            device.Do("answer ok");
            // Submit's alert is followed by the browser opening the pending list and a return to
            // the dashboard.
            Assert.Contains("browser: https://vehiclecapture.example/PENDING_VEHICLE.aspx", device.Shown);
            Assert.IsType<AboutPage>(device.ShownPage);
        }

        [Fact]
        public void The_photos_alert_only_when_nothing_was_stored()
        {
            var cid = Vehicle("bank" + id, "GJ" + id);
            var device = Open("clerk" + id, "vehicleCapture");
            Type(device, "Vehicle No", "gj" + id);
            device.Tap("Capture Photos");
            // Deleting the row after the page has opened leaves each store with nothing to update,
            // so both front and rear must alert.
            Phone.Sql("delete from customermaster where CID=@p0", cid);
            device.Tap("Vehicle Images(Front)");
            Assert.Equal("Image is not not Uploaded.. Try Again", device.Alert.Message);
            device.Do("answer ok");
            device.Tap("REAR");
            Assert.Equal("Image is not not Uploaded.. Try Again", device.Alert.Message);
            device.Do("answer ok");
        }

        [Fact]
        public void Vehicle_exit_stores_the_exit_photos_and_sends_the_out_entries()
        {
            // The photo path lands in the slot-16 path column, which the exit page shows as
            // control 3.
            var cid = Vehicle("bank" + id, "AP" + id, photo: "out" + id + ".jpg");
            var device = Open("clerk" + id, "vehicleCapture");
            Type(device, "Vehicle No", "ap" + id);
            device.Tap("Out Vehicle");
            Assert.IsType<newvehcaptureout>(device.ShownPage);
            Assert.Contains("[3] image: https://milevan.example/crmfollowup/out" + id + ".jpg", device.Render());
            // While updates are refused, both the photo store and OUT alert, and the page stays
            // open for a retry.
            using (Phone.Refuse("customermaster", "update"))
            {
                device.Tap("Vehicle Photo");
                Assert.Equal("Image is not not Uploaded.. Try Again", device.Alert.Message);
                device.Do("answer ok");
                device.Tap("OUT");
                Assert.Equal("Vehicle With ID " + cid + " is not OUT.. Try Again", device.Alert.Message);
                device.Do("answer ok");
            }
            Assert.IsType<newvehcaptureout>(device.ShownPage);
            foreach (var button in new[] { "Vehicle Photo", "Release Letter", "Documents" })
                device.Tap(button);
            // After the refusal ends, the three exit buttons fill slots 16 to 18 with ".JPEG"
            // names.
            Assert.All(Stored(Row(cid), 16, 17, 18), name => Assert.EndsWith(".JPEG", name));
            // The date and time pickers are found by number and set before the entries are filled.
            device.Do("date " + device.Number("date:") + " 2024-03-15", "time " + device.Number("time:") + " 14:30");
            var entries = new[] { "Name_Of_Confirmation", "Vehicle Received Person", "Id Proof", "Realase by Yard Person", "Payment By" };
            // Each entry gets its first two letters plus the id, so every stored value is distinct
            // and traceable to its entry.
            foreach (var entry in entries)
                Type(device, entry, entry.Substring(0, 2) + id);
            device.Tap("OUT");
            Assert.Equal("Vehicle With ID " + cid + " Has Sucefully OUT.. Now Clear The List from Software !", device.Alert.Message);
            device.Do("answer ok");
            Assert.Contains("browser: HTTPS://MILEVAN.example/OUTPENDING_VEHICLE.aspx", device.Shown);
            Assert.IsType<AboutPage>(device.ShownPage);
            var row = Row(cid);
            // out_date comes back as text in dd-MMM-yy HH:mm:ss form and the state as OUTWARD. The
            // five entries land in order in CONFARMATION, RECIVED_PERSON, ID_PROOF,
            // Release_by_yardperson and PAYMENT_BY.
            Assert.Equal(new object[] { "15-Mar-24 14:30:00", "OUTWARD" }.Concat(entries.Select(entry => entry.Substring(0, 2) + id)),
                new[] { "out_date", "inward_outward", "CONFARMATION", "RECIVED_PERSON", "ID_PROOF", "Release_by_yardperson", "PAYMENT_BY" }.Select(c => row[c]));
        }

        [Fact]
        public void All_in_out_shows_the_companys_entries_and_exits_with_searches_and_details()
        {
            // The user name doubles as the company name, so the page lists only these four
            // vehicles, two in each state.
            var user = "yardco" + id;
            Vehicle(user, "UP" + id);
            var inCid = Vehicle(user, "UK" + id);
            Vehicle(user, "HR" + id, "OUTWARD");
            var outCid = Vehicle(user, "WB" + id, "OUTWARD");
            Vehicle("other" + id, "PB" + id);
            var device = Open(user, "ALLINOUT");
            var screen = device.Render();
            // Both tab counts are 2, and the other company's vehicle is not shown.
            Assert.True(screen.Contains("tabs: *(1) VEHICLE ENTRY (2)  (2) VEHICLE EXIT(2)") && !screen.Contains("PB" + id), screen);
            Searches(device, "UP" + id, "UK" + id);
            device.Tap("Details");
            // Details on an entry opens the login page with the selected vehicle's id as Name; the
            // exit tab opens its own login page.
            Assert.Contains("browser: https://crm-portal.example/LOGIN1.ASPX?Name=" + inCid, device.Shown);
            device.Do("tab 2");
            Searches(device, "HR" + id, "WB" + id);
            device.Tap("Details");
            Assert.Contains("browser: https://portal.example/LOGIN1.ASPX?Name=" + outCid, device.Shown);
            // A user whose device record is gone by then still opens the page.
            Phone.Approve("gone" + id, "gone" + id);
            device = Phone.Start("gone" + id);
            // The device row is deleted after the start but before the route, so the page must
            // open without it.
            Phone.Sql("delete from newdeviceacess where userid=@p0", "gone" + id);
            device.Do("route ALLINOUT");
            Assert.IsType<ALLINOUT>(device.ShownPage);
        }

        // Each page names its own users for whom it counts or lists every company's vehicles.
        [Theory]
        [InlineData("jordan", true, false, false)]
        [InlineData("demoadmin", false, true, false)]
        [InlineData("sampleuser", false, false, true)]
        [InlineData("yard1", true, true, true)]
        public void Named_users_see_all_companies_where_each_page_names_them(string user, bool countAll, bool entriesAll, bool exitsAll)
        {
            Vehicle("other" + id, "IN" + id);
            Vehicle("other" + id, "EX" + id, "OUTWARD");
            // Count mirrors each page's rule: with countAll it counts every company's rows in that
            // state, otherwise only rows whose company is the user.
            int Count(string state) => Convert.ToInt32(Phone.Sql("select count(*) from customermaster where inward_outward=@p0 and (@p1 or Cname=@p2)",
                state, countAll, user).Rows[0][0]);
            var device = Open(user, "ALLINOUT");
            Assert.Contains("tabs: *(1) VEHICLE ENTRY (" + Count("INWARD") + ")  (2) VEHICLE EXIT(" + Count("OUTWARD") + ")", device.Render());
            // Whether another company's inward vehicle can be found shows whether the entry tab
            // lists every company for this user.
            Assert.Equal(entriesAll, Type(device, "Vehicle No", "in" + id).Contains("label: IN" + id));
            device.Do("tab 2");
            Assert.Equal(exitsAll, Type(device, "Vehicle No", "ex" + id).Contains("label: EX" + id));
        }

        [Fact]
        public void Bank_filter_opens_the_banks_tabs_and_after_back_the_bank_can_be_picked_again()
        {
            var bank = "bank" + id;
            // Listing the bank as a user is what makes it appear as a radio option on the filter.
            Phone.Sql("insert into usermaster(userid) values(@p0)", bank);
            Vehicle(bank, "KL" + id);
            var inCid = Vehicle(bank, "TS" + id);
            Vehicle(bank, "OD" + id, "OUTWARD");
            var outCid = Vehicle(bank, "GA" + id, "OUTWARD");
            Vehicle(bank, "JH" + id, "OUTWARD");
            var device = Open("clerk" + id, "Bankfilter");
            // With selects refused, the first pick still opens the tabs, but the counts are empty.
            using (Phone.Refuse("customermaster", "select"))
                device.Do("check " + device.Number("radio: " + bank));
            Assert.Contains("tabs: *(1) in()  (2) OUT()", device.Render());
            // Going back from the second tab and declining the question returns to the filter,
            // where the same bank can be picked again.
            device.Do("tab 2", "back", "answer No");
            device.Do("check " + device.Number("radio: " + bank));
            // Picked again, the counts read two inward and three outward vehicles for the bank.
            Assert.Contains("tabs: *(1) in(2)  (2) OUT(3)", device.Render());
            Searches(device, "KL" + id, "TS" + id);
            device.Tap("Details");
            Assert.Contains("browser: https://milevan.example/LOGIN1.ASPX?Name=" + inCid, device.Shown);
            device.Do("tab 2");
            Searches(device, "OD" + id, "GA" + id);
            device.Tap("Details");
            Assert.Contains("browser: HTTPS://MILEVAN.example/LOGIN1.ASPX?Name=" + outCid, device.Shown);
            // A second back must also leave the filter usable, with a pick reopening the bank's
            // tab page.
            device.Do("back", "answer No");
            Assert.IsType<Bankfilter>(device.ShownPage);
            device.Do("check " + device.Number("radio: " + bank));
            Assert.IsType<LISTOFINOUTTABBANK>(device.ShownPage);
        }
    }
}
