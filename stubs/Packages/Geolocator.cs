// Stand-in for Plugin.Geolocator (Xam.Plugin.Geolocator): the phone has no GPS, so
// CrossGeolocator.Current answers at once with the position in the settings ZALDANEX_LATITUDE and
// ZALDANEX_LONGITUDE (invariant-culture decimals), or 40.4168, -3.7038 when they are unset.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorPhone();

        class GeolocatorPhone : IGeolocator
        {
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
            {
                return Task.FromResult(new Position
                {
                    Latitude = Leer("ZALDANEX_LATITUDE", 40.4168),
                    Longitude = Leer("ZALDANEX_LONGITUDE", -3.7038)
                });
            }

            static double Leer(string nombre, double valor)
            {
                string texto = Environment.GetEnvironmentVariable(nombre);
                return texto == null ? valor : double.Parse(texto, CultureInfo.InvariantCulture);
            }
        }
    }
}
