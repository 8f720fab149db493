/*
 * Tests drive the app on a console device against the database, checking allocation, comments and
 * work-done hand-over end to end. Tests seed users, work types or subjects through Phone.Sql,
 * start a device signed in as a user, and play picks, taps and typed entries through Go. They then
 * check toasts, the shown page and the rows read back through Got and Comments. The constructor
 * writes small media files and points the media settings at them, so saved photos and videos
 * measure 4 bytes and voice 844; Dispose clears the settings. Failures are exercised inside
 * Phone.Refuse scopes, after which the tests check the toast and that rows stay unchanged.
 */
using System;
using System.IO;
using MILEVAN.Views;
using Stubs;
using Xunit;

namespace MILEVAN.Tests
{
    // Work allocation (direct, to a manager, manager to employee) and comments; camera, gallery, video
    // camera and microphone hand over small files made here.
    [Collection("db")]
    public class AllocationTests : IDisposable
    {
        /// <summary>
        /// Media[3], the microphone, gets the .wav file; the other three get a 4-byte .png, which
        /// is why photo and video lengths are expected as 4.
        /// </summary>
        static readonly string[] Media = { "MILEVAN_CAMERA", "MILEVAN_GALLERY", "MILEVAN_VIDEO", "MILEVAN_MICROPHONE" };
        /// <summary>
        /// Holds the header written in the constructor followed by zero bytes; stored voice notes
        /// are checked against this length of 844.
        /// </summary>
        static readonly byte[] Wav = new byte[844];
        /// <summary>
        /// Eight hex characters of a new Guid, appended to every seeded name and device key so rows
        /// of different tests in the shared database never match each other's queries.
        /// </summary>
        readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        public AllocationTests()
        {
            // A MemoryStream over a fixed array cannot grow, so the header must fit in these 844
            // bytes; each test instance rewrites the same static array.
            Plugin.AudioRecorder.AudioFunctions.WriteWavHeader(new MemoryStream(Wav), 1, 8000, 16, 800);
            foreach (var setting in Media)
            {
                // Files are named after their setting in the temp folder, so every instance
                // overwrites the same four files.
                var file = Path.Combine(Path.GetTempPath(), setting + (setting == Media[3] ? ".wav" : ".png"));
                File.WriteAllBytes(file, setting == Media[3] ? Wav : new byte[4]);
                Environment.SetEnvironmentVariable(setting, file);
            }
        }

        public void Dispose()
        {
            // Unset settings make the camera, gallery and video stubs return null, as if
            // cancelled, for whatever runs next.
            foreach (var setting in Media)
                Environment.SetEnvironmentVariable(setting, null);
        }

        ConsoleDevice Admin(string name)
        {
            // Both the device key and the user carry the id, so Admin("boss") signs in as the
            // boss+id that seeded rows name.
            Phone.Approve("alloc-" + id, name + id);
            return Phone.Start("alloc-" + id);
        }

        // Does each step: a device command, "@X" taps button X, "X: text" types into the entry X.
        static void Go(ConsoleDevice device, params string[] steps)
        {
            // "@Add Employee" becomes "tap N", with N from Number("button: Add Employee").
            // "COMMENT: go" becomes "type N go", with N from "entry (COMMENT". "SUBJECT FOR BLOG:
            // " types empty text. Anything else, such as "pick 7 ann…", passes as is. Only the
            // part after the first ": " is typed.
            foreach (var step in steps)
                Phone.Do(device, step.StartsWith("@") ? "tap " + device.Number("button: " + step.Substring(1))
                    : step.Contains(": ") ? "type " + device.Number("entry (" + step.Split(": ")[0]) + " " + step.Split(": ")[1] : step);
        }

        // Shows the subject's row on a Dashboard tab, with the tab's subject search.
        static void Find(ConsoleDevice device, int tab, string subject) => Go(device, "tab " + tab, "by subject...: " + subject);

        // A subject with a voice note, and its open comment rows (employee, work type) from id 1.
        static void Subject(string subject, string state, params string[] rows)
        {
            // Cname takes the first employee, IN_TIME the first work type and inward_outward the
            // state; imgData17 gets the 844-byte voice.
            Phone.Sql("insert into customermaster(Cname,CONFARMATION,IN_TIME,inward_outward,imgData17) values(@p0,@p1,@p2,@p3,@p4)",
                rows[0], subject, rows[1], state, Wav);
            // For ("ann","Fit","bob","Lock"): i=0 adds ID "1" for ann with in_time Fit, and i=2
            // adds ID "2" for bob with Lock. Both say 'new' and find the CID by subject.
            for (int i = 0; i < rows.Length; i += 2)
                Phone.Sql("insert into commentstbl(CID,ID,EMPLOYEENAME,comments,in_time) select CID,@p1,@p2,'new',@p3 from customermaster where CONFARMATION=@p0",
                    subject, (i / 2 + 1).ToString(), rows[i], rows[i + 1]);
        }

        /// <summary>
        /// Rows[0] throws when no row has that subject; the columns are spliced into the SQL from
        /// test literals.
        /// </summary>
        static object[] Got(string columns, string subject) =>
            Phone.Sql("select " + columns + " from customermaster where CONFARMATION=@p0", subject).Rows[0].ItemArray;

        // The subject's comment rows: employee, comment, role, status, 1 when the time is the server's + 5:30.
        static object Comments(string subject) => Phone.Sql("select group_concat(concat_ws(' ', c.EMPLOYEENAME, c.comments, c.roles, c.STATUS, " +
            "ifnull(abs(timestampdiff(SECOND, now() + interval 330 minute, c.xtr1)) < 60, 0)) order by c.ID separator '; ') " +
            "from commentstbl c join customermaster m on m.CID = c.CID where m.CONFARMATION=@p0", subject).Rows[0][0];

        [Fact]
        public void Direct_allocation_creates_the_subject_with_photo_and_voice_and_a_comment_per_employee()
        {
            Phone.Sql("insert into usermaster(userid) values(@p0),(@p1)", "ann" + id, "bob" + id);
            Phone.Sql("insert into worktype(name) values(@p0)", "Paint" + id);
            var device = Admin("chief");
            // Clear list empties the employees just added, which the next assertion checks.
            Go(device, "menu Direct Work Allocation", "pick 7 ann" + id, "pick 8 Paint" + id, "@Add Employee", "@Clear list");
            Assert.DoesNotContain("label: ann" + id, device.Render());
            // The first tap re-adds ann, still picked, before bob, so both get a comment.
            Go(device, "@Add Employee", "pick 7 bob" + id, "@Add Employee", "@capture Photo");
            Assert.Contains("image: picture", device.Render());
            Go(device, "@Record", "@Stop Recording", "@Play");
            Assert.Matches(@"audio played: .*\.wav \(844 bytes\)", device.Shown[^1]);
            Go(device, "SUBJECT FOR BLOG: Wall " + id, "COMMENT: two coats", "@WORK ALLOCATE");
            Assert.IsType<AboutPage>(device.ShownPage);
            // The 4 is the camera file and the 844 the recorded voice; PAYMENT_BY holds the
            // comment text.
            Assert.Equal(new object[] { "ann" + id, "Paint" + id, "two coats", "INWARD", 4, 844 },
                Got("Cname, IN_TIME, PAYMENT_BY, inward_outward, length(imgData16), length(imgData17)", "Wall " + id));
            // Roles is null, and concat_ws skips it, so each row reads employee, comment, status
            // N, then 1 for a time within a minute of server time plus 5:30.
            Assert.Equal($"ann{id} two coats N 1; bob{id} two coats N 1", Comments("Wall " + id));
            Find(device, 3, "Wall " + id);
            Assert.Contains("label: Wall " + id, device.Render());
            Go(device, "menu Direct Work Allocation", "pick 7 bob" + id, "pick 8 Paint" + id, "@Add Employee", "SUBJECT FOR BLOG: Roof " + id, "COMMENT: x");
            // The refusal lasts only for this one tap.
            using (Phone.Refuse("commentstbl", "insert"))
                Go(device, "@WORK ALLOCATE");
            Assert.Contains("toast: refused", device.Shown);
        }

        [Fact]
        public void Work_allocation_pages_ask_for_subject_comment_and_picks()
        {
            Phone.Sql("insert into usermaster(userid, role, manager) values(@p0, 'MANAGER', null), (@p1, null, null), (@p2, null, @p3)",
                "meg" + id, "ann" + id, "eve" + id, "chief" + id);
            Phone.Sql("insert into worktype(name) values(@p0)", "Weld" + id);
            Subject("Bolt " + id, "MANAGER", "chief" + id, "Weld");
            var device = Admin("chief");
            foreach (var (page, person) in new[] { ("Direct", "ann"), ("Manager", "meg") })
            {
                // Tapping with fields empty, then filling one more each time, produces the five
                // toasts in the order the page checks them.
                Go(device, "menu " + page + " Work Allocation", "@WORK ALLOCATE", "SUBJECT FOR BLOG: Gate " + id, "@WORK ALLOCATE",
                    "COMMENT: oil it", "@WORK ALLOCATE", "@Add ", "pick 7 " + person + id, "@Add ");
                // Substring(7) strips "toast: " from the last five lines.
                Assert.Equal(new[] { "INSERT MAIN SUBJECT", "INSERT COMMENT", "PICK atleast one EMPLOYEE", "PICK atleast one EMPLOYEE", "PICK atleast one WORK" },
                    device.Shown.GetRange(device.Shown.Count - 5, 5).ConvertAll(line => line.Substring(7)));
                Go(device, "pick 8 Weld" + id, "@Add ");
                using (Phone.Refuse("customermaster", "insert"))
                    Go(device, "@WORK ALLOCATE");
                Assert.Equal("toast: Not saved. Try again", device.Shown[^1]);
            }
            // Neither page's refused insert left a Gate row.
            Assert.Equal(0, Phone.Sql("select * from customermaster where CONFARMATION=@p0", "Gate " + id).Rows.Count);
            Go(device, "menu Dashboard");
            Find(device, 1, "Bolt " + id);
            // ALLOCATE on tab 1 opens the manager-to-employee page for Bolt. The comment is filled
            // and the subject cleared to test each check.
            Go(device, "@ALLOCATE", "pick 7 eve" + id, "pick 8 Weld" + id, "@Add Employee", "@WORK ALLOCATE",
                "COMMENT: tighten", "SUBJECT FOR BLOG: ", "@WORK ALLOCATE");
            Assert.Equal(new[] { "toast: INSERT COMMENT", "toast: INSERT MAIN SUBJECT" }, device.Shown.GetRange(device.Shown.Count - 2, 2));
            Go(device, "SUBJECT FOR BLOG: Bolt " + id);
            using (Phone.Refuse("customermaster", "update"))
                Go(device, "@WORK ALLOCATE");
            Assert.Equal("toast: Not saved. Try again", device.Shown[^1]);
            // After the refused update, Bolt keeps its seeded employee, state and single comment.
            Assert.Equal(new object[] { "chief" + id, "MANAGER" }, Got("Cname, inward_outward", "Bolt " + id));
            // The seeded comment has no time, so ifnull gives 0.
            Assert.Equal($"chief{id} new N 0", Comments("Bolt " + id));
        }

        [Fact]
        public void Manager_work_allocation_gives_one_manager_the_subject_for_the_mngr_tab()
        {
            Phone.Sql("insert into usermaster(userid, role) values(@p0, 'MANAGER'), (@p1, 'MANAGER'), (@p2, null)", "meg" + id, "max" + id, "ann" + id);
            Phone.Sql("insert into worktype(name) values(@p0)", "Roof" + id);
            var device = Admin("chief");
            Go(device, "menu Manager Work Allocation", "pick 7 meg" + id, "pick 8 Roof" + id);
            // ann has no MANAGER role, so she is not offered.
            Assert.DoesNotContain("ann" + id, device.Render());
            Go(device, "@Add Manager", "pick 7 max" + id, "@Add Manager");
            Assert.Equal("toast: ONLY ONE MANAGER IS ALLOWED", device.Shown[^1]);
            Go(device, "@Upload Photo", "SUBJECT FOR BLOG: Tiles " + id, "COMMENT: survey", "@WORK ALLOCATE");
            // Upload Photo takes the 4-byte gallery file. Nothing is recorded, so imgData17 stays
            // null.
            Assert.Equal(new object[] { "meg" + id, "Roof" + id, "MANAGER", 4, DBNull.Value },
                Got("Cname, IN_TIME, inward_outward, length(imgData16), imgData17", "Tiles " + id));
            Assert.Equal($"meg{id} survey MANAGER N 1", Comments("Tiles " + id));
            Find(device, 1, "Tiles " + id);
            Assert.Contains("button: ALLOCATE", device.Render());
            Go(device, "menu Manager Work Allocation", "pick 7 max" + id, "pick 8 Roof" + id, "@Add Manager", "SUBJECT FOR BLOG: Eaves " + id, "COMMENT: x");
            using (Phone.Refuse("commentstbl", "insert"))
                Go(device, "@WORK ALLOCATE");
            Assert.Contains("toast: refused", device.Shown);
        }

        [Fact]
        public void A_manager_hands_the_subject_to_an_employee_of_theirs()
        {
            Phone.Sql("insert into usermaster(userid, manager) values(@p0, @p1), (@p2, 'other')", "eve" + id, "boss" + id, "tom" + id);
            Phone.Sql("insert into worktype(name) values(@p0)", "Plumb" + id);
            Subject("Pipe " + id, "MANAGER", "boss" + id, "Plumb");
            var device = Admin("boss");
            Find(device, 1, "Pipe " + id);
            Go(device, "@ALLOCATE");
            // Opening the subject plays its stored voice note.
            Assert.Contains(device.Shown, line => line.StartsWith("audio played: "));
            // The subject field arrives filled, and eve, whose manager is boss+id, is offered.
            Assert.Contains($"(SUBJECT FOR BLOG): Pipe {id}\n", device.Render());
            Assert.Contains($"(SELECT EMPLOYEE): eve{id} = ", device.Render());
            Go(device, "pick 7 eve" + id, "pick 8 Plumb" + id, "COMMENT: go", "@Add Employee", "@Record", "@Stop Recording");
            // Each refused commentstbl action fails the save on its own with the same toast.
            foreach (var action in new[] { "update", "insert" })
                using (Phone.Refuse("commentstbl", action))
                {
                    Go(device, "@WORK ALLOCATE");
                    Assert.Equal("toast: refused", device.Shown[^1]);
                }
            Go(device, "@WORK ALLOCATE");
            Assert.IsType<AboutPage>(device.ShownPage);
            Assert.Equal(new object[] { "eve" + id, "go", "INWARD", 844 }, Got("Cname, PAYMENT_BY, inward_outward, length(imgData17)", "Pipe " + id));
            // boss's comment becomes status Y, and eve gets the new comment with role MANAGER.
            Assert.Equal($"boss{id} new Y 0; eve{id} go MANAGER N 1", Comments("Pipe " + id));
        }

        [Fact]
        public void A_comment_keeps_the_subject_with_its_employee_and_adds_photo_and_video()
        {
            Subject("Door " + id, "INWARD", "ann" + id, "Fit", "bob" + id, "Lock");
            var device = Admin("chief");
            Find(device, 3, "Door " + id);
            Go(device, "@Coment");
            Assert.StartsWith("audio played: ", device.Shown[^1]);
            Go(device, "@Submit Comment");
            Assert.Equal("toast: INSERT COMMENT", device.Shown[^1]);
            // Video capture copies the 4-byte file checked as videodata20 below.
            Go(device, "@capture Photo", "@Capture video/Voice");
            Assert.Matches(@"video: .*\.mp4", device.Shown[^1]);
            Go(device, "COMMENT: hinges on");
            // For each refusal the page stays open and hides its loading dialog. A refused select
            // surfaces the database error text.
            foreach (var (table, action, error) in new[] { ("customermaster", "update", "Comment is not Saved.. Try Again"),
                ("commentstbl", "select", "Table '.*commentstbl' doesn't exist"), ("commentstbl", "update", "refused") })
                using (Phone.Refuse(table, action))
                {
                    Go(device, "@Submit Comment");
                    // The toast and "loading hidden" must be the last two lines, in that order.
                    Assert.Matches("^toast: " + error + "\nloading hidden$", device.Shown[^2] + "\n" + device.Shown[^1]);
                    Assert.IsType<vehicleCaptureworkComment>(device.ShownPage);
                }
            Go(device, "@Submit Comment");
            Assert.IsType<AboutPage>(device.ShownPage);
            Assert.Equal(new object[] { "ann" + id, "Fit", "hinges on", "INWARD", 4, 4 },
                Got("Cname, IN_TIME, PAYMENT_BY, inward_outward, length(imgData16), length(videodata20)", "Door " + id));
            // ann's comment is replaced with a fresh time; bob's ID 2 row is untouched.
            Assert.Equal($"ann{id} hinges on N 1; bob{id} new N 0", Comments("Door " + id));
            Find(device, 3, "Door " + id);
            using (Phone.Refuse("customermaster", "select"))
                Go(device, "@Coment", "@once_again");
            Assert.IsType<vehicleCaptureworkComment>(device.ShownPage);
        }

        [Fact]
        public void Work_done_hands_over_to_the_next_employee_on_hold_and_closes_after_the_last()
        {
            Subject("Sink " + id, "INWARD", "ann" + id, "Fit", "bob" + id, "Seal");
            Subject("Tap " + id, "INWARD", "cy" + id, "Fit");
            var device = Admin("chief");
            foreach (var subject in new[] { "Sink ", "Tap " })
            {
                Find(device, 3, subject + id);
                Go(device, "@Coment");
                // Checking the box marks the work done; a new voice note is recorded with it.
                Go(device, "check " + device.Number("check box"), "COMMENT: done", "@New Record", "@Stop Recording");
                using (Phone.Refuse("commentstbl", "update"))
                    Go(device, "@Submit Comment");
                // After the refused update the subject is still INWARD.
                Assert.Equal(new object[] { "toast: refused", "INWARD" }, new[] { device.Shown[^2], Got("inward_outward", subject + id)[0] });
                Go(device, "@Submit Comment");
            }
            // Sink passes to bob, the next comment ID, on HOLD with the new voice note.
            Assert.Equal(new object[] { "bob" + id, "Seal", "HOLD", 844 }, Got("Cname, IN_TIME, inward_outward, length(imgData17)", "Sink " + id));
            Assert.Equal($"ann{id} done Y 1; bob{id} new N 0", Comments("Sink " + id));
            // Tap had only cy, so finishing closes it as OUTWARD.
            Assert.Equal("OUTWARD", Got("inward_outward", "Tap " + id)[0]);
            Assert.Equal($"cy{id} done Y 1", Comments("Tap " + id));
        }
    }
}
