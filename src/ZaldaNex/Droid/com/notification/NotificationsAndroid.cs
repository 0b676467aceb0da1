using System.Linq;
using System.Threading.Tasks;
using Firebase.Iid;
using Firebase.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WindowsAzure.Messaging;
using ZaldaNex.com.dto;
using ZaldaNex.com.model;
using ZaldaNex.com.notification;

namespace ZaldaNex.Droid.com.notification
{
    /// <summary>
    /// Android side of INotifications: registers this phone's Firebase token with the app's
    /// notification hub, and shows local notifications as MyFirebaseMessagingService shows pushes.
    /// </summary>
    public class NotificationsAndroid : INotifications
    {
        private readonly NotificationHub hub = new NotificationHub(ModelData.NotificationHubName, ModelData.ListenConnectionString, Android.App.Application.Context);

        public string RegisterId { get; private set; }

        /// <summary>
        /// The hub is reached over the network, which Android forbids on the main thread, so the
        /// registration runs in the background and RegisterId is set when it is done.
        /// </summary>
        public bool Registered(string[] Tags)
        {
            Task.Run(() => RegisterId = hub.Register(FirebaseInstanceId.Instance.Token, Tags).RegistrationId);
            return true;
        }

        public bool UnRegistered()
        {
            Task.Run(() => hub.UnregisterAll(FirebaseInstanceId.Instance.Token));
            RegisterId = null;
            return true;
        }

        /// <summary>
        /// The message's fields are named as the keys of a push's data, so each becomes one data
        /// value (arrays and DataExtra as JSON) and the Firebase service builds the notification.
        /// </summary>
        public void SendNotification(NotificationMessage not)
        {
            RemoteMessage message = new RemoteMessage.Builder(Android.App.Application.Context.PackageName)
                .SetData(JObject.FromObject(not).Properties().ToDictionary(p => p.Name, p => p.Value is JValue ? (string)p.Value : p.Value.ToString(Formatting.None)))
                .Build();
            new MyFirebaseMessagingService().OnMessageReceived(message);
        }
    }
}
