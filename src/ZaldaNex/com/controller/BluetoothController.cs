/*
 * Keeps one Bluetooth LE link through the Plugin.BluetoothLE adapter. It scans for named devices
 * into a shared observable collection, connects to one, finds its write and notify
 * characteristics, writes command bytes and turns each notification into a command object. The
 * static constructor creates the singleton Instance that callers use. A background loop restarts
 * the adapter scan each timeout period until ScanStop clears IsScan. On a Connected status,
 * ConectionStatus fetches the write characteristic, then the notify one, enables notifications,
 * sets IsConnected and raises OnConeccionState(true). Errors are reported to AppCenter Crashes,
 * and most failures end in Disconnect.
 */
using Acr.Logging;
using Android.Bluetooth;
using ZaldaNex.com.commands;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.component;
using ZaldaNex.com.utils;
using Exception = System.Exception;
using Java.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.BluetoothLE;
using Plugin.Geolocator;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Application = Android.App.Application;
using UUID = System.Guid;
using Xamarin.Forms;
using ZaldaNex.com.model;

namespace ZaldaNex.com.controller
{
    public class BluetoothController
    {
        private const string TAG = "BluetoothConnection";

        /// <summary>
        /// Compared in NumberSerialEqual with the 16-bit type number that TypeNumber reads from the
        /// manufacturer data.
        /// </summary>
        public const ushort CLIENT_ID = 55843;

        /// <summary>
        /// ConectionStatus looks up both the write and the notify characteristic inside this
        /// service.
        /// </summary>
        public static Guid ServiceUUID = new Guid("0000FF00-0000-1000-8000-00805F9B34FB");
        public static Guid WriteUUID = new Guid("0000FF02-0000-1000-8000-00805F9B34FB");
        public static Guid NotifyUUID = new Guid("0000FF01-0000-1000-8000-00805F9B34FB");


        public static BluetoothController Instance { get; private set; }
        /// <summary>
        /// True while ConectionStatus is discovering characteristics, so a repeated Connected
        /// status does not start a second discovery; cleared on success, on a drop and in
        /// Disconnect.
        /// </summary>
        private bool isCheck = false;

        /// <summary>
        /// Status subscription from Connect(IScanResult); Disconnect disposes it before cancelling
        /// the link.
        /// </summary>
        private IDisposable OnStatusChange;
        private IDisposable OnWhenNotificationReceived;

        IGattCharacteristic Write;
        IGattCharacteristic Notify;
        /// <summary>
        /// Polled once a second by Connect(ScanFindConect), which only stops the scan once it
        /// returns true and calls no Connect itself.
        /// </summary>
        public delegate bool ScanFindConect();

        /// <summary>
        /// Pause in milliseconds that Send waits before each write.
        /// </summary>
        public int TimeStopToSend { get; set; } = 100;



        /// <summary>
        /// Runs once, on first use of the type; the collection is created here so ScanStart and the
        /// Connect overloads can use it at once, and the IsPowerOn result is discarded.
        /// </summary>
        static BluetoothController()
        {
            Log.Info(TAG, "BluetoothController");
            BluetoothController.Instance = new BluetoothController();
            Instance.ScanCollectionResult = new ObservableCollection<IScanResult>();
            Instance.IsPowerOn();
        }


        public ObservableCollection<IScanResult> ScanCollectionResult { get; private set; }
        public event EventHandler<BaseBluetoothCommand> OnReciveData;

        public event EventHandler<Boolean> OnConeccionState;

        /// <summary>
        /// Returns false after showing a dialog when the adapter is off or location is disabled;
        /// the dialog callback opens the matching settings, and the caller must call again to
        /// recheck.
        /// </summary>
        public async Task<bool> CheckBluetooth()
        {
            if (!BluetoothController.Instance.IsPowerOn())
            {
                NavigationPageComponent.Instance.ShowDialog4E((result) =>
                {
                    BluetoothController.Instance.ActivateBluetooth();
                });
                return false;
            }
            if (!await ZaldaNex.com.utils.Geolocator.IsGeolocationEnabled())
            {
                NavigationPageComponent.Instance.ShowDialog4E((result) =>
                {
                    ZaldaNex.com.utils.Geolocator.OpenSettings();
                });
                return false;
            }

            
            // The position task is not awaited, so true is returned before ModelData.GPSPosition
            // is set.
            Task.Factory.StartNew(
                async () =>
                {
                    ModelData.GPSPosition = await ZaldaNex.com.utils.Geolocator.GetPosition(10);
                }
            );

            
            return true;
        }

        /// <summary>
        /// Drops every subscriber of both events at once, including ones added by other callers.
        /// </summary>
        public void RemoveEvents()
        {
            OnReciveData = null;
            OnConeccionState = null;
        }

        /// <summary>
        /// Only opens the system settings; the adapter state must be read again afterwards with
        /// IsPowerOn.
        /// </summary>
        public void ActivateBluetooth()
        {
            try
            {
                if (!IsPowerOn())
                {
                    Plugin.BluetoothLE.CrossBleAdapter.Current.OpenSettings();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// An exception while reading the adapter state is reported and counted as powered off.
        /// </summary>
        public bool IsPowerOn()
        {
            try
            {
                return Plugin.BluetoothLE.CrossBleAdapter.Current.Status == AdapterStatus.PoweredOn;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Reads from ManufacturerData at offset 0; if the read throws, UInt32.MaxValue is returned
        /// in its place.
        /// </summary>
        public UInt32 SerialNumberLast(IAdvertisementData AdvertisementData)
        {
            UInt32 serialNumber = UInt32.MaxValue;

            try
            {
                serialNumber = Utils.ToUInt32(AdvertisementData.ManufacturerData, 0, true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            return serialNumber;
        }

        /// <summary>
        /// Same read as SerialNumberLast but starting at offset 2, with the same UInt32.MaxValue
        /// result on failure.
        /// </summary>
        public UInt32 SerialNumberNew(IAdvertisementData AdvertisementData)
        {
            UInt32 serialNumber = UInt32.MaxValue;

            try
            {
                serialNumber = Utils.ToUInt32(AdvertisementData.ManufacturerData, 2, true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            return serialNumber;
        }


        /// <summary>
        /// The 16-bit value is widened to UInt32, so the UInt32.MaxValue failure result can never
        /// equal CLIENT_ID.
        /// </summary>
        public UInt32 TypeNumber(IAdvertisementData AdvertisementData)
        {
            UInt32 typeNumber = UInt32.MaxValue;

            try
            {
                typeNumber = Utils.ToUInt16(AdvertisementData.ManufacturerData, 0);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            return typeNumber;
        }


        /* ********************************************************************************************
         * ********************************************************************************************
         * Metodos para realizar scaneos de dispositivos
         * ********************************************************************************************
         */
        public bool IsScan { get; private set; }

        /// <summary>
        /// Does nothing when the adapter is off; the default timeout is 20 seconds, and the list is
        /// cleared unless NoBorrarScan is true.
        /// </summary>
        public void ScanStart(TimeSpan? timeout = null, bool NoBorrarScan = false)
        {
            if (!IsPowerOn())
            {
                return;
            }

            TimeSpan tout = timeout != null ? (TimeSpan)timeout : TimeSpan.FromSeconds(20);

            if (!NoBorrarScan)
            {
                ScanCollectionResult.Clear();
            }

            try
            {
                IsScan = true;
                // Time zero makes the first loop pass restart the scan at once; later passes
                // restart it once more than tout seconds have passed, so with 20 seconds at about
                // 0, 21 and 42 seconds.
                lastScan = new DateTime(0);
                Task.Factory.StartNew(
                    async () =>
                    {
                        // The loop ends only when ScanStop sets IsScan to false, noticed within
                        // one second.
                        while (IsScan)
                        {
                            if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastScan.Ticks).TotalSeconds > tout.TotalSeconds)
                            {
                                ScanDevices();
                                lastScan = DateTime.Now;
                            }
                            await Task.Delay(1000);
                        }

                    }
                );

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

        }

        private DateTime lastScan;

        private IDisposable observableScanSubscribe;

        /// <summary>
        /// The previous scan subscription is disposed first, so one adapter scan subscription is
        /// held at a time; results stay in the collection across restarts.
        /// </summary>
        private void ScanDevices()
        {


            if (observableScanSubscribe != null)
            {
                observableScanSubscribe.Dispose();
            }

            IObservable<IScanResult> observable =
                Plugin.BluetoothLE.CrossBleAdapter.Current.Scan();

            if (observable != null)
                observableScanSubscribe = observable.Subscribe(
                    (ScanResult) =>
                    {
                        try
                        {
                            // Devices whose name is empty or whitespace are never listed.
                            if (!String.IsNullOrWhiteSpace(ScanResult.Device.Name))
                            {
                                // La lista no tiene los mismos dispositivos
                                if (
                                    ScanCollectionResult.Where(x => (x.Device.Uuid.Equals(ScanResult.Device.Uuid))).Count() == 0)
                                {
                                    ScanCollectionResult.Add(ScanResult);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                    );
        }

        /// <summary>
        /// Clearing the subscription field lets a later ScanDevices start without disposing it
        /// again.
        /// </summary>
        public void ScanStop()
        {
            if (observableScanSubscribe != null)
            {
                observableScanSubscribe.Dispose();
            }
            observableScanSubscribe = null;
            IsScan = false;

        }


        /// <summary>
        /// State is cleared both before and after teardown, so status handlers running meanwhile
        /// see Disconnected; Connect(IScanResult) passes false to switch devices without raising
        /// OnConeccionState.
        /// </summary>
        public void Disconnect(bool eventDispatch = true)
        {
            isCheck = false;
            IsConnected = false;
            Connection = (ConnectionStatus.Disconnected);


            try
            {
                Write = null;
                Notify = null;
                if (DeviceSelected != null)
                {
                    // Subscriptions are removed before CancelConnection so the resulting
                    // Disconnected status is not handled by ConectionStatus.
                    OnStatusChangeRemove();
                    OnWhenNotificationReceivedRemove();

                    DeviceSelected.Device.CancelConnection();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            DeviceSelected = null;
            IsConnected = false;
            Connection = (ConnectionStatus.Disconnected);

            try
            {
                // Also cancels every device the adapter reports as connected, not only the
                // selected one.
                Plugin.BluetoothLE.CrossBleAdapter.Current.GetConnectedDevices().Subscribe((devicesConnected) =>
                {
                    foreach (IDevice d in devicesConnected)
                    {
                        d.CancelConnection();
                    }
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            if (eventDispatch) OnConeccionState?.Invoke(this, false);

        }

        /// <summary>
        /// Starts a fresh scan (clearing the list) and checks it once a second with no time limit
        /// until a device with this Uuid appears, then connects to it; as async void it cannot be
        /// awaited by the caller.
        /// </summary>
        public async void Connect(Guid uuid)
        {
            Write = null;
            Notify = null;
            ScanStart();

            IScanResult data;
            do
            {
                await Task.Delay(1000);
                data = Instance.ScanCollectionResult.Where(x => (x.Device.Uuid.Equals(uuid))).FirstOrDefault();
            } while (data == null);
            ScanStop();

            Connect(data);
        }

        public async void Connect(ScanFindConect function)
        {
            Write = null;
            Notify = null;
            ScanStart();
            while (!function())
            {
                await Task.Delay(1000);
            }
            ScanStop();
        }

        /// <summary>
        /// Subscribing to status changes before Device.Connect ensures the Connected status reaches
        /// OnConectionStatus; an exception here reports it and calls Disconnect, which raises
        /// OnConeccionState(false).
        /// </summary>
        public void Connect(IScanResult data)
        {
            if (!IsPowerOn())
            {
                return;
            }
            try
            {
                Connection = (ConnectionStatus.Disconnected);
                IsConnected = false;

                // A link or a setup still in progress with the previous device is torn down
                // without raising OnConeccionState.
                if (DeviceSelected != null)
                {
                    Disconnect(false);
                }
                DeviceSelected = data;

                Write = null;
                Notify = null;
                isCheck = false;

                OnStatusChange = DeviceSelected.Device.WhenStatusChanged().Subscribe(OnConectionStatus);


                DeviceSelected.Device.Connect();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Disconnect();
            }
        }

        /// <summary>
        /// Returns null when not connected or when the link closes during the pause; a write
        /// exception reports it, disconnects and also returns null.
        /// </summary>
        public async Task<CharacteristicGattResult> Send(BaseBluetoothCommand cmd)
        {
            CharacteristicGattResult result = null;
            try
            {

                if (IsConnected)
                {
                    try
                    {
                        await Task.Delay(TimeStopToSend);
                        // A link closed during the pause is left alone: its write would fail and
                        // tear down the link that may be opening now.
                        result = IsConnected ? await Write.Write(cmd.WriteBytes()) : null;

                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                        Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            return result;
        }





        /* ********************************************************************************************
         * ********************************************************************************************
         * Metodos para realizar la conexion con el aparato
         * ********************************************************************************************
         */


        public IScanResult DeviceSelected { get; private set; }
        /// <summary>
        /// Last status reported by the device stream, or Disconnected after Connect or Disconnect.
        /// </summary>
        public ConnectionStatus     Connection { get;  private set; }
        /// <summary>
        /// True only after both characteristics are found and notifications are enabled, not as
        /// soon as the link reports Connected.
        /// </summary>
        public bool                 IsConnected { get;  private set; }





        /// <summary>
        /// ConectionStatus is async void, so a status arriving during discovery runs alongside it;
        /// isCheck and the DeviceSelected checks cover that overlap.
        /// </summary>
        private void OnConectionStatus(ConnectionStatus status)
        {
            Connection = status;
            ConectionStatus();
        }

        async private void ConectionStatus()
        {
            try
            {

                if (Connection == ConnectionStatus.Connected)
                {
                    if (isCheck)
                    {
                        return;
                    }
                    isCheck = true;

                    if (DeviceSelected != null)
                    {
                        // DeviceSelected is checked before each lookup because Disconnect can set
                        // it to null while this method awaits.
                        Write = await DeviceSelected.Device.GetKnownCharacteristics(ServiceUUID, new Guid[] { WriteUUID });
                    }

                    // The 150 ms pauses separate the two lookups and the enabling of
                    // notifications.
                    await Task.Delay(150);

                    if (DeviceSelected != null)
                    {
                        Notify = await DeviceSelected.Device.GetKnownCharacteristics(ServiceUUID, new Guid[] { NotifyUUID });
                    }

                    await Task.Delay(150);

                    if (Notify != null)
                    {
                        // Passes whether the characteristic can indicate, so indications are used
                        // where supported.
                        await Notify.EnableNotifications(Notify.CanIndicate());

                        // An earlier notification subscription is disposed so each notification is
                        // delivered only once.
                        OnWhenNotificationReceivedRemove();
                        OnWhenNotificationReceived = Notify.WhenNotificationReceived().Subscribe(WhenNotificationReceived);
                        IsConnected = true;

                        isCheck = false;

                        OnConeccionState?.Invoke(this, true);
                        return;
                    }
                    // Reached when no notify characteristic was found; Disconnect then raises
                    // OnConeccionState(false).
                    if (DeviceSelected != null) Disconnect();
                }
                else
                {
                    // A drop during setup clears isCheck so the next Connected status starts
                    // discovery again; a drop after setup also tells the listeners.
                    if (Connection == ConnectionStatus.Disconnecting || Connection == ConnectionStatus.Disconnected)
                    {
                        isCheck = false;
                        if (IsConnected)
                        {
                            IsConnected = false;
                            OnConeccionState?.Invoke(this, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Disconnect();
            }

        }

        /// <summary>
        /// Each notification's bytes become a command through BluetoothMessageManager.GetCommand; a
        /// parse exception is reported and that notification dropped without disconnecting.
        /// </summary>
        private void WhenNotificationReceived(CharacteristicGattResult result)
        {
            try
            {
                BaseBluetoothCommand cmd = BluetoothMessageManager.GetCommand(result.Data);
                OnReciveData?.Invoke(this, cmd);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Disposes and clears the field, so a second call does nothing.
        /// </summary>
        private void OnStatusChangeRemove()
        {
            if (OnStatusChange != null)
            {
                OnStatusChange.Dispose();
            }
            OnStatusChange = null;
        }
        private void OnWhenNotificationReceivedRemove()
        {
            if (OnWhenNotificationReceived != null)
            {
                OnWhenNotificationReceived.Dispose();
            }
            OnWhenNotificationReceived = null;
        }

        /// <summary>
        /// Matches when the type number is 55843 and the serial at offset 2 equals numeroSerie, or
        /// when the serial at offset 0 equals it; with no DeviceSelected the exception is swallowed
        /// and false returned.
        /// </summary>
        public bool NumberSerialEqual(UInt32 numeroSerie)
        {
            try
            {
                return (Instance.TypeNumber(DeviceSelected.AdvertisementData) == ZaldaNex.com.controller.BluetoothController.CLIENT_ID && Instance.SerialNumberNew(DeviceSelected.AdvertisementData) == numeroSerie) || (Instance.SerialNumberLast(DeviceSelected.AdvertisementData) == numeroSerie);
            }
            catch
            {

            }
            return false;
        }
    }
}
