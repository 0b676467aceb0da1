/*
 * Pairing states of a device, with Unavailiable as the zero default.
 */
namespace Plugin.BluetoothLE
{
    public enum PairingStatus
    {
        Unavailiable,
        NotPaired,
        Paired
    }
}
