// Stand-in for Xamarin.Azure.NotificationHubs.Android's WindowsAzure.Messaging: the app's notification hub
// client. It keeps one registration a push token on the phone and prints each registration.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> registrations = new Dictionary<string, string>();

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
        }

        /// <summary>
        /// Registers the push token under the tags, replacing its earlier tags; the id stays the token's.
        /// </summary>
        public Registration Register(string pnsHandle, params string[] tags)
        {
            string id;
            lock (registrations)
            {
                if (!registrations.TryGetValue(pnsHandle, out id))
                {
                    id = Guid.NewGuid().ToString();
                    registrations[pnsHandle] = id;
                }
            }
            AndroidSystem.Print("push registration: " + string.Join(", ", tags));
            return new Registration(id);
        }

        public void UnregisterAll(string pnsHandle)
        {
            lock (registrations)
            {
                registrations.Remove(pnsHandle);
            }
            AndroidSystem.Print("push unregistration");
        }
    }

    public class Registration : Java.Lang.Object
    {
        public Registration(string registrationId)
        {
            RegistrationId = registrationId;
        }

        public string RegistrationId { get; }
    }
}
