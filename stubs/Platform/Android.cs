// Stand-in for the Android platform (Mono.Android): only the members the app and its Android head call.
// The phone is this machine: the Android ID is a setting or comes from /etc/machine-id, the package's
// version is read from the head's AndroidManifest.xml, and a toast is handed to the screen.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        public string PackageName => PM.PackageManager.Manifest("package");
    }

    public class ContentResolver
    {
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { VersionName = Manifest("versionName") };

        internal static string Manifest(string attribute)
        {
            var manifest = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            var found = Regex.Match(manifest, "\\s(android:)?" + attribute + "=\"([^\"]*)\"");
            return found.Success ? found.Groups[2].Value : null;
        }
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }

    public class Activity : Content.Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Content.ContentResolver resolver, string name) =>
                name != AndroidId ? null
                : Environment.GetEnvironmentVariable("MILEVAN_ANDROID_ID")
                  ?? new string(File.ReadAllText("/etc/machine-id").Trim().Take(16).ToArray());
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        readonly string text;

        Toast(string text) => this.text = text;

        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);

        public virtual void Show() => Stubs.Screen.Show("toast: " + text);
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The ids in Resource are this build's own; no library ids need updating here.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Firebase.Messaging
{
    // Stand-in for the push service: it issues this device a token when the app starts.
    public class FirebaseMessagingService
    {
        public virtual void OnNewToken(string token)
        {
        }
    }
}
