/*
 * Server-side descriptor with owning characteristic, UUID and value, and no read or write calls.
 */
using System;


namespace Plugin.BluetoothLE.Server
{
    public interface IGattDescriptor
    {
        IGattCharacteristic Characteristic { get; }
        Guid Uuid { get; }
        byte[] Value { get; }
    }
}
