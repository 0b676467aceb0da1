/*
 * Contract for checking location availability and enabled state, and for opening location
 * settings.
 */
namespace ZaldaNex.com.Geoposition
{

    public interface IGeopositionUtils
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        void OpenSettings();
    }

}
