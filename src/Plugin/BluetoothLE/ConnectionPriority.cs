/*
 * Three connection priority levels, Low, Normal and High, numbered 0 to 2.
 */
namespace Plugin.BluetoothLE
{
    public enum ConnectionPriority
    {
        Low,
        Normal,
        High
    }
}
