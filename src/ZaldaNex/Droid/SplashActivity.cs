using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZaldaNex.com.layout;
using ZaldaNex.com.manager;
using ZaldaNex.Droid.Bluetooth;
using ZaldaNex.Droid.com.notification;
using ZaldaNex.Droid.Geoposition;
using ZaldaNex.Droid.gq.localize;
using ZaldaNex.Droid.gq.socket;
using ZaldaNex.Droid.gq.wifi;
using ZaldaNex.Droid.SystemManager;

namespace com.iot.layouts
{
    /// <summary>
    /// The launcher activity, also opened by a tapped push notification: starts Forms, hands the
    /// shared code its Android services and loads the app.
    /// </summary>
    [Activity(Label = "ZaldaNex", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SplashActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            global::Xamarin.Forms.Forms.Init(this, bundle);

            ManagerController.WiFi = new WIFIAndroid();
            ManagerController.Socket = new SocketAndroid();
            ManagerController.SystemManager = new SystemManagerAndroid();
            ManagerController.Notifications = new NotificationsAndroid();

            // L10n and Geolocator get these through DependencyService.Get.
            DependencyService.Register<Localize>();
            DependencyService.Register<GeopositionUtils>();
            DependencyService.Register<BluetoothUtils>();

            // From Android 8 (API 26) a notification is shown only on a channel that exists;
            // MyFirebaseMessagingService posts to "DefaultChannel".
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                NotificationManager manager = (NotificationManager)GetSystemService(NotificationService);
                manager.CreateNotificationChannel(new NotificationChannel("DefaultChannel", "DefaultChannel", NotificationImportance.Default));
            }

            LoadApplication(new App(new DisplayMetrics(Resources.DisplayMetrics)));
        }
    }
}
