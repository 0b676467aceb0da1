// Stand-in for Xamarin.Android.Support.Compat's Android.Support.V4.App: NotificationCompat builds an
// Android.App.Notification; NotificationManagerCompat posts it through the phone's NotificationManager.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        /// <summary>
        /// The expanded view, which the phone does not show.
        /// </summary>
        public class InboxStyle : Style
        {
            public InboxStyle AddLine(string cs)
            {
                return this;
            }

            public InboxStyle SetSummaryText(string cs)
            {
                return this;
            }
        }

        /// <summary>
        /// Keeps what the phone shows: channel, title, text, auto-cancel, tap intent and actions. Icons, images,
        /// ticker, style and sound are not shown.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound)
            {
                return this;
            }

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                notification.Actions.Add(new Notification.Action(title, intent));
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Returns the one Notification this builder fills, so a later setter or a second Build
            /// changes the earlier result too; Android's Build makes a new Notification each time.
            /// </summary>
            public Notification Build()
            {
                return notification;
            }
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager manager;

        private NotificationManagerCompat(NotificationManager manager)
        {
            this.manager = manager;
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
        }

        public void Notify(string tag, int id, Notification notification)
        {
            manager.Notify(tag, id, notification);
        }
    }
}
