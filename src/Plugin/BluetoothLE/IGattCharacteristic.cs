/*
 * Client-side characteristic contract in which every read, write and notification call returns an
 * observable of CharacteristicGattResult, and Service links back to the owning service and from
 * there to its device.
 */
using System;

namespace Plugin.BluetoothLE
{
    public interface IGattCharacteristic
    {
        IGattService Service { get; }
        Guid Uuid { get; }
        string Description { get; }
        bool IsNotifying { get; }
        /// <summary>
        /// A combination of CharacteristicProperties flags, for example Read | Notify.
        /// </summary>
        CharacteristicProperties Properties { get; }
        byte[] Value { get; }

        IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationIfAvailable = false);
        IObservable<CharacteristicGattResult> DisableNotifications();
        IObservable<CharacteristicGattResult> WhenNotificationReceived();
        IObservable<IGattDescriptor> DiscoverDescriptors();
        IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value);
        IObservable<CharacteristicGattResult> Write(byte[] value);
        IObservable<CharacteristicGattResult> Read();
    }
}
