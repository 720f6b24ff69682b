/*
 * Builds the version string from the running app's own package record in Android's package
 * manager.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
namespace ElvoNex.Services
{
    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion
        {
            get
            {
                var context = Android.App.Application.Context;
                PackageInfo pInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                // For version name 1.2 and version code 7, this returns "1.2.7".
                return $"{pInfo.VersionName}.{pInfo.VersionCode}";
            }
        }
    }
}
