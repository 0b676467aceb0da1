/*
 * Implements the shared WiFi manager interface on Android through the system WifiManager and
 * ConnectivityManager. It can bind a socket to the WiFi network, join a WPA network by SSID and
 * passphrase, scan for networks, and report the connected SSID and the signal level. Find
 * registers a one-shot WifiReciver whose callback stores the scan in Wifis and then calls the
 * caller's callback. The reciverWifi field lets a new scan replace a pending one. Errors are
 * reported to App Center and swallowed; Find reports them as an empty scan result, and
 * SSIDConected as an empty string.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Text;
using AndroidUtils = ZaldaNex.com.utils.Utils;
using NetWifi = Android.Net.Wifi;
using Wifi = ZaldaNex.gq.wifi;

namespace ZaldaNex.Droid.gq.wifi
{
    public class WIFIAndroid : Wifi.IWifiManager
    {
        const string TAG = "com.gq.wifi.WIFIAndroid";

        public object ConnectivityService { get; private set; }
        public List<Wifi.WifiItems> Wifis { get { return _Wifis; } set { _Wifis = value; } }
        public int REQUEST_FINE_LOCATION { get; private set; }

        // Global Settings
        public const string WIFI_WATCHDOG_POOR_NETWORK_TEST_ENABLED = "wifi_watchdog_poor_network_test_enabled";

        /// <summary>
        /// Last scan result list, replaced rather than merged by each completed Find.
        /// </summary>
        private List<Wifi.WifiItems> _Wifis = new List<Wifi.WifiItems>();
        /// <summary>
        /// The receiver waiting for a scan, or null once it has fired or when none is pending; at
        /// most one is registered at a time.
        /// </summary>
        private Android.Content.BroadcastReceiver reciverWifi;

        /// <summary>
        /// Binds to the first network whose type is WiFi, so the socket's traffic goes over it
        /// regardless of the default route; with no WiFi network the socket is left as is. The
        /// argument must be a Java.Net.Socket, which is what SocketAndroid passes.
        /// </summary>
        public void BindSocketToWifi(object socket)
        {
            try
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
                foreach (Android.Net.Network net in connectivityManager.GetAllNetworks())
                {
                    if (connectivityManager.GetNetworkInfo(net).Type == ConnectivityType.Wifi)
                    {
                        net.BindSocket((Java.Net.Socket)socket);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        public void Connect(string SSID, string PASS, string TIPO)
        {
            Android.Util.Log.Info(TAG, "Connect");

            try
            {
                String host = getExternalString(Android.App.Application.Context, "com.android.settings", "wifi_watchdog_connectivity_check", "Unknown");
                // When the system avoids poor networks, the advanced WiFi settings screen is
                // opened if the device has one, and connecting carries on without waiting for it.
                if (isPoorNetworkAvoidanceEnabled(Android.App.Application.Context))
                {
                    showAdvancedWifiIfAvailable(Android.App.Application.Context);
                }

                // WifiConfiguration expects a text SSID and passphrase inside double quotes, so
                // MyNet becomes "MyNet"; only a pre-shared key is set.
                WifiConfiguration wifiConfiguration = new WifiConfiguration();
                wifiConfiguration.Ssid = "\"" + SSID + "\"";
                wifiConfiguration.PreSharedKey = "\"" + PASS + "\"";

                WifiManager WifiManagerClass = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);

                if (!WifiManagerClass.IsWifiEnabled)
                {
                    WifiManagerClass.SetWifiEnabled(true);
                }

                Android.Util.Log.Info(TAG, "Connect - AddNetwork");
                // AddNetwork returns -1 on failure, and the current connection is then kept.
                int NetworkID = WifiManagerClass.AddNetwork(wifiConfiguration);
                if (NetworkID == -1)
                {
                    return;
                }
                // Disconnect, then EnableNetwork with true, which also disables the other
                // configured networks, then Reconnect make the device switch to the new network.
                // The method returns before the connection is established and reports no result.
                Android.Util.Log.Info(TAG, "Connect - Disconnect");
                WifiManagerClass.Disconnect();
                Android.Util.Log.Info(TAG, "Connect - EnableNetwork - " + NetworkID);
                WifiManagerClass.EnableNetwork(NetworkID, true);
                Android.Util.Log.Info(TAG, "Connect - Reconnect");
                WifiManagerClass.Reconnect();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Android.Util.Log.Error(TAG, ex.Message.ToString());
            }
        }
        /// <summary>
        /// Credenciales runs first, then WiFi is enabled and a scan is started; results arrive
        /// later through the receiver, not from this call.
        /// </summary>
        public void Find(Wifi.CallbackReciver callbak)
        {
            Android.Util.Log.Info(TAG, "Find");

            try
            {
                Credenciales();

                WifiManager WifiManagerClass = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
                WifiManagerClass.SetWifiEnabled(true);

                // A receiver still waiting from an earlier Find is unregistered, so its callback
                // never runs and only the newest caller gets results.
                if (reciverWifi != null)
                {
                    Android.App.Application.Context.UnregisterReceiver(reciverWifi);
                }
                reciverWifi = new WifiReciver((action, result) =>
                {
                    try
                    {
                        Android.Util.Log.Info(TAG, "Find - WifiReciver");
                        // The receiver removes itself on its first broadcast, so each Find
                        // delivers at most one result.
                        if (reciverWifi != null)
                        {
                            Android.App.Application.Context.UnregisterReceiver(reciverWifi);
                            reciverWifi = null;
                        }
                        // Wifis is replaced only for a scan result; the cast needs the
                        // List<WifiItems> that WifiReciver builds for that action.
                        if (action == WifiManager.ScanResultsAvailableAction)
                        {
                            Wifis = (List<Wifi.WifiItems>)result;
                        }
                        if (callbak != null)
                        {
                            callbak(action, result);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        Android.Util.Log.Error(TAG, ex.Message.ToString());
                        if (callbak != null)
                        {
                            // The literal is the value of ScanResultsAvailableAction, so to the
                            // caller an error path looks like an empty scan.
                            callbak("android.net.wifi.SCAN_RESULTS", new List<Wifi.WifiItems>() { });
                        }
                    }
                });
                Android.App.Application.Context.RegisterReceiver(reciverWifi, new IntentFilter(WifiManager.ScanResultsAvailableAction));

                WifiManagerClass.StartScan();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Android.Util.Log.Error(TAG, ex.Message.ToString());

                if (callbak != null)
                {
                    callbak("android.net.wifi.SCAN_RESULTS", new List<Wifi.WifiItems>() { });
                }
            }
        }

        //https://developer.android.com/reference/android/net/wifi/WifiManager.html#calculateSignalLevel(int,%20int)
        public int calculateSignalLevel()
        {
            Android.Util.Log.Info(TAG, "calculateSignalLevel");

            WifiManager wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
            // Maps the current connection's RSSI onto 5 levels, giving 0 to 4, where 4 is
            // strongest.
            int numberOfLevels = 5;

            return NetWifi.WifiManager.CalculateSignalLevel(wifiManager.ConnectionInfo.Rssi, numberOfLevels);
        }
        public string SSIDConected()
        {
            Android.Util.Log.Info(TAG, "SSIDConected");

            string SSID = "";
            try
            {
                Credenciales();

                // mWifi is reset to null after each non-WiFi network, so it ends up as the first
                // WiFi network's info, or null when there is none.
                ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
                NetworkInfo mWifi = null;
                foreach (Android.Net.Network net in connectivityManager.GetAllNetworks())
                {
                    mWifi = connectivityManager.GetNetworkInfo(net);
                    if (mWifi.Type == ConnectivityType.Wifi)
                    {
                        break;
                    }
                    mWifi = null;
                }

                WifiManager WifiManagerClass = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
                WifiManagerClass.SetWifiEnabled(true);

                // All checks must pass for an SSID to be returned, otherwise the result stays
                // empty. The system reports the SSID in quotes, so "Home" becomes Home.
                if (mWifi != null && mWifi.IsConnected &&
                    WifiManagerClass.IsWifiEnabled && WifiManagerClass.WifiState == WifiState.Enabled &&
                    WifiManagerClass.ConnectionInfo != null)
                {
                    SSID = WifiManagerClass.ConnectionInfo.SSID.Replace("\"", "");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Android.Util.Log.Error(TAG, ex.Message.ToString());

                // Fallback that uses the type-based GetNetworkInfo lookup, with the same checks
                // but without enabling WiFi.
                try
                {
                    ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
                    NetworkInfo mWifi = connectivityManager.GetNetworkInfo(ConnectivityType.Wifi);

                    WifiManager WifiManagerClass = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);

                    if (mWifi != null && mWifi.IsConnected &&
                        WifiManagerClass.IsWifiEnabled && WifiManagerClass.WifiState == WifiState.Enabled &&
                        WifiManagerClass.ConnectionInfo != null)
                    {
                        SSID = WifiManagerClass.ConnectionInfo.SSID.Replace("\"", "");
                    }
                }
                catch (Exception ex2)
                {
                    Crashes.TrackError(ex2);
                    Android.Util.Log.Error(TAG, ex2.Message.ToString());
                }
            }

            return SSID;
        }

        public static bool activityExists(Context ctx, Intent intent)
        {
            // MatchDefaultOnly limits the match to activities that accept the default category, as
            // StartActivity with an implicit intent requires; null means no handler exists.
            return ctx.PackageManager.ResolveActivity(intent, PackageInfoFlags.MatchDefaultOnly) != null;
        }

        public static void showAdvancedWifiIfAvailable(Context ctx)
        {
            Intent intent = new Intent("android.settings.WIFI_IP_SETTINGS");
            if (activityExists(ctx, intent))
            {
                // Connect passes the application context, which can start an activity only as a
                // new task.
                intent.AddFlags(ActivityFlags.NewTask);
                ctx.StartActivity(intent);
            }
        }
        /// <summary>
        /// Reads the WiFi watchdog setting, where -1 marks that it was never set: a stored 1 gives
        /// true and a stored 0 gives false. When unset on API 17 or later, the default is read by
        /// reflection from a hidden framework field, and false is returned if that fails; when
        /// unset on API 15 or 16, the answer is true.
        /// </summary>
        public static bool isPoorNetworkAvoidanceEnabled(Context ctx)
        {
            int nDefaultValue = -1;
            int nOnValue = 1;
            string globalSettingName = WIFI_WATCHDOG_POOR_NETWORK_TEST_ENABLED;
            string settingsClass = "android.net.wifi.WifiWatchdogStateMachine";
            string fieldName = "DEFAULT_POOR_NETWORK_AVOIDANCE_ENABLED";
            ContentResolver cr = ctx.ContentResolver;

            int value;

            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.JellyBeanMr1)
            {
                value = Android.Provider.Settings.Global.GetInt(cr, globalSettingName, nDefaultValue);
            }
            else if ((int)Android.OS.Build.VERSION.SdkInt >= 15)
            {
                value = Android.Provider.Settings.Secure.GetInt(cr, globalSettingName, nDefaultValue);
            }
            else
            {
                return false;  // Can't do this test on API < 15
            }

            if (value != nDefaultValue)
            {
                return value == nOnValue;
            }

            bool enabled;

            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.JellyBeanMr1)
            {
                try
                {
                    Java.Lang.Reflect.Field field = Java.Lang.Class.ForName(settingsClass).GetField(fieldName);
                    if (!field.Accessible)
                    {
                        field.Accessible = true;
                    }
                    enabled = field.GetBoolean(null);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    enabled = false;
                }
            }
            else
            {
                return true;
            }

            return enabled;
        }

        /// <summary>
        /// Loads another installed package's resources; null when the package manager is missing or
        /// the package is not installed, in which case the exception is tracked.
        /// </summary>
        private static Resources getExternalResources(Context ctx, String sNamespace)
        {
            PackageManager pm = ctx.PackageManager;
            try
            {
                return (pm == null) ? null : pm.GetResourcesForApplication(sNamespace);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when the package or the named resource is absent, the same value GetIdentifier
        /// uses for not found.
        /// </summary>
        private static int getExternalIdentifier(Context ctx, string sNamespace, string key, string type)
        {
            Resources res = getExternalResources(ctx, sNamespace);
            if (res != null)
            {
                return res.GetIdentifier(key, type, sNamespace);
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns the named string from another package's resources, or defVal when it cannot be
        /// found; the resources are loaded twice, once to find the id and once to read the string.
        /// </summary>
        public static String getExternalString(Context ctx, string sNamespace, string key, string defVal)
        {
            int id = getExternalIdentifier(ctx, sNamespace, key, "string");
            if (id != 0)
            {
                return getExternalResources(ctx, sNamespace).GetString(id);
            }
            else
            {
                return defVal;
            }
        }

        /// <summary>
        /// Requests a position from the shared Geolocator with the argument 10; Find and
        /// SSIDConected call it before their WiFi work.
        /// </summary>
        public void Credenciales()
        {
            ZaldaNex.com.utils.Geolocator.GetPosition(10);
        }
    }

    /// <summary>
    /// Forwards each received intent's action and a result to the callback; for a scan result the
    /// result is a List&lt;WifiItems&gt;, and for any other action it is null.
    /// </summary>
    public class WifiReciver : BroadcastReceiver
    {
        Wifi.CallbackReciver callback;
        public WifiReciver(Wifi.CallbackReciver callback)
        {
            this.callback = callback;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            object result = null;

            if (action == NetWifi.WifiManager.NetworkStateChangedAction)
            {

            }
            else if (action == NetWifi.WifiManager.ScanResultsAvailableAction)
            {
                // Copies each ScanResult's signal level in dBm, SSID and BSSID into the shared
                // WifiItems type; an empty scan gives an empty list.
                WifiManager WifiManagerClass = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
                List<Wifi.WifiItems> itemsTmp = new List<Wifi.WifiItems>();
                foreach (ScanResult wifiScanResult in WifiManagerClass.ScanResults)
                {
                    Wifi.WifiItems wifiPoint = new Wifi.WifiItems();
                    wifiPoint.Level = wifiScanResult.Level;
                    wifiPoint.SSID = wifiScanResult.Ssid;
                    wifiPoint.BSSID = wifiScanResult.Bssid;
                    itemsTmp.Add(wifiPoint);
                }
                result = itemsTmp;
            }

            if (callback != null)
            {
                callback(action, result);
            }
        }
    }
}
