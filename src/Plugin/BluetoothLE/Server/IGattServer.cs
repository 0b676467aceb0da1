/*
 * Manages a GATT server's service list by UUID through create, add, remove and clear calls, and
 * reports which client devices subscribe to characteristics; it is disposable.
 */
using System;
using System.Collections.Generic;


namespace Plugin.BluetoothLE.Server
{
    public interface IGattServer : IDisposable
    {
        IGattService CreateService(Guid uuid, bool primary);
        void AddService(IGattService service);
        void AddService(Guid uuid, bool primary, Action<IGattService> callback);
        void RemoveService(Guid serviceUuid);
        void ClearServices();
        IReadOnlyList<IGattService> Services { get; }
        IObservable<CharacteristicSubscription> WhenAnyCharacteristicSubscriptionChanged();
        IList<IDevice> GetAllSubscribedDevices();
    }
}
