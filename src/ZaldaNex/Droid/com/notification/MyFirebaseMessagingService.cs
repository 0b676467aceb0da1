/*
 * Turns incoming Firebase data messages into Android notifications. OnMessageReceived prepares
 * Xamarin.Forms and the locale, then parses the JSON held under the DataExtra key. It hands both
 * to createNotification, which builds the title and body, translating localisation keys when plain
 * text is absent. It also picks icons by drawable name and posts the notification with the message
 * id as tag and a CRC16-derived numeric id. Extras go onto an intent that opens SplashActivity,
 * and up to five action buttons become broadcasts to NotificationReceiver carrying that tag and
 * id. Failures are reported to App Center Crashes and swallowed.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using com.iot.layouts;
using Firebase.Messaging;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AndroidUtils = ZaldaNex.com.utils.Utils;
using L10n = ZaldaNex.gq.localize.L10n;
using static ZaldaNex.gq.localize.L10n;

namespace ZaldaNex.Droid.com.notification
{
    /// <summary>
    /// Registered with the Firebase messaging intent filter so the platform delivers message events
    /// here; Name fixes the Java class name used in the manifest.
    /// </summary>
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Enabled = true, Exported = true, Name = "com.velrarix.next.MyFirebaseMessagingService")]
    [IntentFilter(new string[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        public const string TIPO_NOTIFICATION_USUARIO_NUEVO = "NOTIFICATION_USUARIO_NUEVO";
        public const string TIPO_NOTIFICATION_EQUIPO = "NOTIFICATION_EQUIPO";
        public const string TIPO_NOTIFICATION = "NOTIFICATION";

        // Keys looked up in RemoteMessage.Data; createNotification reads the id, title, body,
        // their localisation keys and arguments, and the launch image.
        public const string NOTIFICATION_SOUND = "sound";
        public const string NOTIFICATION_BADGE = "badge";
        public const string NOTIFICATION_URL = "url";
        public const string NOTIFICATION_CONTENT_AVAILABLE = "content_available";
        public const string NOTIFICATION_CATEGORY = "category";
        public const string NOTIFICATION_ID = "id";
        public const string NOTIFICATION_TITLE = "title";
        public const string NOTIFICATION_BODY = "body";
        public const string NOTIFICATION_TITLE_LOC_KEY = "title_loc_key";
        public const string NOTIFICATION_TITLE_LOC_ARGS = "title_loc_args";
        public const string NOTIFICATION_ACTION_LOC_KEY = "action_loc_key";
        public const string NOTIFICATION_LOC_KEY = "loc_key";
        public const string NOTIFICATION_LOC_ARGS = "loc_args";
        public const string NOTIFICATION_LAUNCH_IMAGE = "launch_image";
        // Data key whose value is a JSON object; its properties become intent extras and also hold
        // the button definitions.
        public const string NOTIFICATION_EXTRAS = "DataExtra";

        public const string NOTIFICATION_EXTRAS_TIPO = "TIPO";
        public const string NOTIFICATION_EXTRAS_NOTIFICATION_ID = "NOTIFICATION_ID";

        // Format templates for up to five action buttons, where {0} is the button index, so button
        // 2's label is read from BUTTON[2]_NOMBRE.
        public const string NOTIFICATION_EXTRAS_BUTTON_NOMBRE = "BUTTON[{0}]_NOMBRE";
        public const string NOTIFICATION_EXTRAS_BUTTON_TIPO = "BUTTON[{0}]_TIPO";
        public const string NOTIFICATION_EXTRAS_BUTTON_LINK = "BUTTON[{0}]_LINK";
        public const string NOTIFICATION_EXTRAS_BUTTON_ICON = "BUTTON[{0}]_ICON";

        public const string NOTIFICATION_EXTRAS_EQUIPOID = "EquipoId";
        public const string NOTIFICATION_EXTRAS_USUARIOEQUIPOID = "UsuarioEquipoId";
        public const string NOTIFICATION_EXTRAS_USUARIOID = "UsuarioId";
        public const string NOTIFICATION_EXTRAS_EQUIPOHISTORIAID = "EquipoHistoriaId";
        public const string NOTIFICATION_EXTRAS_REMAININGTIME = "RemainingTime";
        public const string NOTIFICATION_EXTRAS_TIMEDELAY = "TimeDelay";

        public MyFirebaseMessagingService()
        {
            Android.Util.Log.Debug(TAG, "Init");
        }

        public override void OnDeletedMessages()
        {
            base.OnDeletedMessages();
        }

        // Entry point for each incoming message, which can run while no activity is alive, so
        // Forms and the locale are set up before any translation is done.
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                Android.Util.Log.Debug(TAG, "From: " + message.From);

                // Init runs only when nothing in the process has initialised Forms yet, so an
                // already running UI is left as it is.
                if (!Xamarin.Forms.Forms.IsInitialized)
                {
                    Xamarin.Forms.Forms.Init(Application.Context, null);
                }

                ZaldaNex.gq.localize.L10n.SetLocale();

                // A DataExtra value that is not valid JSON throws here, and the catch below drops
                // the message without showing a notification.
                JToken extras = (JToken)JsonConvert.DeserializeObject(AndroidUtils.GetVal(message.Data, NOTIFICATION_EXTRAS));

                createNotification(message, extras);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Android.Util.Log.Error(TAG, ex.Message.ToString());
            }
        }

        public override void OnMessageSent(string msgId)
        {
            base.OnMessageSent(msgId);
        }

        public override void OnSendError(string msgId, Java.Lang.Exception exception)
        {
            base.OnSendError(msgId, exception);
        }

        // Builds and posts one notification from the message data and the parsed extras, which may
        // be null. Every step shares one try, so any failure, such as a malformed argument list,
        // leaves nothing shown and is only reported.
        private void createNotification(RemoteMessage message, JToken extras)
        {
            try
            {
                var context = Android.App.Application.Context;

                // The message id serves as the notification tag and, through its checksum, as the
                // numeric id; the button intents carry both so NotificationReceiver can cancel
                // this exact notification.
                string TAG = AndroidUtils.GetVal(message.Data, NOTIFICATION_ID);
                string title = AndroidUtils.GetVal(message.Data, NOTIFICATION_TITLE);
                string body = AndroidUtils.GetVal(message.Data, NOTIFICATION_BODY);
                string launchImage = AndroidUtils.GetVal(message.Data, NOTIFICATION_LAUNCH_IMAGE);

                int imageSmallResID = Resource.Drawable.ic_launcher;
                // A plain title wins; otherwise title_loc_key is translated. With title_loc_args
                // of ["Pump","3"] and a translation "{0} has {1} alerts", the title becomes "Pump
                // has 3 alerts". The args must be a JSON array of strings.
                if (string.IsNullOrWhiteSpace(title))
                {
                    title = AndroidUtils.GetVal(message.Data, NOTIFICATION_TITLE_LOC_KEY);
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        string args = AndroidUtils.GetVal(message.Data, NOTIFICATION_TITLE_LOC_ARGS);
                        if (!string.IsNullOrWhiteSpace(args))
                        {
                            List<string> argsList = JsonConvert.DeserializeObject<List<string>>(args);
                            title = string.Format(L10n.Traslate(title), argsList.ToArray());
                        }
                        else
                        {
                            title = L10n.Traslate(title);
                        }
                    }
                }
                // Same fallback for the body, using loc_key and loc_args.
                if (string.IsNullOrWhiteSpace(body))
                {
                    body = AndroidUtils.GetVal(message.Data, NOTIFICATION_LOC_KEY);
                    if (!string.IsNullOrWhiteSpace(body))
                    {
                        string args = AndroidUtils.GetVal(message.Data, NOTIFICATION_LOC_ARGS);
                        if (!string.IsNullOrWhiteSpace(args))
                        {
                            List<string> argsList = JsonConvert.DeserializeObject<List<string>>(args);
                            body = string.Format(L10n.Traslate(body), argsList.ToArray());
                        }
                        else
                        {
                            body = L10n.Traslate(body);
                        }
                    }
                }

                // GetIdentifier returns 0 for an unknown name, so only a drawable that is found
                // replaces ic_launcher as the small icon; for a launch_image of "alarm.png" the
                // drawable named alarm is looked up.
                int launchImageResID = -1;
                if (!string.IsNullOrWhiteSpace(launchImage))
                {
                    launchImageResID = getImageResourceByName(launchImage.Replace(".png", ""));
                }
                if (launchImageResID > 0)
                {
                    imageSmallResID = launchImageResID;
                }

                // The same message id always yields the same numeric id, so a repeated id replaces
                // the earlier notification instead of stacking.
                int NotId = ZaldaNex.com.utils.CRC16.ComputeChecksum(TAG);
                // Titles containing MANTENIMIENTO in any letter case get the fixed id 38 instead
                // of the checksum; notifications are keyed by tag and id together, so they replace
                // one another only when their tags also match.
                if (title.ToString().ToUpper().Contains("MANTENIMIENTO"))
                {
                    NotId = 38;
                }

                // Tapping the body opens SplashActivity with every DataExtra property as a string
                // extra. The cast to JProperty requires extras to be a JSON object, and a nested
                // value that cannot convert to string throws into the catch.
                Intent intent = new Intent(context, typeof(SplashActivity));
                if (extras != null)
                {
                    JEnumerable<JToken> Children = extras.Children();
                    foreach (JToken itemActual in Children)
                    {
                        JProperty itemSon = (JProperty)itemActual;
                        intent.PutExtra(itemSon.Name, itemSon.Value.Value<string>());
                    }
                }
                // The request code is the notification id, so each notification keeps its own launch
                // PendingIntent and extras; UpdateCurrent refreshes only the one it replaces.
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, NotId, intent, PendingIntentFlags.UpdateCurrent);

                NotificationCompat.InboxStyle inboxStyle = new NotificationCompat.InboxStyle();
                // Each body line becomes one inbox line in the expanded view, so a body of "a\nb"
                // shows two lines.
                var strings = body.Split('\n');

                foreach (var s in strings)
                {
                    inboxStyle.AddLine(s);
                }
                inboxStyle.SetSummaryText("");

                NotificationCompat.Builder builder;
                // From API 26 a notification needs a channel, so the builder gets the channel id
                // DefaultChannel; older builds use the constructor without one.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    builder = new NotificationCompat.Builder(context, "DefaultChannel");
                }
                else
                {
                    builder = new NotificationCompat.Builder(context);
                }

                builder
                    .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.ic_launcher))
                    .SetSmallIcon(imageSmallResID)
                    .SetTicker("")
                    .SetAutoCancel(true)
                    .SetContentTitle(title)
                    .SetContentText(body)
                    .SetStyle(inboxStyle)
                    .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));

                // Buttons are read for indices 0 to 4, and the loop stops at the first index with
                // no label, so a gap at index 1 hides buttons 2 to 4.
                if (extras != null)
                {
                    for (int NumActionButton = 0; NumActionButton < 5; NumActionButton++)
                    {
                        JToken actionText = extras[string.Format(NOTIFICATION_EXTRAS_BUTTON_NOMBRE, NumActionButton)];
                        if (actionText != null)
                        {
                            JToken actionIcon = extras[string.Format(NOTIFICATION_EXTRAS_BUTTON_ICON, NumActionButton)];
                            JToken actionTipo = extras[string.Format(NOTIFICATION_EXTRAS_BUTTON_TIPO, NumActionButton)];
                            JToken actionLink = extras[string.Format(NOTIFICATION_EXTRAS_BUTTON_LINK, NumActionButton)];
                            // NOTIFICATION_ID has no placeholder, so every button reads the same
                            // top-level NOTIFICATION_ID property.
                            JToken actionId = extras[string.Format(NOTIFICATION_EXTRAS_NOTIFICATION_ID, NumActionButton)];
                            int actionIconResID = 0;
                            string actionIconName = actionIcon.Value<string>();
                            if (!string.IsNullOrWhiteSpace(actionIconName))
                            {
                                actionIconResID = getImageResourceByName(actionIconName.Replace(".png", ""));
                            }

                            // The intent names NotificationReceiver as its component, so it is
                            // delivered to that class whatever its action string is.
                            Intent button1Intent = new Intent(context, typeof(NotificationReceiver));
                            // The action embeds the button's type and index, such as
                            // ACTION_OPEN_1, so the buttons' intents differ and their
                            // PendingIntents stay separate even though all use request code NotId
                            // * 100.
                            button1Intent.SetAction("ACTION_" + actionTipo.Value<string>() + "_" + NumActionButton);
                            button1Intent.PutExtra("LINK", (actionLink == null ? "" : actionLink.Value<string>()));
                            button1Intent.PutExtra(NOTIFICATION_EXTRAS_NOTIFICATION_ID, actionId.Value<string>());
                            button1Intent.PutExtra("TAG", TAG);
                            button1Intent.PutExtra("NotId", NotId);
                            button1Intent.PutExtra(NOTIFICATION_EXTRAS_TIPO, actionTipo.Value<string>());

                            PendingIntent button1PendingIntent = PendingIntent.GetBroadcast(context, NotId * 100, button1Intent, PendingIntentFlags.UpdateCurrent);

                            builder.AddAction(actionIconResID, actionText.Value<string>(), button1PendingIntent);
                        }
                        else
                        {
                            // The content intent is set only when there are no buttons at all;
                            // once any button exists, the body carries no tap intent and the
                            // buttons are the only actions.
                            if (NumActionButton == 0)
                            {
                                builder.SetContentIntent(pendingIntent);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Without extras there are no buttons either, so a tap opens the app.
                    builder.SetContentIntent(pendingIntent);
                }

                NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
                // Posted under both tag and id, the same pair that NotificationReceiver later
                // passes to Cancel.
                notificationManager.Notify(TAG, NotId, builder.Build());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        // Resolves a string resource of this package by name; GetIdentifier gives 0 when the name
        // is unknown.
        private string getStringResourceByName(string aString)
        {
            string packageName = Android.App.Application.Context.PackageName;
            int resId = Android.App.Application.Context.Resources.GetIdentifier(aString, "string", packageName);
            return Android.App.Application.Context.GetString(resId);
        }
        // Returns the drawable id for a resource name without extension, or 0 when none exists,
        // which callers treat as no icon.
        private int getImageResourceByName(string aString)
        {
            string packageName = Android.App.Application.Context.PackageName;
            return Android.App.Application.Context.Resources.GetIdentifier(aString, "drawable", packageName);
        }

        private void ScheduleJob()
        {
        }
    }
}
