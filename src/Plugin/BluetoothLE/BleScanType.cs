/*
 * Lists four scan modes, from Background (0) to LowLatency (3).
 */
namespace Plugin.BluetoothLE
{
    public enum BleScanType
    {
        Background,
        LowPowered,
        Balanced,
        LowLatency
    }
}
