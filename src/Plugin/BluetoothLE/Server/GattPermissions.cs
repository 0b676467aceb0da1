/*
 * Attribute permissions as combinable flags; for example Read | WriteEncrypted equals 0x09.
 */
using System;


namespace Plugin.BluetoothLE.Server
{
    [Flags]
    public enum GattPermissions
    {
        Read            = 0x01,
        Write           = 0x02,
        ReadEncrypted   = 0x04,
        WriteEncrypted  = 0x08
    }
}
