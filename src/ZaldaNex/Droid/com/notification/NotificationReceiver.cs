/*
 * Handles taps on the action buttons that MyFirebaseMessagingService adds to its notifications.
 * Each tap's intent carries the notification's tag and numeric id, and the receiver cancels that
 * notification; errors are reported to App Center and written to the console.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using com.iot.layouts;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;

namespace ZaldaNex.Droid.com.notification
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "ACTION_0", "ACTION_1", "ACTION_2", "ACTION_3", "ACTION_4" })]
    public class NotificationReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                var action = intent.Action;

                // NotId falls back to 1 when the extra is missing, so such an intent cancels a
                // notification with id 1 under the given tag.
                int NotId = intent.GetIntExtra("NotId", 1);
                var tipo = intent.GetStringExtra(MyFirebaseMessagingService.NOTIFICATION_EXTRAS_TIPO);
                var TAG = intent.GetStringExtra("TAG");
                var LINK = intent.GetStringExtra("LINK");
                var NotifyId = intent.GetStringExtra(MyFirebaseMessagingService.NOTIFICATION_EXTRAS_NOTIFICATION_ID);

                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                // The notification was posted with a tag as well, and a cancel without the tag
                // matches only untagged notifications, so both are given.
                notificationManager.Cancel(TAG, NotId);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                System.Console.Write(ex.Message);
            }
        }
    }
}
