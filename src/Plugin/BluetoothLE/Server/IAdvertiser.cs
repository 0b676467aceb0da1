/*
 * Starts and stops advertising an AdvertisementData payload and reports whether advertising is
 * running.
 */
namespace Plugin.BluetoothLE.Server
{
    public interface IAdvertiser
    {
        bool IsStarted { get; }
        AdvertisementData CurrentAdvertisementData { get; }
        void Start(AdvertisementData adData);
        void Stop();
    }
}
