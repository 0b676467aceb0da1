// Stand-in for the phone's Bluetooth adapter behind Plugin.BluetoothLE's CrossBleAdapter.Current:
// powered on (ZALDANEX_BLE_ENABLED=0: off), its scan finds ZALDANEX_BLE_COUNT (default 1)
// simulated dispensers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.BluetoothLE.Server;

namespace Plugin.BluetoothLE
{
    public class SimulatedAdapter : IAdapter
    {
        readonly List<SimulatedDevice> dispositivos = new List<SimulatedDevice>();
        readonly BehaviorSubject<AdapterStatus> estado;

        public SimulatedAdapter()
        {
            estado = new BehaviorSubject<AdapterStatus>(Environment.GetEnvironmentVariable("ZALDANEX_BLE_ENABLED") == "0" ? AdapterStatus.PoweredOff : AdapterStatus.PoweredOn);
            int cantidad;
            if (!int.TryParse(Environment.GetEnvironmentVariable("ZALDANEX_BLE_COUNT"), out cantidad))
            {
                cantidad = 1;
            }
            for (int i = 0; i < cantidad; i++)
            {
                dispositivos.Add(new SimulatedDevice(i, this));
            }
        }

        public string DeviceName => throw new NotSupportedException();
        public IAdvertiser Advertiser => throw new NotSupportedException();
        public AdapterFeatures Features => throw new NotSupportedException();
        public IObservable<IDevice> GetKnownDevice(Guid deviceId) => throw new NotSupportedException();
        public AdapterStatus Status => estado.Value;
        public bool IsScanning => throw new NotSupportedException();
        public void StopScan() => throw new NotSupportedException();

        public IObservable<IEnumerable<IDevice>> GetConnectedDevices(Guid? serviceUuid = null)
        {
            return Observable.Defer(() => Observable.Return(dispositivos.Where(d => d.Status == ConnectionStatus.Connected).ToList<IDevice>()));
        }

        public IObservable<IEnumerable<IDevice>> GetPairedDevices() => throw new NotSupportedException();

        /// <summary>
        /// Every second while subscribed, one advertisement per dispenser that is not connected (a
        /// connected dispenser stops advertising); disposing the subscription stops the scan.
        /// </summary>
        public IObservable<IScanResult> Scan(ScanConfig config = null)
        {
            return Observable.Timer(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(1))
                .Where(x => Status == AdapterStatus.PoweredOn)
                .SelectMany(x => dispositivos.Where(d => d.Status == ConnectionStatus.Disconnected).Select(d => d.Anuncio()).ToList());
        }

        public IObservable<IGattServer> CreateGattServer() => throw new NotSupportedException();
        public IObservable<AdapterStatus> WhenStatusChanged() => throw new NotSupportedException();

        /// <summary>
        /// Stands for the user switching Bluetooth on in the settings screen it opens.
        /// </summary>
        public void OpenSettings() => SetAdapterState(true);

        /// <summary>
        /// Switched off, the radio drops every link; it connects nothing until switched on.
        /// </summary>
        public void SetAdapterState(bool enable)
        {
            estado.OnNext(enable ? AdapterStatus.PoweredOn : AdapterStatus.PoweredOff);
            if (!enable)
            {
                dispositivos.ForEach(d => d.CancelConnection());
            }
        }

        public IObservable<IDevice> WhenDeviceStateRestored() => throw new NotSupportedException();
    }

    /// <summary>
    /// One received advertisement: a snapshot of the dispenser's name and serial at that moment.
    /// </summary>
    internal class SimulatedScanResult : IScanResult, IAdvertisementData
    {
        public SimulatedScanResult(IDevice device, string localName, byte[] manufacturerData)
        {
            Device = device;
            LocalName = localName;
            ManufacturerData = manufacturerData;
        }

        public int Rssi => throw new NotSupportedException();
        public IDevice Device { get; }
        public IAdvertisementData AdvertisementData => this;
        public string LocalName { get; }
        public bool IsConnectable => throw new NotSupportedException();
        public IReadOnlyList<byte[]> ServiceData => throw new NotSupportedException();
        public byte[] ManufacturerData { get; }
        public Guid[] ServiceUuids => throw new NotSupportedException();
        public int TxPower => throw new NotSupportedException();
    }
}
