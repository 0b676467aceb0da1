using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using ZaldaNex.com.Geoposition;

namespace ZaldaNex.com.utils
{
    /// <summary>
    /// Location checks through the platform's IGeopositionUtils (false and nothing when none is
    /// registered) and the position through Plugin.Geolocator.
    /// </summary>
    public static class Geolocator
    {
        public static Task<bool> IsGeolocationEnabled()
        {
            IGeopositionUtils geoposition = DependencyService.Get<IGeopositionUtils>();
            return Task.FromResult(geoposition != null && geoposition.IsGeolocationEnabled);
        }

        public static void OpenSettings()
        {
            DependencyService.Get<IGeopositionUtils>()?.OpenSettings();
        }

        /// <summary>
        /// Null when no position comes within the timeout or the lookup fails.
        /// </summary>
        public static async Task<Position> GetPosition(int timeoutSeconds)
        {
            try
            {
                return await Plugin.Geolocator.CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(timeoutSeconds));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
