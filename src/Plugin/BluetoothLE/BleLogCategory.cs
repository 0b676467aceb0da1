/*
 * Holds three string constants, each equal to its own name, grouped under a log category class.
 */
namespace Plugin.BluetoothLE
{

    public static class BleLogCategory
    {
        public const string Adapter = "Adapter";
        public const string Device = "Device";
        public const string Characteristic = "Characteristic";
    }
}
