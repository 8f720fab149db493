using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MILEVAN.Tests
{
    // Starts the app on the console device, in this process or, for jobs that end the app, as its own
    // process fed with commands; the update server answers Version.
    public static class Phone
    {
        public static string Version = "1.0";
        static Phone()
        {
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var updateServer = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            Environment.SetEnvironmentVariable("MILEVAN_PING_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("MILEVAN_REGISTER_SERVER", "127.0.0.1");
            Environment.SetEnvironmentVariable("MILEVAN_VERSION_URL", updateServer + "versionn.txt");
            // The web site's pages the app calls (https) go to a closed loopback port: they fail, as here,
            // with no lookup or traffic off this machine.
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:9");
            var listener = new HttpListener();
            listener.Prefixes.Add(updateServer);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes(Version);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public static ConsoleDevice Start(string androidId)
        {
            Environment.SetEnvironmentVariable("MILEVAN_ANDROID_ID", androidId);
            var device = new ConsoleDevice(TextWriter.Null);
            device.Start();
            device.Render();
            return device;
        }

        // The number the screen gives the first control whose line starts with what (e.g. "button: REGISTER").
        public static int Number(this ConsoleDevice device, string what)
        {
            var found = System.Text.RegularExpressions.Regex.Match(device.Render(),
                @"\[(\d+)\] " + System.Text.RegularExpressions.Regex.Escape(what));
            Assert.True(found.Success, what + " is not on the screen:\n" + device.Render());
            return int.Parse(found.Groups[1].Value);
        }

        // Taps the first button whose text starts with button.
        public static void Tap(this ConsoleDevice device, string button) => device.Do("tap " + device.Number("button: " + button));

        // Taps and answers as a user would; returns the screen.
        public static string Do(this ConsoleDevice device, params string[] commands)
        {
            foreach (var command in commands)
            {
                device.Do(command);
                device.Render();
            }
            return device.Render();
        }

        // The device as its own process; offline runs it in a network namespace with no network.
        public static string Run(string androidId, string commands, bool offline = false)
        {
            var device = Path.Combine(AppContext.BaseDirectory, "MILEVAN.Device.dll");
            var start = offline ? new ProcessStartInfo("unshare", "-n dotnet " + device) : new ProcessStartInfo("dotnet", device);
            start.RedirectStandardInput = start.RedirectStandardOutput = true;
            start.Environment["MILEVAN_ANDROID_ID"] = androidId;
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(commands);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static DataTable Sql(string text, params object[] values)
        {
            using (var connection = new SqlConnection(DBConnection.connectionString))
            {
                var command = new SqlCommand(text, connection);
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                var table = new DataTable();
                new SqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        // Until disposed the database fails each action ("insert", "update", "delete") on table, as a
        // server error would; "select" takes the table away, so that every statement on it fails.
        public static IDisposable Refuse(string table, string action)
        {
            var undo = action == "select" ? "rename table " + table + "_away to " + table : "drop trigger refuse_" + table + "_" + action;
            Sql(action == "select" ? "rename table " + table + " to " + table + "_away"
                : "create trigger refuse_" + table + "_" + action + " before " + action + " on " + table +
                  " for each row signal sqlstate '45000' set message_text = 'refused'");
            return new Undo(() => Sql(undo));
        }

        sealed class Undo : IDisposable
        {
            readonly Action undo;
            public Undo(Action undo) => this.undo = undo;
            public void Dispose() => undo();
        }

        public static void Approve(string androidId, string userid, object authority = null) =>
            Sql("insert into newdeviceacess(deviceid,userid,Cname,tokens,AUTHORITY) values(@p0,@p1,@p1,'0',@p2)",
                androidId, userid, authority ?? "Yes");
    }
}
