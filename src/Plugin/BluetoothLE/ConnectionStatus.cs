/*
 * Connection states of a device; Disconnected is 0 and so the default value.
 */
namespace Plugin.BluetoothLE
{
    public enum ConnectionStatus
    {
        Disconnected,
        Disconnecting,
        Connected,
        Connecting
    }
}
