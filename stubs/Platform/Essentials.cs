// Stand-in for Xamarin.Essentials' Browser (the served package throws off-device): opening a page
// shows "browser: <uri>" on the device screen.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString(), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri.ToString(), launchMode);

        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Stubs.Screen.Show("browser: " + uri);
            return Task.CompletedTask;
        }
    }
}
