// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init and the
// activity that loads the app. There is no renderer: the console device (stubs/Device) shows the pages.
// Alerts wait in Stubs.Phone.Alerts until the user answers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public static class Phone
    {
        public static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            // The app's documents folder, which a phone always has (GetFolderPath gives "" for a missing one).
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.ScreenInfo();
            DependencyService.Register<Platform.Android.SystemResources>();
            DependencyService.Register<Platform.Android.PropertyStore>();
            // Once per process, however often the app starts in it (else each alert shows once per start).
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Stubs.Phone.Alerts, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Stubs.Phone.Alerts, Page.AlertSignalName,
                (page, alert) => Stubs.Phone.Alerts.Add(alert));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        // What the launcher calls when it starts the activity.
        public void PerformCreate() => OnCreate(null);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected void LoadApplication(Application application)
        {
            // As the platform's SetPage: a new main page shows with no modal page over it.
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    while (application.MainPage.Navigation.ModalStack.Count > 0)
                        application.MainPage.Navigation.PopModalAsync(false);
            };
            application.SendStart();
            var token = "fcm:" + global::Android.Provider.Settings.Secure.GetString(ContentResolver,
                global::Android.Provider.Settings.Secure.AndroidId);
            foreach (var service in GetType().Assembly.GetTypes().Where(t =>
                         t.IsSubclassOf(typeof(Firebase.Messaging.FirebaseMessagingService))))
                ((Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service)).OnNewToken(token);
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Stubs.MainThread.IsMain;
        /// <summary>
        /// Always Light here, whatever the system theme, which the platform reports as it is set.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Stubs.MainThread.BeginInvoke(action);

        public Ticker CreateTicker() => new StillTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Every NamedSize gives 14 here, where the Android platform returns a distinct size for
        /// each name.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellationToken is ignored here, so a cancelled image load still runs to the end.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new Store();

        public void OpenUriAction(Uri uri) => Stubs.Screen.Show("browser: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures 100 by 20 here, whatever its content or constraints, where the
        /// platform measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));
    }

    // The application's own storage (UriImageSource keeps its image cache there): a folder under the
    // temp folder.
    class Store : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "MILEVAN-store");

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(Root, path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(Root, path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(Root, path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(Path.Combine(Root, path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Path.Combine(Root, path), mode, access, share));
    }

    // No animation runs without a renderer.
    class StillTicker : Ticker
    {
        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Application.Properties live as long as the app process.
    class PropertyStore : IDeserializer
    {
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties) => Task.CompletedTask;
    }
}
