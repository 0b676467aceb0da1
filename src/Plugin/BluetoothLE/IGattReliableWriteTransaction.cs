/*
 * Groups characteristic writes into one transaction ended by Commit or Abort; Status tracks its
 * state and Dispose releases it.
 */
using System;
using System.Reactive;


namespace Plugin.BluetoothLE
{
    public interface IGattReliableWriteTransaction : IDisposable
    {
        TransactionStatus Status { get; }
        IObservable<CharacteristicGattResult> Write(IGattCharacteristic characteristic, byte[] value);
        IObservable<Unit> Commit();
        void Abort();
    }
}
