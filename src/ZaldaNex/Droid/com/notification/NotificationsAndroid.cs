using ZaldaNex.com.dto;
using ZaldaNex.com.notification;

namespace ZaldaNex.Droid.com.notification
{
    /// <summary>
    /// Android side of INotifications. Push registration and local notifications are not written
    /// yet: it registers nothing and shows nothing.
    /// </summary>
    public class NotificationsAndroid : INotifications
    {
        public string RegisterId { get; }

        public bool Registered(string[] Tags)
        {
            return false;
        }

        public bool UnRegistered()
        {
            return false;
        }

        public void SendNotification(NotificationMessage not)
        {
        }
    }
}
