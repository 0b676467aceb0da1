/*
 * Wi-Fi contract for connecting by SSID and password, scanning with a callback, and binding a
 * socket to Wi-Fi.
 */
using System.Collections.Generic;

namespace ZaldaNex.gq.wifi
{
    public delegate void CallbackReciver(string action, object result);
    public interface IWifiManager
    {
        void BindSocketToWifi(object socket);
        /// <summary>
        /// TIPO defaults to WPA-PSK when not given.
        /// </summary>
        void Connect(string SSID, string PASS, string TIPO = "WPA-PSK");

        string SSIDConected();

        void Find(CallbackReciver callbak);

        List<WifiItems> Wifis
        {
            get; set;
        }
        int calculateSignalLevel ();

        void Credenciales();
    }
}
