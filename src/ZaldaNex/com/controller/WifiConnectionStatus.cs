/*
 * Disconnected is 0, Connected 1, and Connecting is explicitly 3, so no member equals 2.
 */
namespace ZaldaNex.com.controller
{
    public enum WifiConnectionStatus
    {
        Disconnected,Connected,Connecting = 3
    }
}
