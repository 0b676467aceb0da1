/*
 * Adds a Native property exposing the Android BluetoothGattService behind the service.
 */
using Android.Bluetooth;



namespace Plugin.BluetoothLE.Server
{
    public interface IDroidGattService : IGattService
    {
        BluetoothGattService Native { get; }
    }
}
