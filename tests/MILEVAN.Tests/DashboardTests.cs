/*
 * Exercises the dashboard of the app running on a console device against the shared database. Each
 * test inserts customermaster rows through Subject, then starts an admin device or a plain user's
 * dashboard. It drives tabs, buttons, entries and pickers by the numbers the rendered screen gives
 * them. Every subject and user name carries the run suffix, so rows left by other tests never
 * match. Phone.Refuse wraps a tap to make the database fail one action; the test checks the toast,
 * then repeats the tap unrefused and reads the result back with Column or State.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MILEVAN.Views;
using Stubs;
using Xamarin.Forms;
using Xunit;

namespace MILEVAN.Tests
{
    // The dashboard's tabs: (1) MNGR, (2) HOLD, (3) OPN, (4) CLO; the re-allocate popup.
    [Collection("db")]
    public class DashboardTests
    {
        /// <summary>
        /// Six hex characters of a fresh GUID; xUnit builds a new instance for each test, so each
        /// test gets its own suffix.
        /// </summary>
        readonly string run = Guid.NewGuid().ToString("N").Substring(0, 6);

        string Subject(string user, string subject, string state, string comment = "note")
        {
            Phone.Sql("insert into customermaster(Cname,Release_by_yardperson,IN_TIME,CONFARMATION,PAYMENT_BY,inward_outward,in_date) " +
                      "values(@p0,@p0,'Plumbing',@p1,@p2,@p3,'2024-03-05 10:00:00')", user, subject + run, comment, state);
            return Column("select CID from customermaster where CONFARMATION=@p0", subject + run).Single();
        }

        ConsoleDevice Admin(string name)
        {
            // Device id and userid are both name plus run; Approve's authority defaults to "Yes",
            // which makes this an admin.
            Phone.Approve(name + run, name + run);
            return Phone.Start(name + run);
        }

        // A user whose device is not approved as admin, on the dashboard the program builds for him.
        ConsoleDevice Plain(string name)
        {
            // The admin's device is started so the app is running. The plain user's id is only
            // approved with authority "No" and handed to a new AppShell; "show" renders that shell
            // on the admin's console, which is returned.
            var device = Admin("admin");
            Phone.Approve(name + run, name + run, "No");
            Application.Current.MainPage = new AppShell(name + run);
            device.Do("show");
            return device;
        }

        // Taps the button of the row whose subject is given.
        void Tap(ConsoleDevice device, string subject, string button)
        {
            // Matches the suffixed subject's label line, then lazily skips lines up to the first
            // "[n] button: <button>" line ending exactly there, so it takes the nearest such
            // button after the label. For example, "label: Tap leakab12cd" followed later by "[7]
            // button: Detail" yields 7; "Clos" does not match a line reading "Close".
            var found = Regex.Match(device.Render(), "label: " + subject + run + @"\n(?:.*\n)*?\s*\[(\d+)\] button: " + button + "\n");
            Assert.True(found.Success, subject + " " + button + " not on:\n" + device.Render());
            device.Do("tap " + found.Groups[1].Value);
        }

        static string[] Column(string sql, string value) => Phone.Sql(sql, value).Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray();

        static string State(string cid) => Column("select inward_outward from customermaster where CID=@p0", cid).Single();

        /// <summary>
        /// Splits the screen on lines such as "  row 3:" and drops the text before the first row,
        /// so each element is one row's text.
        /// </summary>
        static string[] Rows(ConsoleDevice device) => Regex.Split(device.Render(), @"\n +row \d+:").Skip(1).ToArray();

        /// <summary>
        /// Visits tabs 1 to 4 in turn, checking that the count in the selected tab's title equals
        /// the rows listed. It returns the "tabs:" line as it stands with tab 4 selected.
        /// </summary>
        static string Counts(ConsoleDevice device)
        {
            for (var tab = 1; tab <= 4; tab++)
            {
                device.Do("tab " + tab);
                // The selected tab is starred. For "*(4) CLO(1)" the regex captures 1; the
                // optional space also accepts "MNGR (1)".
                var title = Regex.Match(device.Render(), @"\*\(" + tab + @"\) \w+ ?\((\d+)\)").Groups[1].Value;
                Assert.Equal(title, Rows(device).Length.ToString());
            }
            return device.Render().Split('\n').First(l => l.StartsWith("tabs:"));
        }

        [Fact]
        public void The_tabs_count_all_subjects_for_an_admin_and_the_users_own_for_a_plain_user()
        {
            var p = "dash-p" + run;
            // User p gets one subject in each state plus a second INWARD one; another user's
            // INWARD subject is added so the plain user's counts can be seen to leave it out.
            Subject(p, "m", "MANAGER"); Subject(p, "h", "HOLD"); Subject(p, "o1", "INWARD"); Subject(p, "o2", "INWARD");
            Subject(p, "c", "OUTWARD"); Subject("someone" + run, "o3", "INWARD");
            var device = Admin("dash-a");
            // The welcome toast comes after the loading indicator is shown and hidden.
            Assert.Equal(new[] { "loading: MILEVAN Loading Please Wait.....", "loading hidden", "toast: Welcome To MILEVAN dash-a" + run }, device.Shown.TakeLast(3));
            // The admin's counts include rows from other tests, so only their agreement with the
            // listed rows is checked.
            Counts(device);
            device = Plain("dash-p");
            // Only p's own subjects: one MANAGER, one HOLD, two INWARD, one OUTWARD.
            Assert.Equal("tabs: (1) MNGR (1)  (2) HOLD (1)  (3) OPN (2)  *(4) CLO(1)", Counts(device));
            Assert.Contains("toast: Welcome To MILEVAN " + p, device.Shown);
        }

        [Fact]
        public void The_open_list_shows_a_subject_opens_its_portal_page_and_comments_and_closes_it()
        {
            var close = Subject("opn-e" + run, "Tap leak", "INWARD", "bring washer");
            var comment = Subject("opn-e" + run, "Fan noise", "INWARD");
            var device = Admin("opn-a");
            device.Do("tab 3");
            var row = Rows(device).Single(r => r.Contains("label: Tap leak" + run + "\n"));
            // The row lists, in order: the date, the last comment (PAYMENT_BY), the subject, the
            // allocated employee, IN_TIME and the CID.
            Assert.Matches(@"label: DateTime\n.*label: .*2024.*\n.*label: Last Comment\n.*label: bring washer\n.*label: Subject:\n.*label: Tap leak\w+\n" +
                           @".*label: Curent Allocated To:\n.*label: opn-e\w+\n.*label: Plumbing\n.*label: " + close + "\n", row);
            Tap(device, "Tap leak", "Detail");
            Assert.Contains("browser: HTTPS://vehicleportal.example/LOGIN1.ASPX?Name=" + close, device.Shown);
            // With updates refused, the trigger's message appears as the toast; the unrefused tap
            // then sets the state to OUTWARD.
            using (Phone.Refuse("customermaster", "update")) Tap(device, "Tap leak", "Clos");
            Assert.Equal("toast: refused", device.Shown.Last());
            Tap(device, "Tap leak", "Clos");
            Assert.Equal("OUTWARD", State(close));
            device.Do("tab 3");
            Assert.DoesNotContain("Tap leak" + run, device.Render());
            Tap(device, "Fan noise", "Coment");
            Assert.IsType<vehicleCaptureworkComment>(device.ShownPage);
            // Split with a limit of 3 leaves everything from the third line on; the comment page's
            // first control must be the CID label.
            Assert.StartsWith("[1] label: " + comment + "\n", device.Render().Split('\n', 3)[2]);
        }

        [Fact]
        public void The_closed_list_opens_the_portal_page_and_deletes_a_subject_with_its_comments()
        {
            var cid = Subject("clo-e" + run, "Old job", "OUTWARD");
            // Two comments hang on the subject so the delete can be seen to remove them as well.
            Phone.Sql("insert into commentstbl(CID,ID,EMPLOYEENAME,comments) values(@p0,'1','x','a'),(@p0,'2','x','b')", cid);
            var device = Admin("clo-a");
            device.Do("tab 4");
            Tap(device, "Old job", "Details");
            Assert.Contains("browser: https://portal.example/LOGIN1.ASPX?Name=" + cid, device.Shown);
            // Refusing the delete on either table shows a toast. When customermaster refuses, both
            // comments are still present afterwards.
            using (Phone.Refuse("customermaster", "delete")) Tap(device, "Old job", "Delete");
            Assert.Equal("toast: refused", device.Shown.Last());
            Assert.Equal(2, Column("select CID from commentstbl where CID=@p0", cid).Length);
            using (Phone.Refuse("commentstbl", "delete")) Tap(device, "Old job", "Delete");
            Assert.Equal("toast: refused", device.Shown.Last());
            Tap(device, "Old job", "Delete");
            Assert.Empty(Column("select CID from customermaster where CID=@p0", cid));
            Assert.Empty(Column("select CID from commentstbl where CID=@p0", cid));
            device.Do("tab 4");
            Assert.DoesNotContain("Old job" + run, device.Render());
            // The page is constructed directly while customermaster is renamed away; exactly one
            // toast must result.
            device.Shown.Clear();
            using (Phone.Refuse("customermaster", "select")) new VEH2NEWOUT("clo-e" + run);
            Assert.StartsWith("toast: ", Assert.Single(device.Shown));
        }

        [Fact]
        public void The_held_list_opens_the_portal_page_and_the_popup_and_proceed_reopens_a_subject()
        {
            var cid = Subject("hold-e" + run, "Wall paint", "HOLD");
            var device = Admin("hold-a");
            device.Do("tab 2");
            Tap(device, "Wall paint", "Details");
            Assert.Contains("browser: https://milevan.in/LOGIN1.ASPX?Name=" + cid, device.Shown);
            Tap(device, "Wall paint", "Re-allocate");
            Assert.IsType<ProgressBarPopup>(device.ShownPage);
            Assert.Contains("[1] label: " + cid + "\n", device.Render());
            // Closes the popup and reselects the held tab before trying Proceed.
            device.Do("tap " + device.Number("button: CLOSE"), "tab 2");
            using (Phone.Refuse("customermaster", "update")) Tap(device, "Wall paint", "Proceed");
            Assert.Equal("toast: refused", device.Shown.Last());
            // Proceed moves the subject back to INWARD, so it then lists on the open tab.
            Tap(device, "Wall paint", "Proceed");
            Assert.Equal("INWARD", State(cid));
            device.Do("tab 3");
            Assert.Contains("label: Wall paint" + run + "\n", device.Render());
        }

        [Fact]
        public void The_manager_list_opens_the_portal_page_and_the_allocation_page_and_closes_a_subject()
        {
            var cid = Subject("mngr-m" + run, "Roof survey", "MANAGER");
            var device = Admin("mngr-a");
            // The manager tab is the one shown at start, so no tab command is needed.
            Tap(device, "Roof survey", "Details");
            Assert.Contains("browser: HTTPS://MILEVAN.example/LOGIN1.ASPX?Name=" + cid, device.Shown);
            Tap(device, "Roof survey", "ALLOCATE");
            Assert.IsType<managertoempallocate>(device.ShownPage);
            Assert.Contains("[1] label: " + cid + "\n", device.Render());
            // Restarting the device returns from the allocation page to the dashboard.
            device = Phone.Start("mngr-a" + run);
            using (Phone.Refuse("customermaster", "update")) Tap(device, "Roof survey", "CLOSE");
            Assert.Equal("toast: refused", device.Shown.Last());
            Tap(device, "Roof survey", "CLOSE");
            Assert.Equal("OUTWARD", State(cid));
            Assert.DoesNotContain("Roof survey" + run, device.Render());
        }

        [Fact]
        public void The_popup_reallocates_a_subject_and_its_latest_open_comment_to_the_picked_employee()
        {
            string a = "pop-e1" + run, b = "pop-e2" + run;
            // Both employees go into usermaster; b is later picked in the popup.
            Phone.Sql("insert into usermaster(userid) values(@p0),(@p1)", a, b);
            var cid = Subject(a, "Door hinge", "INWARD");
            // Comments 5 and 7 are open ("N") and 9 is closed ("Y"). The latest open one is 7, so
            // after reallocation only ID 7 belongs to b, which gives a, b, a in ID order.
            Phone.Sql("insert into commentstbl(CID,ID,EMPLOYEENAME,comments,STATUS) values(@p0,'5',@p1,'a','N'),(@p0,'7',@p1,'b','N'),(@p0,'9',@p1,'c','Y')", cid, a);
            var device = Admin("pop-a");
            device.Do("tab 3");
            Tap(device, "Door hinge", "allocate");
            Assert.Contains("[1] label: " + cid + "\n", device.Render());
            // Saving with no employee picked only shows a toast.
            device.Tap("UPDATE ALLOCATE");
            Assert.Contains("toast: PICK atleast one EMPLOYEE", device.Shown);
            device.Do("pick " + device.Number("picker (SELECT NEW EMPLOYEE)") + " " + b);
            // A refused customermaster update shows "Not saved. Try again", while a refused
            // commentstbl update shows the trigger's "refused"; both end by hiding the loading
            // indicator.
            using (Phone.Refuse("customermaster", "update")) device.Tap("UPDATE ALLOCATE");
            Assert.Equal(new[] { "toast: Not saved. Try again", "loading hidden" }, device.Shown.TakeLast(2));
            using (Phone.Refuse("commentstbl", "update")) device.Tap("UPDATE ALLOCATE");
            Assert.Equal(new[] { "toast: refused", "loading hidden" }, device.Shown.TakeLast(2));
            device.Tap("UPDATE ALLOCATE");
            Assert.Equal(new object[] { b, b }, Phone.Sql("select Cname, Release_by_yardperson from customermaster where CID=@p0", cid).Rows[0].ItemArray);
            Assert.Equal(new[] { a, b, a }, Column("select EMPLOYEENAME from commentstbl where CID=@p0 order by ID", cid));
            // After a save the dashboard is shown. Closing the popup also lands on a dashboard
            // page, but as a new instance.
            var dashboard = device.ShownPage;
            Assert.IsType<AboutPage>(dashboard);
            device.Do("tab 3");
            Tap(device, "Door hinge", "allocate");
            device.Tap("CLOSE");
            Assert.IsType<AboutPage>(device.ShownPage);
            Assert.NotSame(dashboard, device.ShownPage);
        }

        [Fact]
        public void A_plain_user_is_told_only_an_admin_may_view_close_delete_proceed_or_reallocate()
        {
            var p = "plain-p" + run;
            Subject(p, "Open", "INWARD"); Subject(p, "Closed", "OUTWARD"); Subject(p, "Held", "HOLD"); Subject(p, "Mngr", "MANAGER");
            var device = Plain("plain-p");
            // Each tuple is the tab, the subject, the button and the alert the plain user must
            // get; "answer ok" dismisses the alert before the next tap.
            foreach (var (tab, subject, button, message) in new[] {
                (3, "Open", "allocate", "ONLY ADMIN CAN Reallocate !"), (3, "Open", "Clos", "ONLY ADMIN CAN VIEW !"),
                (4, "Closed", "Details", "ONLY ADMIN CAN VIEW !"), (4, "Closed", "Delete", "ONLY ADMIN CAN Delete !"),
                (2, "Held", "Proceed", "ONLY ADMIN CAN ALLOCATE THIS !"), (2, "Held", "Re-allocate", "ONLY ADMIN CAN Reallocate !"),
                (1, "Mngr", "Details", "ONLY ADMIN CAN VIEW !") })
            {
                device.Do("tab " + tab);
                Tap(device, subject, button);
                Assert.Equal(message, device.Alert?.Message);
                device.Do("answer ok");
            }
            // No action changed any state; the expected order is the order of insertion.
            Assert.Equal(new[] { "INWARD", "OUTWARD", "HOLD", "MANAGER" }, Column("select inward_outward from customermaster where Cname=@p0 order by CID", p));
        }

        [Fact]
        public void Each_list_is_searched_by_subject_and_by_employee()
        {
            string a = "find-e1" + run, b = "find-e2" + run;
            // Index tab - 1 pairs tab 1 with MANAGER, 2 with HOLD, 3 with INWARD and 4 with
            // OUTWARD.
            var states = new[] { "MANAGER", "HOLD", "INWARD", "OUTWARD" };
            foreach (var state in states)
            {
                Subject(a, "Apple " + state, state);
                Subject(b, "Berry " + state, state);
            }
            var device = Admin("find-a");
            for (var tab = 1; tab <= 4; tab++)
            {
                device.Do("tab " + tab);
                // The lower-case "berry" must still find exactly the "Berry" subject of this tab's
                // state.
                device.Do("type " + device.Number("entry (by subject...)") + " berry " + states[tab - 1] + run);
                Assert.Contains("label: Berry " + states[tab - 1] + run + "\n", Assert.Single(Rows(device)));
                // Empties the subject filter, then types a in upper case into the employee filter;
                // only a's "Apple" row may remain.
                device.Do("type " + device.Number("entry (by subject...)") + " ", "type " + device.Number("entry (by employee...)") + " " + a.ToUpper());
                Assert.Contains("label: Apple " + states[tab - 1] + run + "\n", Assert.Single(Rows(device)));
            }
        }
    }
}
