/*
 * Reports the app's version as the package version name followed by its version code in
 * parentheses, for example "1.4 (27)", read from the Android package manager.
 */
using NativeServices.Abstractions.Models;
using NativeServices.Abstractions.Services;
using Android.App;

namespace NativeServices.Android.Services
{
    public class AndroidAppService : IAppService
    {
        public AppInfo AppInfo
        {
            get
            {
                var version = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
                var build = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionCode;

                return new AppInfo($"{version} ({build})");
            }
        }
    }
}
