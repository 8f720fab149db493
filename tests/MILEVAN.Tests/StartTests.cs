/*
 * Drives the app's start-up, registration, shell menu and logout flows through a scripted phone
 * against a shared database. Each test checks the page shown, the recorded toasts, alerts and
 * browser openings, and the rows left in the device-access and user tables. Each test starts a
 * device id of its own, so one test's approval rows do not decide another's start page. Tests that
 * change static state (the version URL, the phone's reported version) restore it in finally
 * blocks. Refused table operations are scoped by using blocks, so the refusal ends with the block.
 */
using System.Linq;
using MILEVAN.Views;
using Xamarin.Forms;
using Xunit;

namespace MILEVAN.Tests
{
    /// <summary>
    /// Belonging to the "db" collection makes xUnit run these tests one at a time with the other
    /// tests in that collection, which share the same database rows.
    /// </summary>
    [Collection("db")]
    public class StartTests
    {
        [Fact]
        public void An_approved_device_opens_the_dashboard_for_its_user_with_no_update_offered()
        {
            // Approving with no authority argument gives the device the state these tests treat as
            // approved, so the start goes past registration to the dashboard.
            Phone.Approve("start-1", "meera");
            var device = Phone.Start("start-1");
            Assert.Equal("meera", App.UserName);
            Assert.IsType<AboutPage>(device.ShownPage);
            Assert.Contains("toast: Welcome To MILEVAN meera", device.Shown);
            Assert.DoesNotContain(device.Shown, line => line.Contains("New Update"));
            // The version URL is a static field shared by every start, so it is saved here and put
            // back in the finally block.
            var updates = Service.CommonClass.versionurl;
            // Points the update check at a local address; the second start must still land on the
            // dashboard whatever that fetch returns.
            Service.CommonClass.versionurl = "http://127.0.0.1:9/versionn.txt";
            try
            {
                Assert.IsType<AboutPage>(Phone.Start("start-1").ShownPage);
            }
            finally
            {
                Service.CommonClass.versionurl = updates;
            }
            // Replacing the main page with a shell built for a different user and then showing it
            // runs the appearing logic again.
            Application.Current.MainPage = new AppShell("nobody");
            device.Do("show");
            // The last two screen lines prove that appearing hides the loading indicator and
            // greets the user the shell was built with.
            Assert.Equal(new[] { "loading hidden", "toast: Welcome To MILEVAN nobody" }, device.Shown.Skip(device.Shown.Count - 2));
        }

        [Fact]
        public void Another_version_on_the_update_server_is_offered_and_the_dashboard_still_opens()
        {
            Phone.Approve("start-2", "gopal");
            // Reporting a version different from the one the server lists is what makes the update
            // toast and browser download appear; the finally block sets it back.
            Phone.Version = "2.0";
            try
            {
                var device = Phone.Start("start-2");
                Assert.Contains("toast: New Update Available.After download pls install from Browser", device.Shown);
                Assert.Contains("browser: https://MILEVAN.example/com.companyname.MILEVAN.apk", device.Shown);
                Assert.IsType<AboutPage>(device.ShownPage);
            }
            finally
            {
                Phone.Version = "1.0";
            }
        }

        [Fact]
        public void A_device_with_no_approved_row_shows_the_registration_page()
        {
            // A device row whose authority is null is not approved, so the start shows
            // registration instead of the dashboard.
            Phone.Approve("start-3", "waiting", System.DBNull.Value);
            Assert.IsType<REGISTERPAGE>(Phone.Start("start-3").ShownPage);
            using (var held = new System.Data.SqlClient.SqlConnection(DBConnection.connectionString))
            {
                held.Open();
                // Holds a write lock on the device-access table from a second connection; the
                // start, run in a task, must still finish within 50 seconds and show registration.
                new System.Data.SqlClient.SqlCommand("lock tables newdeviceacess write", held).ExecuteNonQuery();
                var start = System.Threading.Tasks.Task.Run(() => Phone.Run("start-3", "show\n"));
                Assert.True(start.Wait(System.TimeSpan.FromSeconds(50)), "the start waits for the database without end");
                Assert.Contains("== REGISTERPAGE ==", start.Result);
            }
        }

        [Fact]
        public void Without_a_network_the_app_says_so_and_exits()
        {
            // Offline, the start shows the no-internet toast and ends the app before the scripted
            // "show" is read, so its echo never appears.
            var screen = Phone.Run("start-4", "show\n", offline: true);
            Assert.Contains("toast: NO INTERNET CONNECTION..YOU CANNOT USE OFFLINE", screen);
            Assert.DoesNotContain("> show", screen);
        }

        [Fact]
        public void Registering_without_a_user_id_asks_for_one()
        {
            var device = Phone.Start("reg-1");
            device.Tap("REGISTER");
            // Tapping REGISTER with an empty user id gives this prompt; the trailing space is part
            // of the expected message.
            Assert.Equal("insert Userid ", device.Alert.Message);
        }

        [Fact]
        public void A_taken_user_id_is_refused_and_cleared()
        {
            // Pre-inserting the user id makes the registration find it already taken.
            Phone.Sql("insert into usermaster(userid) values('taken')");
            var device = Phone.Start("reg-2");
            // Number looks up the control's current number on screen, so the script types into the
            // user id entry and taps REGISTER without hard-coding positions.
            device.Do("type " + device.Number("entry (USERID)") + " taken", "tap " + device.Number("button: REGISTER"));
            Assert.Equal("Try Diffrent Userid ", device.Alert.Message);
            device.Do("answer Ok");
            // After Ok the refused id is gone and the entry renders empty.
            Assert.Contains("entry (USERID): \n", device.Render());
        }

        [Fact]
        public void A_new_user_is_created_with_this_devices_token_and_waits_for_approval()
        {
            // The script relies on the registration page numbering the user id entry 1 and
            // REGISTER 2; after creation the app ends, so "> show" is absent.
            var screen = Phone.Run("reg-3", "type 1 kiran\ntap 2\nanswer Ok\nshow\n");
            Assert.Contains("USER CREATED WAIT FOR APPROVAL", screen);
            Assert.DoesNotContain("> show", screen);
            Assert.Equal(1, Phone.Sql("select * from usermaster where userid='kiran'").Rows.Count);
            var device = Phone.Sql("select userid, tokens, AUTHORITY from newdeviceacess where deviceid='reg-3'").Rows[0];
            // The device row holds the new user id, a token built from the device id, and a null
            // authority, which is why the next start shows registration again.
            Assert.Equal(new object[] { "kiran", "fcm:reg-3", System.DBNull.Value }, device.ItemArray);
            Assert.Contains("== REGISTERPAGE ==", Phone.Run("reg-3", ""));
            // With inserts into the user master refused, registration alerts failure, the app
            // stays open for "show", and no device row is written.
            using (Phone.Refuse("usermaster", "insert"))
                screen = Phone.Run("reg-5", "type 1 lata\ntap 2\nanswer Ok\nshow\n");
            Assert.Contains("alert: Message | USER NOT CREATED TRY AGAIN", screen);
            Assert.Contains("> show", screen);
            Assert.Equal(0, Phone.Sql("select * from newdeviceacess where deviceid='reg-5'").Rows.Count);
        }

        [Fact]
        public void The_test_account_is_approved_at_once()
        {
            var device = Phone.Start("reg-4");
            // This id is approved at once: its device row gets authority "Yes" and the dashboard
            // opens without a wait.
            device.Do("type " + device.Number("entry (USERID)") + " test-account-placeholder", "tap " + device.Number("button: REGISTER"));
            Assert.IsType<AboutPage>(device.ShownPage);
            Assert.Equal("Yes", Phone.Sql("select AUTHORITY from newdeviceacess where deviceid='reg-4'").Rows[0][0]);
        }

        [Fact]
        public void The_work_allocation_menu_items_show_only_for_authority_yes()
        {
            Phone.Approve("shell-1", "chief");
            // Authority "No" is the case that must hide the two work allocation items.
            Phone.Approve("shell-2", "clerk", "No");
            var device = Phone.Start("shell-1");
            Assert.StartsWith("menu: *Dashboard | Direct Work Allocation | Manager Work Allocation | Subject Report | Logout\n", device.Render());
            // Building a new shell for the other user and rendering again shows the menu chosen by
            // that user's authority.
            Application.Current.MainPage = new AppShell("clerk");
            Assert.StartsWith("menu: *Dashboard | Subject Report | Logout\n", device.Render());
        }

        [Fact]
        public void Back_asks_before_exit_and_yes_exits()
        {
            Phone.Approve("shell-3", "leela");
            // Declining keeps the app running, so the later "show" is echoed; answering Yes ends
            // the run before "show" is read.
            var stays = Phone.Run("shell-3", "back\nanswer No\nanswer No\nshow\n");
            Assert.Contains("alert: MILEVAN | Are you sure you want to exit the App ? ", stays);
            Assert.Contains("> show", stays);
            Assert.DoesNotContain("> show", Phone.Run("shell-3", "back\nanswer Yes\nshow\n"));
        }

        [Fact]
        public void The_subject_report_opens_for_the_user()
        {
            Phone.Approve("report-1", "suresh");
            var device = Phone.Start("report-1");
            device.Do("menu Subject Report");
            device.Tap("CLICK FOR REPORT");
            Assert.Contains("label: suresh", device.Render());
            // The report opens in the browser with the user name as the query value.
            Assert.Contains("browser: HTTPS://reports.example/FrminoutClientreport.ASPX?Name=suresh", device.Shown);
        }

        [Fact]
        public void Device_logout_removes_the_device_and_user_and_the_next_start_registers_again()
        {
            Phone.Approve("out-1", "anil");
            Phone.Sql("insert into usermaster(userid) values('anil')");
            // On the logout page, button 2 deletes the device row and the user row and ends the
            // app.
            var screen = Phone.Run("out-1", "menu Logout\ntap 2\nshow\n");
            Assert.DoesNotContain("> show", screen);
            Assert.Equal(0, Phone.Sql("select * from newdeviceacess where deviceid='out-1'").Rows.Count);
            Assert.Equal(0, Phone.Sql("select * from usermaster where userid='anil'").Rows.Count);
            Assert.Contains("== REGISTERPAGE ==", Phone.Run("out-1", ""));
            Phone.Approve("out-1", "anil");
            Phone.Sql("insert into usermaster(userid) values('anil')");
            // Rows are re-created first; then deletes are refused on each table in turn. In both
            // cases the refusal toast appears, the app stays open, and the user row is kept.
            foreach (var table in new[] { "newdeviceacess", "usermaster" })
                using (Phone.Refuse(table, "delete"))
                {
                    var kept = Phone.Run("out-1", "menu Logout\ntap 2\nshow\n");
                    Assert.Contains("toast: refused", kept);
                    Assert.Contains("> show", kept);
                    Assert.Equal(1, Phone.Sql("select * from usermaster where userid='anil'").Rows.Count);
                }
        }

        [Fact]
        public void Application_exit_ends_the_app_and_keeps_the_device()
        {
            Phone.Approve("out-2", "bina");
            // Button 3 shows the exit page and ends the app, but leaves the device row in place.
            var screen = Phone.Run("out-2", "menu Logout\ntap 3\nshow\n");
            Assert.Contains("== outpage ==", screen);
            Assert.DoesNotContain("> show", screen);
            Assert.Equal(1, Phone.Sql("select * from newdeviceacess where deviceid='out-2'").Rows.Count);
        }
    }
}
