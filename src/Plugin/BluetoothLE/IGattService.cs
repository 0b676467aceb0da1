/*
 * A remote service linked to its Device, whose characteristics are found by full discovery or by
 * given UUIDs.
 */
using System;


namespace Plugin.BluetoothLE
{
    public interface IGattService
    {
        IDevice Device { get; }
        Guid Uuid { get; }
        string Description { get; }
        IObservable<IGattCharacteristic> DiscoverCharacteristics();
        IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds);
    }
}
