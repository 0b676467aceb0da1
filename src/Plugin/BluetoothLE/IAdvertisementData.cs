/*
 * Read-only advertisement content from a scan: local name, connectability, service and
 * manufacturer payloads, service UUIDs and transmit power.
 */
using System;
using System.Collections.Generic;

namespace Plugin.BluetoothLE
{
    public interface IAdvertisementData
    {
        string LocalName { get; }
        bool IsConnectable { get; }
        IReadOnlyList<byte[]> ServiceData { get; }
        byte[] ManufacturerData { get; }
        Guid[] ServiceUuids { get; }
        int TxPower { get; }
    }
}
