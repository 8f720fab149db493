using System;

namespace MILEVAN.Service
{
    /// <summary>
    /// The outside addresses; each may be pointed elsewhere by a setting.
    /// </summary>
    public static class CommonClass
    {
        public static string registerserver = Environment.GetEnvironmentVariable("MILEVAN_REGISTER_SERVER") ?? "203.0.113.10";
        public static string pinghost = Environment.GetEnvironmentVariable("MILEVAN_PING_HOST") ?? "google.com";
        public static string versionurl = Environment.GetEnvironmentVariable("MILEVAN_VERSION_URL") ?? "HTTPS://milevan.example/versionn.txt";
    }
}
