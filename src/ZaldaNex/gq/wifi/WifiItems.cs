namespace ZaldaNex.gq.wifi
{
    /// <summary>
    /// One network from a Wi-Fi scan; SSID is a property because the list binds to it by name.
    /// </summary>
    public class WifiItems
    {
        public string SSID { get; set; }
        public string BSSID { get; set; }
        public int Level { get; set; }
    }
}
