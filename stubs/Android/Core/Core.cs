// Stand-in for Mono.Android's base types (Java.Lang.Object, Android.Content.Context, Android.App.Activity,
// Android.OS.Bundle): the classes the app's Android code derives from. Other members of these partial classes
// stand in the files beside this one.
using System;

namespace Java.Lang
{
    public partial class Object
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
    }
}

namespace Android.App
{
    /// <summary>
    /// What the phone shows outside the app (an opened URL, a notification, a push registration): the phone
    /// program prints each line it is handed.
    /// </summary>
    public static class AndroidSystem
    {
        public static event Action<string> Printed;

        public static void Print(string line)
        {
            Printed?.Invoke(line);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public partial class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// The phone starts an activity as Android does: it creates it and calls OnCreate.
        /// </summary>
        public static Activity Launch(Type activity)
        {
            Activity created = (Activity)System.Activator.CreateInstance(activity);
            created.OnCreate(null);
            return created;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }
}
