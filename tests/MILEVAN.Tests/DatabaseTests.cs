/*
 * Sends the SQL text and stored-procedure calls the app's pages use through DBConnection's
 * connection, and checks the rows and counts that come back. Sql builds a command on cn.con from
 * alternating parameter names and values. Procedure adds the stored-procedure type and the @qryflg
 * that picks the procedure's branch. NewSubject inserts a subject with fixed derived values and
 * returns its CID. The tests then check result column positions, image storage, creating and
 * closing a subject, T-SQL forms, and parameters left null or left out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace MILEVAN.Tests
{
    // The app's SQL as its pages send it, through DBConnection and the SqlClient stand-in, on the
    // MariaDB that stubs/mariadb.sh (re)loads. Each test makes its own rows under unique names.
    [Collection("db")]
    public class DatabaseTests
    {
        /// <summary>
        /// One connection wrapper for each test instance, shared by every command the test builds.
        /// </summary>
        readonly DBConnection cn = new DBConnection();

        /// <summary>
        /// Appends eight hex characters of a new GUID to prefix.
        /// </summary>
        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        SqlCommand Sql(string text, params object[] nameValues)
        {
            var cmd = new SqlCommand(text, cn.con);
            // Names sit at even positions and values at the following odd ones, so ("@c", x, "@s",
            // y) adds two parameters; an odd-length array fails on its last name.
            for (int i = 0; i < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
            return cmd;
        }

        SqlCommand Procedure(string name, string qryflg, params object[] nameValues)
        {
            SqlCommand cmd = Sql(name, nameValues);
            cmd.CommandType = CommandType.StoredProcedure;
            // @qryflg is added after the caller's parameters and selects which query the procedure
            // runs.
            cmd.Parameters.AddWithValue("@qryflg", qryflg);
            return cmd;
        }

        string NewSubject(string cname, string subject, string state = "INWARD")
        {
            // Derives the comment ("comment " + subject) and image path (subject + ".JPEG") from
            // the subject, and sets IN_TIME to "Paint"; the lookup that follows by subject relies
            // on the subject being unique.
            cn.SetData(Sql("INSERT INTO customermaster (Cname, CONFARMATION, PAYMENT_BY, imgData16PATH, IN_TIME, in_date, inward_outward) " +
                "VALUES (@c, @s, @p, @f, @w, now(), @st)", "@c", cname, "@s", subject, "@p", "comment " + subject, "@f", subject + ".JPEG", "@w", "Paint", "@st", state));
            return cn.GetData(Sql("SELECT CID FROM customermaster WHERE CONFARMATION = @s", "@s", subject)).Rows[0][0].ToString();
        }

        [Fact]
        public void VehicleLists_ReturnColumnsInPagePositions_AndSplitOwnRowsFromAll()
        {
            string own = Unique("co"), other = Unique("co");
            string ownCid = NewSubject(own, Unique("subj")), otherCid = NewSubject(other, Unique("subj"));

            // Filtered by Cname, only the own subject comes back. Columns 0 to 5 are the CID,
            // comment, subject, image path, a non-empty value and Cname; IN_TIME is read by name.
            DataTable dt = cn.GetData(Procedure("[CustomerMaster_SP]", "getcompwiseveh", "@cname", own));
            Assert.Single(dt.Rows);
            DataRow row = dt.Rows[0];
            string subject = row[2].ToString();
            Assert.Equal(ownCid, row[0].ToString());
            Assert.Equal("comment " + subject, row[1].ToString());
            Assert.Equal(subject + ".JPEG", row[3].ToString());
            Assert.NotEqual("", row[4].ToString());
            Assert.Equal(own, row[5].ToString());
            Assert.Equal("Paint", row["IN_TIME"].ToString());

            // The ALL branch returns both subjects; the OUT branch returns none, since both are
            // still INWARD.
            var all = cn.GetData(Procedure("[CustomerMaster_SP]", "getcompwisevehALL", "@cname", own))
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            Assert.Contains(ownCid, all);
            Assert.Contains(otherCid, all);
            Assert.Empty(cn.GetData(Procedure("[CustomerMaster_SP]", "getcompwisevehOUT", "@cname", own)).Rows);
        }

        [Fact]
        public void PhotoUpload_IsStoredAndReadBack_AndMissingCidGivesZero()
        {
            string cid = NewSubject(Unique("co"), Unique("subj"));
            byte[] photo = { 1, 2, 3, 4 };

            // Storing the image must affect at least one row.
            Assert.True(cn.SetData(Procedure("[CustomerMaster_SP]", "updatedata1", "@cid", cid, "@imgData1", photo, "@imgData1PATH", "front.JPEG")) > 0);

            // getdata returns 16 columns, with the stored path in column 0 and column 15 still
            // null.
            DataTable dt = cn.GetData(Procedure("[CustomerMaster_SP]", "getdata", "@cid", cid));
            Assert.Equal(16, dt.Columns.Count);
            Assert.Equal("front.JPEG", dt.Rows[0][0].ToString());
            Assert.Equal(DBNull.Value, dt.Rows[0][15]);
            Assert.Equal(photo, (byte[])cn.GetData(Sql("SELECT imgData1 FROM customermaster WHERE CID = @cid", "@cid", cid)).Rows[0][0]);

            // An unknown CID affects no rows, so SetData returns 0.
            Assert.Equal(0, cn.SetData(Procedure("[CustomerMaster_SP]", "updatedata1", "@cid", "999999999", "@imgData1", photo, "@imgData1PATH", "x.JPEG")));
        }

        [Fact]
        public void UpdateOnOut_WithoutCidCreatesSubject_WithCidRecordsExit()
        {
            string employee = Unique("emp"), subject = Unique("subj");
            byte[] voice = { 82, 73, 70, 70 };
            // With @cid null, this branch inserts a new subject (one row) and stores the four
            // voice bytes as imgData17.
            Assert.Equal(1, cn.SetData(Procedure("[CustomerMaster_SP]", "updateonoutreco", "@imgData17", voice, "@out_date", null, "@cid", null,
                "@CONFARMATION", subject, "@Release_by_yardperson", employee, "@IN_TIME", "Paint", "@PAYMENT_BY", "start", "@imgData16PATH", "")));

            // The new subject is taken to be the one with the largest numeric CID.
            string cid = cn.GetData(Sql("select max(convert(bigint,cid)) from customermaster")).Rows[0][0].ToString();
            DataTable open = cn.GetData(Procedure("[CustomerMaster_SP]", "getcompwiseveh", "@cname", employee));
            Assert.Equal(cid, open.Rows.Cast<DataRow>().Single()[0].ToString());
            DataRow details = cn.GetData(Procedure("[CustomerMaster_SP]", "subdetails", "@cid", cid)).Rows[0];
            Assert.Equal(subject, details["CONFARMATION"].ToString());
            Assert.Equal("Paint", details["in_time"].ToString());
            Assert.Equal(voice, (byte[])details["imgdata17"]);

            // With the CID given, the subject is closed: it leaves the open list, becomes OUTWARD,
            // and out_date holds the string exactly as sent.
            Assert.Equal(1, cn.SetData(Procedure("[CustomerMaster_SP]", "updateonout", "@out_date", "05-Mar-24 14:30:00", "@cid", cid,
                "@CONFARMATION", subject, "@RECIVED_PERSON", "Asha", "@ID_PROOF", "PAN", "@Release_by_yardperson", employee, "@PAYMENT_BY", "cash")));
            Assert.Empty(cn.GetData(Procedure("[CustomerMaster_SP]", "getcompwiseveh", "@cname", employee)).Rows);
            DataRow closed = cn.GetData(Sql("SELECT inward_outward, out_date FROM customermaster WHERE CID = @cid", "@cid", cid)).Rows[0];
            Assert.Equal("OUTWARD", closed[0].ToString());
            Assert.Equal("05-Mar-24 14:30:00", closed[1].ToString());
        }

        [Fact]
        public void TSqlForms_AreRewritten_IncludingTheFiveHoursThirtyOffset()
        {
            string cid = NewSubject(Unique("co"), Unique("subj"));
            // getdate()+'05:30:00' is the T-SQL form under test; rows with IDs 2 and 10 are
            // inserted.
            string insert = "INSERT INTO  commentstbl (CID,id,EMPLOYEENAME,comments,xtr1,xtr2,xtr3,in_time) VALUES (@cid,@id,@employeename,@comments,getdate()+'" + "05:30:00" + "','0','0',@docnumber)";
            foreach (string id in new[] { "2", "10" })
                Assert.Equal(1, cn.SetData(Sql(insert, "@cid", cid, "@id", id, "@employeename", "ravi", "@comments", "c", "@docnumber", "Paint")));

            DataRow times = cn.GetData(Sql("SELECT xtr1, getdate() FROM commentstbl WHERE CID=@cid AND ID =@id", "@cid", cid, "@id", "2")).Rows[0];
            // The stored time minus the current time should be 330 minutes; 329 to 331 allows for
            // the seconds between the two statements.
            TimeSpan offset = (DateTime)times[0] - (DateTime)times[1];
            Assert.InRange(offset.TotalMinutes, 329, 331);

            // max over CONVERT(BIGINT, ID) is numeric (10, not "2"); isnull gives '0' when nothing is open
            string maxOpen = "SELECT isnull(max(CONVERT(BIGINT,ID)),'0') FROM commentstbl WHERE CID=@cid AND STATUS = 'N'";
            Assert.Equal("10", cn.GetData(Sql(maxOpen, "@cid", cid)).Rows[0][0].ToString());
            Assert.Equal("0", cn.GetData(Sql(maxOpen, "@cid", "999999999")).Rows[0][0].ToString());
            // This test's subject is the newest, so it holds the largest numeric CID.
            Assert.Equal(cid, cn.GetData(Sql("select max(convert(bigint,cid)) from customermaster")).Rows[0][0].ToString());
        }

        [Fact]
        public void ParameterLeftOutOrNull_ArrivesAsNull()
        {
            string user = Unique("user");
            // @Mobile is a C# null (not sent, like SqlClient); @Email is not added at all
            Assert.Equal(1, cn.SetData(Procedure("[UserMaster_SP]", "ICUST", "@UserId", user, "@UserName", user, "@Password", user, "@Address", user, "@Mobile", null)));

            // Both the null @Mobile and the omitted @Email are stored as NULL, and chkuser then
            // finds exactly one row for the user.
            DataRow row = cn.GetData(Sql("SELECT username, mobile, email FROM usermaster WHERE userid = @userid", "@userid", user)).Rows[0];
            Assert.Equal(user, row[0].ToString());
            Assert.Equal(DBNull.Value, row[1]);
            Assert.Equal(DBNull.Value, row[2]);
            Assert.Single(cn.GetData(Procedure("[UserMaster_SP]", "chkuser", "@UserId", user)).Rows);
        }
    }
}
