// Stand-in for Xamarin.Firebase.Messaging's Firebase.Messaging: the service base class a push service derives
// from, and the message handed to it. The phone delivers pushes by calling OnMessageReceived.
using System.Collections.Generic;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnDeletedMessages()
        {
        }

        public virtual void OnMessageSent(string msgId)
        {
        }

        public virtual void OnSendError(string msgId, Java.Lang.Exception exception)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data, string from = null)
        {
            Data = data;
            From = from;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }
    }
}
