using System;

namespace Plugin.BluetoothLE
{
    [Flags]
    public enum AdapterFeatures
    {
        /// <summary>
        /// None has no bit set, so None.HasFlag(x) is false for any feature x.
        /// </summary>
        None                = 0,
        ControlAdapterState = 1 << 0,
        OpenSettings        = 1 << 1,
        ViewPairedDevices   = 1 << 2,
        LowPoweredScan      = 1 << 3,
        ServerAdvertising   = 1 << 4,
        ServerGatt          = 1 << 5,
        AllClient           = ViewPairedDevices | LowPoweredScan,
        AllServer           = ServerAdvertising | ServerGatt,
        AllControls         = ControlAdapterState | OpenSettings,
        All                 = AllClient | AllServer | AllControls
    }
}
