// Stand-in for Mono.Android's Android.Net and Android.Net.Wifi: a phone on one connected Wi-Fi network ("Home"),
// whose Wi-Fi manager joins the configured networks that are in range (WifiManager.ScanResults).
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public ConnectivityType Type { get; set; }
        public bool IsConnected { get; set; }
    }

    public class Network : Java.Lang.Object
    {
        internal NetworkInfo Info { get; } = new NetworkInfo { Type = ConnectivityType.Wifi, IsConnected = true };

        /// <summary>
        /// The phone has this one network, the route every socket already takes.
        /// </summary>
        public void BindSocket(Java.Net.Socket socket)
        {
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        private readonly Network wifi = new Network();

        public Network[] GetAllNetworks()
        {
            return new[] { wifi };
        }

        public NetworkInfo GetNetworkInfo(Network network)
        {
            return network.Info;
        }

        public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
        {
            return networkType == wifi.Info.Type ? wifi.Info : null;
        }
    }
}

namespace Android.Net.Wifi
{
    public enum WifiState
    {
        Disabled = 1,
        Enabled = 3
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
    }

    public class WifiInfo : Java.Lang.Object
    {
        /// <summary>
        /// In double quotes, as Android reports it; "&lt;unknown ssid&gt;" when not connected.
        /// </summary>
        public string SSID { get; set; }
        public int Rssi { get; set; }
    }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string Bssid { get; set; }
        public int Level { get; set; }
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";

        private readonly List<WifiConfiguration> networks = new List<WifiConfiguration>();
        private WifiConfiguration enabled;

        public bool IsWifiEnabled { get; private set; } = true;
        public WifiState WifiState => IsWifiEnabled ? WifiState.Enabled : WifiState.Disabled;
        public WifiInfo ConnectionInfo { get; } = new WifiInfo { SSID = "\"Home\"", Rssi = -55 };
        /// <summary>
        /// The networks in range; the phone or a test adds others (e.g. a device's access point).
        /// </summary>
        public IList<ScanResult> ScanResults { get; } = new List<ScanResult> { new ScanResult { Ssid = "Home", Bssid = "02:00:00:00:00:01", Level = -55 } };

        /// <summary>
        /// Android's level for a signal strength: -100 dBm or less is 0, -55 dBm or more the top level.
        /// </summary>
        public static int CalculateSignalLevel(int rssi, int numLevels)
        {
            if (rssi <= -100)
            {
                return 0;
            }
            if (rssi >= -55)
            {
                return numLevels - 1;
            }
            return (int)((rssi + 100) * (numLevels - 1) / 45f);
        }

        public bool SetWifiEnabled(bool enabled)
        {
            IsWifiEnabled = enabled;
            return true;
        }

        public int AddNetwork(WifiConfiguration config)
        {
            networks.Add(config);
            return networks.Count - 1;
        }

        public bool Disconnect()
        {
            ConnectionInfo.SSID = "<unknown ssid>";
            ConnectionInfo.Rssi = -127;
            return true;
        }

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            if (netId < 0 || netId >= networks.Count)
            {
                return false;
            }
            enabled = networks[netId];
            return true;
        }

        /// <summary>
        /// Joins the enabled network if it is in range.
        /// </summary>
        public bool Reconnect()
        {
            ScanResult seen = ScanResults.FirstOrDefault(r => enabled != null && "\"" + r.Ssid + "\"" == enabled.Ssid);
            if (!IsWifiEnabled || seen == null)
            {
                return false;
            }
            ConnectionInfo.SSID = enabled.Ssid;
            ConnectionInfo.Rssi = seen.Level;
            return true;
        }

        /// <summary>
        /// The scan completes at once: the results broadcast reaches the registered receivers.
        /// </summary>
        public bool StartScan()
        {
            if (!IsWifiEnabled)
            {
                return false;
            }
            Application.Context.SendBroadcast(new Intent(ScanResultsAvailableAction));
            return true;
        }
    }
}
