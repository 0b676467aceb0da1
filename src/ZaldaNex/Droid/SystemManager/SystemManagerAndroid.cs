using Android.Content;
using Android.Content.PM;

namespace ZaldaNex.Droid.SystemManager
{
    /// <summary>
    /// Android side of ISystemManager: version name and build number of the installed package,
    /// and web addresses opened outside the app.
    /// </summary>
    public class SystemManagerAndroid : global::com.SystemManager.ISystemManager
    {
        public string Version { get { return Package().VersionName; } }

        public string Build { get { return Package().LongVersionCode.ToString(); } }

        public void OpenUrl(string url)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        private PackageInfo Package()
        {
            Context context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }
    }
}
