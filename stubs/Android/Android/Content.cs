// Stand-in for Mono.Android's Android.Content (Context services, intents, broadcast receivers), Android.Content.PM
// and Android.Content.Res: one phone, whose system services and resources all contexts share. Receiver
// registration, activity resolution, other packages' resources, the content resolver and string resources, which
// no offered job uses, throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Bluetooth;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;

namespace Android.Content
{
    public partial class Context
    {
        public const string LocationService = "location";
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NotificationService = "notification";

        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            { LocationService, new LocationManager() },
            { BluetoothService, new BluetoothManager() },
            { ConnectivityService, new Android.Net.ConnectivityManager() },
            { WifiService, new Android.Net.Wifi.WifiManager() },
            { NotificationService, new NotificationManager() }
        };
        private static readonly PackageManager packageManager = new PackageManager();
        private static readonly Resources resources = new Resources();

        public string PackageName => "com.gq.zaldanex";
        public PackageManager PackageManager => packageManager;
        public ContentResolver ContentResolver => throw new NotSupportedException();
        public Resources Resources => resources;

        public string GetString(int resId) => throw new NotSupportedException();

        public Java.Lang.Object GetSystemService(string name)
        {
            return services.TryGetValue(name, out Java.Lang.Object service) ? service : null;
        }

        /// <summary>
        /// The phone opens a URL (ACTION_VIEW with data) in its browser, any other action as a settings page.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            AndroidSystem.Print(intent.Action == Intent.ActionView && intent.Data != null ? "open url: " + intent.Data : "open settings: " + intent.Action);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => throw new NotSupportedException();
        public void UnregisterReceiver(BroadcastReceiver receiver) => throw new NotSupportedException();

        /// <summary>
        /// Delivers the intent, on the calling thread, to a new instance of the receiver it names (the app sends
        /// only such explicit intents).
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(this, intent);
        }
    }

    /// <summary>
    /// The types of the assemblies built against this Mono.Android (the app's).
    /// </summary>
    internal static class AppTypes
    {
        public static IEnumerable<Type> All()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "Mono.Android"))
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                });
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        /// <summary>
        /// The activity or receiver class an explicit intent names (Android: a ComponentName).
        /// </summary>
        public Type Component { get; }

        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out object value) && value is int number ? number : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as string : null;
        }

        /// <summary>
        /// Same action, data and component, extras aside: what makes two PendingIntents one.
        /// </summary>
        public bool FilterEquals(Intent other)
        {
            return other != null && Action == other.Action && Component == other.Component && Data?.ToString() == other.Data?.ToString();
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            throw new NotSupportedException();
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public long LongVersionCode { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags) => throw new NotSupportedException();
        public Resources GetResourcesForApplication(string packageName) => throw new NotSupportedException();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Application.Context.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { VersionName = "1.0", LongVersionCode = 1 };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// A phone's screen: 1080 x 1920 pixels at density 3.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3 };

        /// <summary>
        /// Looks the name up in the app's generated Resource class (e.g. Resource.Drawable); 0 when absent or
        /// when asked for another package, whose resources this phone does not hold.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage != Application.Context.PackageName)
            {
                return 0;
            }
            Type kind = AppTypes.All().FirstOrDefault(t => t.DeclaringType?.Name == "Resource" && t.Name.Equals(defType, StringComparison.OrdinalIgnoreCase));
            FieldInfo field = kind?.GetField(name);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public string GetString(int id) => throw new NotSupportedException();
    }
}
