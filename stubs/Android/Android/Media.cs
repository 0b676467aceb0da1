// Stand-in for Mono.Android's Android.Graphics and Android.Media: what a notification's icon and sound need. The
// phone shows no images and plays no sounds.
using Android.Content.Res;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// No bitmap (null, as Android answers for an undecodable resource): the app's drawables are not packed.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            return null;
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            return Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}
