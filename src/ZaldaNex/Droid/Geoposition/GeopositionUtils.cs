/*
 * Android location helper that gets the LocationManager lazily on first use and then reuses it. It
 * reports whether any location provider exists and whether a provider other than the ignored ones
 * is enabled, and it opens the location settings screen.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using ZaldaNex.com.Geoposition;
using Java.Lang;
using System;
using System.Linq;

namespace ZaldaNex.Droid.Geoposition
{
    [Preserve(AllMembers = true)]
    public class GeopositionUtils : IGeopositionUtils
    {
        LocationManager locationManager;
        /// <summary>
        /// Lists all providers, enabled or not, and queries them again on every access.
        /// </summary>
        string[] Providers { get { return Manager.GetProviders(enabledOnly: false).ToArray(); } }
        /// <summary>
        /// Providers skipped when deciding whether location is enabled.
        /// </summary>
        string[] IgnoredProviders { get { return new string[] { "passive", "local_database" }; } }
        LocationManager Manager
        {
            get
            {
                if (locationManager == null)
                {
                    locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
                }

                return locationManager;
            }
        }

        public bool IsGeolocationAvailable
        {
            // True when the device has at least one provider, even if every provider is disabled.
            get { return Providers.Length > 0; }
        }
        public bool IsGeolocationEnabled
        {
            // For example, if only passive is enabled, the result is false.
            get { return Providers.Any(p => !IgnoredProviders.Contains(p) && Manager.IsProviderEnabled(p)); }
        }

        public void OpenSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            intent.AddFlags(ActivityFlags.ClearTask);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }

}
