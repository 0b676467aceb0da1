// Stand-in for Mono.Android's Android.Net and Android.Net.Wifi: Uri (the URLs the phone opens, a notification's
// sound). The connectivity and Wi-Fi types only Wi-Fi code names, which no offered job runs: they throw
// NotSupportedException.
using System;
using System.Collections.Generic;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The text is kept without any parsing. A null string gives a Uri whose ToString is null,
        /// whereas Android's Uri.Parse throws on null.
        /// </summary>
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
        Wifi = 1
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public ConnectivityType Type => throw new NotSupportedException();
        public bool IsConnected => throw new NotSupportedException();
    }

    public class Network : Java.Lang.Object
    {
        public void BindSocket(Java.Net.Socket socket) => throw new NotSupportedException();
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public Network[] GetAllNetworks() => throw new NotSupportedException();
        public NetworkInfo GetNetworkInfo(Network network) => throw new NotSupportedException();
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) => throw new NotSupportedException();
    }
}

namespace Android.Net.Wifi
{
    public enum WifiState
    {
        Enabled = 3
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { set => throw new NotSupportedException(); }
        public string PreSharedKey { set => throw new NotSupportedException(); }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string SSID => throw new NotSupportedException();
        public int Rssi => throw new NotSupportedException();
    }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid => throw new NotSupportedException();
        public string Bssid => throw new NotSupportedException();
        public int Level => throw new NotSupportedException();
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";

        public bool IsWifiEnabled => throw new NotSupportedException();
        public WifiState WifiState => throw new NotSupportedException();
        public WifiInfo ConnectionInfo => throw new NotSupportedException();
        public IList<ScanResult> ScanResults => throw new NotSupportedException();

        public static int CalculateSignalLevel(int rssi, int numLevels) => throw new NotSupportedException();
        public bool SetWifiEnabled(bool enabled) => throw new NotSupportedException();
        public int AddNetwork(WifiConfiguration config) => throw new NotSupportedException();
        public bool Disconnect() => throw new NotSupportedException();
        public bool EnableNetwork(int netId, bool attemptConnect) => throw new NotSupportedException();
        public bool Reconnect() => throw new NotSupportedException();
        public bool StartScan() => throw new NotSupportedException();
    }
}
