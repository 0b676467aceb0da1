// Stand-in for Plugin.BluetoothLE 6.2: the library types the app's copy of its interfaces
// (src/Plugin) leaves out. CrossBleAdapter.Current is the adapter the platform would give.
using System;
using System.Reactive.Linq;

namespace Plugin.BluetoothLE
{
    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; set; } = new SimulatedAdapter();
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public class DescriptorGattResult
    {
    }

    public class ScanConfig
    {
    }

    public class ConnectionConfig
    {
    }

    public class BleException : Exception
    {
        public BleException(string message) : base(message)
        {
        }
    }

    public static partial class Extensions
    {
        public static bool IsConnected(this IDevice device)
        {
            return device.Status == ConnectionStatus.Connected;
        }

        public static IObservable<IGattCharacteristic> GetKnownCharacteristics(this IDevice device, Guid serviceUuid, params Guid[] characteristicIds)
        {
            return device.GetKnownService(serviceUuid).SelectMany(service => service.GetKnownCharacteristics(characteristicIds));
        }

        public static bool CanIndicate(this IGattCharacteristic characteristic)
        {
            return characteristic.Properties.HasFlag(CharacteristicProperties.Indicate) || characteristic.Properties.HasFlag(CharacteristicProperties.IndicateEncryptionRequired);
        }
    }
}

namespace Plugin.BluetoothLE.Server
{
    public class AdvertisementData
    {
    }

    public class CharacteristicSubscription
    {
    }
}
