/*
 * Characteristic properties as a flags enum with one distinct bit per value, so several combine
 * with bitwise OR; for example Read | Notify is 0x12.
 */
using System;

namespace Plugin.BluetoothLE
{
    [Flags]
    public enum CharacteristicProperties
    {
        Broadcast = 0x1,
        Read = 0x2,
        WriteNoResponse = 0x4,
        Write = 0x8,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80,
        NotifyEncryptionRequired = 0x100,
        IndicateEncryptionRequired = 0x200
    }
}
