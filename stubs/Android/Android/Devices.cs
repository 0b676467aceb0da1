// Stand-in for Mono.Android's Android.Bluetooth and Android.Locations: the phone's Bluetooth adapter (on) and
// location providers (gps and network on). Tests may switch them through the settable members.
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth
{
    public enum State
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public State State { get; set; } = State.On;
        public bool IsEnabled => State == State.On;
    }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public class BluetoothGattService : Java.Lang.Object
    {
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        /// <summary>
        /// The phone's providers and whether each is switched on.
        /// </summary>
        public Dictionary<string, bool> Providers { get; } = new Dictionary<string, bool> { { "passive", true }, { "gps", true }, { "network", true } };

        public IList<string> GetProviders(bool enabledOnly)
        {
            return Providers.Where(p => p.Value || !enabledOnly).Select(p => p.Key).ToList();
        }

        public bool IsProviderEnabled(string provider)
        {
            return Providers.TryGetValue(provider, out bool enabled) && enabled;
        }
    }
}
