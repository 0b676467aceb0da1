using ZaldaNex.com.dto;

namespace ZaldaNex.com.notification
{
    /// <summary>
    /// Both registration calls report success as a bool; RegisterId is the id obtained when
    /// registering.
    /// </summary>
    public interface INotifications
    {
        //register in myserver backend and subscribe to your topics
        bool Registered(string[] Tags);

        //unregitser from topic
        bool UnRegistered();

        //get registerId
        string RegisterId { get; }

        //SendLocalNotification
        void SendNotification(NotificationMessage not);
    }
}
