// Stand-in for Mono.Android's Android.App: the application context, services, pending intents and the phone's
// notification shade (NotificationManager.Shown).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// The actions are ignored in this stub; in Mono.Android the attribute keeps them and they
        /// become intent filters in the generated manifest.
        /// </summary>
        public IntentFilterAttribute(string[] actions)
        {
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000
    }

    /// <summary>
    /// An intent kept for later. As on Android, asking again for the same kind, request code and intent
    /// (Intent.FilterEquals) gives the same PendingIntent; UpdateCurrent replaces its extras.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// Entries are never dropped in this stub, which has no Cancel; on Android
        /// PendingIntent.Cancel removes one, so the next request makes a new one.
        /// </summary>
        private static readonly List<PendingIntent> created = new List<PendingIntent>();

        private PendingIntent(Context context, int requestCode, Intent intent, bool broadcast)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            IsBroadcast = broadcast;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; private set; }
        public bool IsBroadcast { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(context, requestCode, intent, flags, false);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(context, requestCode, intent, flags, true);
        }

        private static PendingIntent Get(Context context, int requestCode, Intent intent, PendingIntentFlags flags, bool broadcast)
        {
            lock (created)
            {
                PendingIntent same = created.Find(p => p.IsBroadcast == broadcast && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
                if (same == null)
                {
                    same = new PendingIntent(context, requestCode, intent, broadcast);
                    created.Add(same);
                }
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                {
                    same.Intent = intent;
                }
                return same;
            }
        }

        /// <summary>
        /// Does what the intent asks, as the phone does on a tap: a broadcast reaches its receivers
        /// (Context.SendBroadcast); an activity is printed as "open activity: TypeName".
        /// </summary>
        public void Send()
        {
            if (IsBroadcast)
            {
                Context.SendBroadcast(Intent);
            }
            else
            {
                AndroidSystem.Print("open activity: " + (Intent.Component?.Name ?? Intent.Action));
            }
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public List<Action> Actions { get; } = new List<Action>();

        public class Action : Java.Lang.Object
        {
            public Action(string title, PendingIntent intent)
            {
                Title = title;
                ActionIntent = intent;
            }

            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Name and importance are ignored in this stub; an Android channel keeps both, and the
        /// user sees the name in the app's notification settings.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// One notification the phone shows (Android: Android.Service.Notification.StatusBarNotification).
    /// </summary>
    public class StatusBarNotification
    {
        public StatusBarNotification(string tag, int id, Notification notification)
        {
            Tag = tag;
            Id = id;
            Notification = notification;
        }

        public string Tag { get; }
        public int Id { get; }
        public Notification Notification { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// The notifications the phone shows, in posting order; a tag and id pair is shown once.
        /// </summary>
        public static readonly List<StatusBarNotification> Shown = new List<StatusBarNotification>();
        private static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                channels[channel.Id] = channel;
            }
        }

        /// <summary>
        /// Shows the notification, replacing the one with the same tag and id. From Android 8 (API 26) a
        /// notification whose channel was not created is dropped with a developer warning.
        /// </summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (channels)
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26 && !channels.ContainsKey(notification.ChannelId ?? ""))
                {
                    AndroidSystem.Print("developer warning: failed to post notification on channel \"" + notification.ChannelId + "\"");
                    return;
                }
            }
            lock (Shown)
            {
                int index = Shown.FindIndex(n => n.Tag == tag && n.Id == id);
                StatusBarNotification shown = new StatusBarNotification(tag, id, notification);
                if (index >= 0)
                {
                    Shown[index] = shown;
                }
                else
                {
                    Shown.Add(shown);
                }
            }
            AndroidSystem.Print("notification: " + notification.Title + " | " + notification.Text + string.Concat(notification.Actions.Select(a => " [" + a.Title + "]")));
        }

        public void Cancel(string tag, int id)
        {
            StatusBarNotification gone;
            lock (Shown)
            {
                gone = Shown.Find(n => n.Tag == tag && n.Id == id);
                Shown.Remove(gone);
            }
            if (gone != null)
            {
                AndroidSystem.Print("notification removed: " + gone.Notification.Title + " | " + gone.Notification.Text);
            }
        }
    }
}
