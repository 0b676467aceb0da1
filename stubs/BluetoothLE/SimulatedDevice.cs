// Stand-in for a dispenser's Bluetooth LE radio as Plugin.BluetoothLE shows it: the link, service
// FF00, write characteristic FF02 and notify characteristic FF01. Each write goes to the
// dispenser's firmware (SimulatedDispenser); its reply comes back as a notification on a
// background thread shortly after the write completes.
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.BluetoothLE
{
    internal class SimulatedDevice : IDevice
    {
        readonly SimulatedDispenser dispenser;
        readonly IAdapter adaptador;
        readonly BehaviorSubject<ConnectionStatus> estado = new BehaviorSubject<ConnectionStatus>(ConnectionStatus.Disconnected);
        readonly SimulatedGattService servicio;
        Task entrega = Task.CompletedTask;

        public SimulatedDevice(int index, IAdapter adaptador)
        {
            this.adaptador = adaptador;
            dispenser = new SimulatedDispenser(index);
            // A fixed identifier derived from the index, where the platform would supply one:
            // index 0 gives 5a4c0000-0000-1000-8000-000000000001.
            Uuid = new Guid(string.Format("5a4c0000-0000-1000-8000-{0:x12}", index + 1));
            servicio = new SimulatedGattService(this);
        }

        internal IScanResult Anuncio()
        {
            return new SimulatedScanResult(this, dispenser.Estado.Name, dispenser.DatosFabricante());
        }

        public object NativeDevice => throw new NotSupportedException();
        public DeviceFeatures Features => throw new NotSupportedException();
        public string Name => dispenser.Estado.Name;
        public Guid Uuid { get; }
        public int MtuSize => throw new NotSupportedException();
        public PairingStatus PairingStatus => throw new NotSupportedException();
        public ConnectionStatus Status => estado.Value;

        public void Connect(ConnectionConfig config = null)
        {
            lock (estado)
            {
                if (Status != ConnectionStatus.Disconnected || adaptador.Status != AdapterStatus.PoweredOn)
                {
                    return;
                }
                estado.OnNext(ConnectionStatus.Connecting);
            }
            // Connecting always succeeds after a fixed 300 ms. WhenConnectionFailed throws here,
            // unlike the library, which reports connection errors through it.
            Task.Delay(300).ContinueWith(t =>
            {
                lock (estado)
                {
                    if (Status == ConnectionStatus.Connecting)
                    {
                        estado.OnNext(ConnectionStatus.Connected);
                    }
                }
            }, TaskScheduler.Default);
        }

        public void CancelConnection()
        {
            lock (estado)
            {
                servicio.Notify.IsNotifying = false;
                if (Status != ConnectionStatus.Disconnected)
                {
                    estado.OnNext(ConnectionStatus.Disconnected);
                }
            }
        }

        public IObservable<BleException> WhenConnectionFailed() => throw new NotSupportedException();

        /// <summary>
        /// Gives the current status on subscribing, then every change.
        /// </summary>
        public IObservable<ConnectionStatus> WhenStatusChanged() => estado;

        /// <summary>
        /// Throws here, unlike the library, which discovers the device's services; only
        /// GetKnownService with the FF00 UUID reaches the simulated service.
        /// </summary>
        public IObservable<IGattService> DiscoverServices() => throw new NotSupportedException();

        public IObservable<IGattService> GetKnownService(Guid serviceUuid)
        {
            return serviceUuid == servicio.Uuid ? Observable.Return<IGattService>(servicio) : Observable.Empty<IGattService>();
        }

        public IObservable<string> WhenNameUpdated() => throw new NotSupportedException();
        /// <summary>
        /// These throw here, where the library reads signal strength, pairs, and negotiates MTU
        /// with the device.
        /// </summary>
        public IObservable<int> ReadRssi() => throw new NotSupportedException();
        public IObservable<bool> PairingRequest(string pin = null) => throw new NotSupportedException();
        public IObservable<int> RequestMtu(int size) => throw new NotSupportedException();
        public IObservable<int> WhenMtuChanged() => throw new NotSupportedException();
        public IGattReliableWriteTransaction BeginReliableWriteTransaction() => throw new NotSupportedException();

        /// <summary>
        /// Hands the frame to the dispenser and queues its reply, in order, 20 ms later; the reply
        /// is lost if the link dropped or notifications are off by then.
        /// </summary>
        internal void Escribir(byte[] trama)
        {
            if (Status != ConnectionStatus.Connected)
            {
                throw new BleException("Device is not connected");
            }
            byte[] respuesta = dispenser.Procesar(trama);
            lock (servicio)
            {
                entrega = entrega.ContinueWith(t =>
                {
                    Thread.Sleep(20);
                    if (Status == ConnectionStatus.Connected && servicio.Notify.IsNotifying)
                    {
                        servicio.Notify.Notificaciones.OnNext(new CharacteristicGattResult(respuesta));
                    }
                }, TaskScheduler.Default);
            }
        }
    }

    internal class SimulatedGattService : IGattService
    {
        internal readonly SimulatedGattCharacteristic Write;
        internal readonly SimulatedGattCharacteristic Notify;

        public SimulatedGattService(SimulatedDevice device)
        {
            Device = device;
            Write = new SimulatedGattCharacteristic(this, new Guid("0000FF02-0000-1000-8000-00805F9B34FB"), CharacteristicProperties.Write);
            Notify = new SimulatedGattCharacteristic(this, new Guid("0000FF01-0000-1000-8000-00805F9B34FB"), CharacteristicProperties.Notify);
        }

        public IDevice Device { get; }
        public Guid Uuid => new Guid("0000FF00-0000-1000-8000-00805F9B34FB");
        public string Description => throw new NotSupportedException();
        public IObservable<IGattCharacteristic> DiscoverCharacteristics() => throw new NotSupportedException();

        public IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds)
        {
            return new[] { Write, Notify }.Where(c => Array.IndexOf(characteristicIds, c.Uuid) >= 0).ToObservable();
        }
    }

    internal class SimulatedGattCharacteristic : IGattCharacteristic
    {
        internal readonly Subject<CharacteristicGattResult> Notificaciones = new Subject<CharacteristicGattResult>();

        public SimulatedGattCharacteristic(SimulatedGattService service, Guid uuid, CharacteristicProperties properties)
        {
            Service = service;
            Uuid = uuid;
            Properties = properties;
        }

        public IGattService Service { get; }
        public Guid Uuid { get; }
        public string Description => throw new NotSupportedException();
        public bool IsNotifying { get; internal set; }
        public CharacteristicProperties Properties { get; }
        public byte[] Value => throw new NotSupportedException();

        public IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationIfAvailable = false)
        {
            return Observable.Defer(() =>
            {
                // This only sets the flag and at once emits a result with null data, where the
                // library first writes the client configuration descriptor on the device.
                IsNotifying = true;
                return Observable.Return(new CharacteristicGattResult(null));
            });
        }

        public IObservable<CharacteristicGattResult> DisableNotifications() => throw new NotSupportedException();

        public IObservable<CharacteristicGattResult> WhenNotificationReceived() => Notificaciones;
        public IObservable<IGattDescriptor> DiscoverDescriptors() => throw new NotSupportedException();
        public IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value) => throw new NotSupportedException();

        /// <summary>
        /// Writes on subscribing; emits one result and completes, or fails when not connected.
        /// </summary>
        public IObservable<CharacteristicGattResult> Write(byte[] value)
        {
            return Observable.Defer(() =>
            {
                ((SimulatedDevice)Service.Device).Escribir(value);
                return Observable.Return(new CharacteristicGattResult(value));
            });
        }

        public IObservable<CharacteristicGattResult> Read() => throw new NotSupportedException();
    }
}
