/*
 * Gives the shared code the installed package's version name, read from the package manager and
 * registered with Xamarin.Forms' DependencyService.
 */
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(MILEVAN.Droid.AppVersionAndBuild))]

namespace MILEVAN.Droid
{
    public class AppVersionAndBuild : IAppVersionAndBuild
    {
        public string GetVersionNumber()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
