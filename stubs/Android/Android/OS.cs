// Stand-in for Mono.Android's Android.OS (Build), Android.Provider (Settings), Android.Runtime and Android.Util:
// an Android 9 (API 28) phone. The settings values, which only Wi-Fi code reads, throw NotSupportedException.
using System;
using Android.Content;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";

        public static class Secure
        {
            public static int GetInt(ContentResolver resolver, string name, int def) => throw new NotSupportedException();
        }

        public static class Global
        {
            public static int GetInt(ContentResolver resolver, string name, int def) => throw new NotSupportedException();
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Android renumbers library resource ids here; the app has no libraries with resources.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// The system log, which the phone does not show.
    /// </summary>
    public static class Log
    {
        public static void Info(string tag, string msg)
        {
        }

        public static void Error(string tag, string msg)
        {
        }

        public static void Debug(string tag, string msg)
        {
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
