/*
 * Client-side descriptor contract: Characteristic points to its owner, and Read and Write report
 * through DescriptorGattResult observables.
 */
using System;
using System.Reactive;


namespace Plugin.BluetoothLE
{
    public interface IGattDescriptor
    {
        IGattCharacteristic Characteristic { get; }
        Guid Uuid { get; }
        string Description { get; }
        byte[] Value { get; }

        IObservable<DescriptorGattResult> Write(byte[] data);
        IObservable<DescriptorGattResult> Read();
    }
}
