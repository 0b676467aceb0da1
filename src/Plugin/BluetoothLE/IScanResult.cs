/*
 * One scan hit: signal strength, the device, and its advertisement data.
 */
namespace Plugin.BluetoothLE
{
    public interface IScanResult
    {
        int Rssi { get; }
        IDevice Device { get; }
        IAdvertisementData AdvertisementData { get; }
    }
}
