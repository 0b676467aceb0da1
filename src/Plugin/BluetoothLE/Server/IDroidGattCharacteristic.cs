/*
 * Adds a Native property exposing the Android BluetoothGattCharacteristic behind the
 * characteristic.
 */
using Android.Bluetooth;



namespace Plugin.BluetoothLE.Server
{
    public interface IDroidGattCharacteristic : IGattCharacteristic
    {
        BluetoothGattCharacteristic Native { get; }
    }
}
