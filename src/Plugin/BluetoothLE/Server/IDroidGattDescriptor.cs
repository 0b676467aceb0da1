/*
 * Adds a Native property exposing the Android BluetoothGattDescriptor behind the descriptor.
 */
using Android.Bluetooth;


namespace Plugin.BluetoothLE.Server
{
    public interface IDroidGattDescriptor : IGattDescriptor
    {
        BluetoothGattDescriptor Native { get; }
    }
}
