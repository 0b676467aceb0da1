using System;


namespace Plugin.BluetoothLE
{
    [Flags]
    public enum DeviceFeatures
    {
        /// <summary>
        /// As in AdapterFeatures, None is 0 here, so empty flags equal None.
        /// </summary>
        None                    = 0,
        PairingRequests         = 1,
        MtuRequests             = 2,
        ReliableTransactions    = 4,
        All                     = PairingRequests | MtuRequests | ReliableTransactions
    }
}
