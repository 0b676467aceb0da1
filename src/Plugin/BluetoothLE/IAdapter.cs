/*
 * Client-side adapter contract covering status and feature queries, device lookup, scanning,
 * settings and adapter control, and GATT server creation, with most results delivered as
 * observables.
 */
using System;
using System.Collections.Generic;
using Plugin.BluetoothLE.Server;


namespace Plugin.BluetoothLE
{
    public interface IAdapter
    {
        string DeviceName { get; }
        IAdvertiser Advertiser { get; }
        AdapterFeatures Features { get; }
        IObservable<IDevice> GetKnownDevice(Guid deviceId);
        AdapterStatus Status { get; }
        bool IsScanning { get; }
        void StopScan();
        /// <summary>
        /// serviceUuid is optional and defaults to null when no service filter is given.
        /// </summary>
        IObservable<IEnumerable<IDevice>> GetConnectedDevices(Guid? serviceUuid = null);
        IObservable<IEnumerable<IDevice>> GetPairedDevices();
        IObservable<IScanResult> Scan(ScanConfig config = null);
        IObservable<IGattServer> CreateGattServer();
        IObservable<AdapterStatus> WhenStatusChanged();


        void OpenSettings();
        void SetAdapterState(bool enable);

        IObservable<IDevice> WhenDeviceStateRestored();
    }
}
