// Stand-in for Mono.Android's Android.OS (Build), Android.Provider (Settings), Android.Runtime and Android.Util:
// an Android 9 (API 28) phone with location, Bluetooth and Wi-Fi on.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        O = 26,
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
            /// <summary>
            /// The phone's secure settings: location on, high accuracy.
            /// </summary>
            public static readonly Dictionary<string, int> Values = new Dictionary<string, int> { { "location_mode", 3 } };

            public static int GetInt(ContentResolver resolver, string name, int def)
            {
                return Values.TryGetValue(name, out int value) ? value : def;
            }
        }

        public static class Global
        {
            /// <summary>
            /// The phone's global settings: Bluetooth and Wi-Fi on.
            /// </summary>
            public static readonly Dictionary<string, int> Values = new Dictionary<string, int> { { "bluetooth_on", 1 }, { "wifi_on", 1 } };

            public static int GetInt(ContentResolver resolver, string name, int def)
            {
                return Values.TryGetValue(name, out int value) ? value : def;
            }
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
