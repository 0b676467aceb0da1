/*
 * Remote peripheral seen from the client side, covering connection, service discovery, name and
 * RSSI, pairing, MTU and reliable writes. Connect and CancelConnection return nothing, so their
 * outcome is observed through WhenStatusChanged and WhenConnectionFailed.
 */
using System;

namespace Plugin.BluetoothLE
{
    public interface IDevice
    {
        object NativeDevice { get; }
        DeviceFeatures Features { get; }
        string Name { get; }
        Guid Uuid { get; }
        int MtuSize { get; }
        PairingStatus PairingStatus { get; }
        ConnectionStatus Status { get; }


        void Connect(ConnectionConfig config = null);
        void CancelConnection();
        IObservable<BleException> WhenConnectionFailed();
        IObservable<ConnectionStatus> WhenStatusChanged();
        IObservable<IGattService> DiscoverServices();
        IObservable<IGattService> GetKnownService(Guid serviceUuid);

        IObservable<string> WhenNameUpdated();
        IObservable<int> ReadRssi();


        /// <summary>
        /// pin defaults to null, so a pairing request can be made without one.
        /// </summary>
        IObservable<bool> PairingRequest(string pin = null);


        IObservable<int> RequestMtu(int size);
        IObservable<int> WhenMtuChanged();


        IGattReliableWriteTransaction BeginReliableWriteTransaction();

    }
}
