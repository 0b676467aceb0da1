/*
 * Enumerates adapter availability and power states, with Unknown as the zero default.
 */
namespace Plugin.BluetoothLE
{
    public enum AdapterStatus
    {
        Unknown,
        Resetting,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn
    }
}
