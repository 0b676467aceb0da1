// Stand-in for Mono.Android's Android.Bluetooth and Android.Locations: the phone's Bluetooth adapter (on) and
// location providers (passive, gps and network, all on).
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth
{
    public enum State
    {
        Disconnected = 0,
        Connected = 2,
        Disconnecting = 3,
        Off = 10,
        On = 12,
        TurningOff = 13
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        /// <summary>
        /// Always On here, where Android reports the adapter's actual state, so IsEnabled is always
        /// true.
        /// </summary>
        public State State { get; } = State.On;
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
        private readonly string[] providers = { "passive", "gps", "network" };

        /// <summary>
        /// enabledOnly is ignored; since all three providers count as enabled here, the list
        /// matches what Android would give.
        /// </summary>
        public IList<string> GetProviders(bool enabledOnly)
        {
            return providers.ToList();
        }

        public bool IsProviderEnabled(string provider)
        {
            return providers.Contains(provider);
        }
    }
}
