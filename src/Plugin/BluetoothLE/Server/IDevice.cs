/*
 * A connected client seen by the server, with a settable Context object for caller data.
 */
using System;


namespace Plugin.BluetoothLE.Server
{
    public interface IDevice
    {
        Guid Uuid { get; }
        object Context { get; set; }
    }
}
