// Stand-in for Xamarin.Firebase.Messaging's Firebase.Messaging: the service base class a push service derives
// from, and the message handed to it. The phone delivers pushes by calling OnMessageReceived. Also
// Xamarin.Firebase.Iid's Firebase.Iid: the phone's push token, made once a run.
using System;
using System.Collections.Generic;
using Android.App;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}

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
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }

        /// <summary>
        /// A message the app makes itself; its addressee is not kept.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private IDictionary<string, string> data = new Dictionary<string, string>();

            public Builder(string to)
            {
            }

            public Builder SetData(IDictionary<string, string> data)
            {
                this.data = data;
                return this;
            }

            public RemoteMessage Build()
            {
                return new RemoteMessage(data);
            }
        }
    }
}
