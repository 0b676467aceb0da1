/*
 * Pairs a nearby Bluetooth device and registers it with the server through the shared
 * BluetoothController singleton. FindDevices scans for 30 seconds and classifies the matching
 * devices by count. PairDevice takes the first match, attaches connection and data handlers,
 * connects, and then polls every 2 seconds for up to 2 minutes until isPair or isCancel is set.
 * The handlers chain the exchange: a connection sends the password-entry command, a
 * command-executed reply triggers password reads, and a password reply starts RegistrarEquipo.
 * RegistrarEquipo resolves a serial number, registers the device, loads its record, disconnects
 * and sets isPair; CancelPair or any failure sets isCancel instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.component;
using ZaldaNex.com.constantes;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.httpService;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.dto;
using ZaldaNex.com.utils;
using ZaldaNex.gq.localize;
using Microsoft.AppCenter.Crashes;
using Plugin.BluetoothLE;
using System.Timers;



namespace ZaldaNex.com.controller
{
    public class BluetoothPairController
    {
        //Auto Singleton
        public static BluetoothPairController Instance { get; private set; }

        static BluetoothPairController()
        {
            // The static constructor creates the single instance, so every caller shares the same
            // flags and Estado across pairing attempts.
            Instance = new BluetoothPairController();
        }

        /// <summary>
        /// PairDevice and its handlers move Estado from Wait to Conectando, then Conectado on
        /// connection and Vinculando on the password reply; Cancelado and Error mark the two
        /// failure paths.
        /// </summary>
        public enum EstadoConfiguracion
        {
            Wait = 0,
            Conectando = 1,
            Conectado = 2,
            Desconectado = 3,
            Error = 4,
            Vinculando = 5,
            Cancelado = 6
        }

        /// <summary>
        /// FindDevices sets this from the number of matches: exactly one is OK, more than one is
        /// MoreOne, and none is None.
        /// </summary>
        public enum ScanState
        {
            OK = 0,
            MoreOne = 1,
            None = 2
        }

        public class ResultScan
        {
            public IScanResult Device { get; set; }
            public ScanState ScanState { get; set; } = ScanState.None;
        }

        public const string TAG = "BluetoothPairController";
        /// <summary>
        /// Set once the password command has been sent on connect. A disconnect while it is false
        /// waits 5 s and reconnects; a disconnect while it is true does not reconnect, and every
        /// disconnect clears the flag.
        /// </summary>
        private bool isSendLeer;

        public async Task<ResultScan> FindDevices()
        {
            var result = new ResultScan();
            // The method always waits the full timeout before reading results, so a call takes at
            // least 30 seconds.
            TimeSpan tsTimeOut = TimeSpan.FromSeconds(30);

            BluetoothController.Instance.ScanStart(tsTimeOut);

            //Dar tiempo de escaneo
            await Task.Delay(tsTimeOut);

            //Parar Scan
            BluetoothController.Instance.ScanStop();

            //Buscar dispositivo Adecuado
            var listDevice = BluetoothController.Instance.ScanCollectionResult.Where(x => BluetoothController.Instance.TypeNumber(x.AdvertisementData) == BluetoothController.CLIENT_ID || (x.AdvertisementData.LocalName ?? "").ToLower().Contains("aromas")).ToList();
            // A device matches if its advertised type number equals CLIENT_ID or its local name
            // contains "aromas" ignoring case, with a null name read as empty. For example, two
            // matches give MoreOne and leave Device null.
            if (listDevice.Count == 1)
            {
                result.ScanState = ScanState.OK;
                result.Device = listDevice[0];
            }
            else if (listDevice.Count > 1)
            {
                result.ScanState = ScanState.MoreOne;
            }
            else
            {
                result.ScanState = ScanState.None;
            }

            return result;
        }

        /// <summary>
        /// Applies the same filter as FindDevices to the current scan results on every read, so the
        /// list can change while a scan is running.
        /// </summary>
        public List<IScanResult> Devices
        {
            get
            {
                return BluetoothController.Instance.ScanCollectionResult.Where(x => BluetoothController.Instance.TypeNumber(x.AdvertisementData) == BluetoothController.CLIENT_ID || (x.AdvertisementData.LocalName ?? "").ToLower().Contains("aromas")).ToList();
            }
        }
        public IScanResult SelectedItem { get; private set; }
        public EstadoConfiguracion Estado { get; internal set; }

        public async Task<bool> CheckBluetooth()
        {
            return await BluetoothController.Instance.CheckBluetooth();

        }

        bool IsRegistrar = false;
        private bool isPair = false;
        private bool isCancel = false;
        /// <summary>
        /// Returns true only if RegistrarEquipo sets isPair before a cancel or the two-minute
        /// timeout.
        /// </summary>
        public async Task<bool> PairDevice()
        {
            // The instance is shared, so flags left over from an earlier attempt are reset before
            // any handler is attached.
            isPair = false;
            isCancel = false;
            IsRegistrar = false;

            Estado = EstadoConfiguracion.Wait;
            //Find Devices

            try
            {
                CheckBluetooth();
                // If no device matches, the indexer throws, the catch below tracks the exception,
                // and the method disconnects and returns false.
                SelectedItem = Devices[0];


                //Remove event
                BluetoothController.Instance.RemoveEvents();
                //Add 1 Event
                BluetoothController.Instance.OnConeccionState += async (s, d) =>
                {
                    // A true state means the link is up: Estado becomes Conectado and the
                    // password-entry command is sent.
                    if (d)
                    {
                        //Actualizar
                        Estado = EstadoConfiguracion.Conectado;

                        //Enviar
                        BaseBluetoothCommand command = new IngrasarContrasenaComando();
                        await BluetoothController.Instance.Send(command);

                        //Esperar Respuesta
                        isSendLeer = true;

                    }
                    else
                    {
                        // When no password command is pending, the handler waits 5 s and
                        // reconnects to the same device. Otherwise it only clears the flag, so the
                        // next drop reconnects.
                        if (!isSendLeer)
                        {
                            //Espera para dejar escribir
                            await Task.Delay(5000);


                            //Volver Conectar
                            BluetoothController.Instance.Connect(SelectedItem);
                        }

                        //Actualizar
                        isSendLeer = false;

                    }
                };

                //Inicializa Bluetooth
                BluetoothController.Instance.OnReciveData += (s, d) =>
                {
                    // Only the first password reply starts registration. Later password replies,
                    // while Estado is Vinculando, fail every branch and are ignored.
                    if (d is LeerContrasenaComando && Estado != EstadoConfiguracion.Vinculando)
                    {
                        Estado = EstadoConfiguracion.Vinculando;

                        //Esta siendo vinculado
                        RegistrarEquipo();
                    }
                    else if (d is ComandoEjecutadoCommand)
                    {
                        // Reads the password now and again 5 s later. LeerContrasena sends only
                        // while Estado is Conectado, so the second read does nothing once
                        // registration has begun.
                        LeerContrasena();
                        Task.Delay(5000).ContinueWith(t =>
                        {
                            LeerContrasena();
                        });
                    }
                    else if (!(d is LeerContrasenaComando))
                    {
                        // Any other reply is treated as refusal and ends the wait loop; a repeated
                        // password reply is not.
                        Estado = EstadoConfiguracion.Cancelado;
                        isCancel = true;
                    }
                };

                BluetoothController.Instance.Connect(SelectedItem);

                //Esperar una respuesta
                Estado = EstadoConfiguracion.Conectando;

                // Elapsed time is measured in ticks from this start. After about 60 passes of 2 s,
                // more than 120 s have gone by, so isCancel is set and the loop ends after one
                // more delay.
                var time = DateTime.Now.Ticks;
                var tiemOut = TimeSpan.FromMinutes(2);
                while (isPair == false && isCancel == false)
                {
                    var timeNow = TimeSpan.FromTicks(DateTime.Now.Ticks);
                    timeNow = timeNow.Subtract(TimeSpan.FromTicks(time));
                    if (timeNow.TotalSeconds > tiemOut.TotalSeconds)
                    {
                        isCancel = true;
                    }

                    //refresh estado
                    NavigationPageComponent.Current.RefreshData();

                    // Yields between checks, so the event handlers and RegistrarEquipo can set
                    // isPair or isCancel; the page is refreshed on every pass.
                    await Task.Delay(2000);
                }

            }
            catch (Exception ex)
            {
                // The exception is only tracked; control falls through to the cleanup and returns
                // the current isPair.
                Crashes.TrackError(ex);
            }

            // On failure the handlers are detached and the link is dropped here; on success
            // RegistrarEquipo has already done both.
            if (!isPair)
            {
                //ResetEstado to Default
                BluetoothController.Instance.RemoveEvents();
                BluetoothController.Instance.Disconnect(true);
            }


            return isPair;
        }
        /// <summary>
        /// Fire-and-forget: the command is sent only while Estado is Conectado.
        /// </summary>
        async void LeerContrasena()
        {
            if (Estado == EstadoConfiguracion.Conectado)
            {
                BaseBluetoothCommand command = new LeerContrasenaComando();
                await BluetoothController.Instance.Send(command);
            }
        }
        /// <summary>
        /// An NS of 0 means the serial number must be derived. IsRegistrar stops a second
        /// registration while one is running, and the finally block clears it.
        /// </summary>
        async void RegistrarEquipo(uint NS = 0)
        {
            if (IsRegistrar)
            {
                //Esta siendo Registrar Device
                return;
            }

            try
            {
                //Obtener ubicación GPS
                if (ModelData.GPSPosition == null)
                {
                    // The position is fetched once and cached in ModelData, so later attempts
                    // reuse it.
                    ModelData.GPSPosition = await Geolocator.GetPosition(10);
                }

                IsRegistrar = true;
                if (NS.Equals((uint)0))
                {
                    // Devices whose type number equals CLIENT_ID read their serial with
                    // SerialNumberNew; all other devices use SerialNumberLast.
                    if (BluetoothController.Instance.TypeNumber(SelectedItem.AdvertisementData) == BluetoothController.CLIENT_ID)
                    {
                        NS = BluetoothController.Instance.SerialNumberNew(SelectedItem.AdvertisementData);
                    }
                    else
                    {
                        NS = BluetoothController.Instance.SerialNumberLast(SelectedItem.AdvertisementData);
                    }
                }

                var DeviceName = BluetoothController.Instance.DeviceSelected.Device.Name;

                // A 0 or uint.MaxValue serial is treated as unusable, so the server issues a new
                // one, which GetNewSerialNumber also writes to the device.
                if (NS.Equals((uint)0) || NS == uint.MaxValue)
                {
                    NS = await GetNewSerialNumber();
                }

                //Registrar Nuevo Dispoisitivo
                ReturnData result;
                RegistrarDevice registrarDevice;

                registrarDevice = new RegistrarDevice();
                registrarDevice.IdentificacionCliente = 2;
                registrarDevice.IdentificacionProducto = Constantes.PRODUCTO_BLUETOOTH;
                registrarDevice.NumeroSerie = NS;
                registrarDevice.TimeZone = "";
                registrarDevice.Lat = ModelData.GPSPosition?.Latitude;
                registrarDevice.Lon = ModelData.GPSPosition?.Longitude;
                registrarDevice.Nombre = DeviceName;

                // Stored before the registration call, so ModelData keeps this serial even if
                // registration fails.
                ModelData.Emaprejamiento_Device_NumeroSerie = NS;

                result = await ManagerController.Http.VincularDevice(registrarDevice);
                // On success the device record is loaded (an error there is ignored), the link is
                // closed, and isPair ends PairDevice's wait loop with true.
                if (!result.isError)
                {
                    //Actualizar Device
                    ReturnData returnData = await ManagerController.Http.GetDevice(registrarDevice.IdentificacionProducto, NS);

                    if (!returnData.isError)
                    {
                        ModelData.EquipoSeleccionado = (IOT_EquipoDto)returnData.data;
                    }

                    //Remove event
                    BluetoothController.Instance.RemoveEvents();
                    BluetoothController.Instance.Disconnect(true);

                    isPair = true;
                }
                else
                {
                    // A failed registration shows an error and sets isCancel, so PairDevice
                    // returns false.
                    NavigationPageComponent.Instance.ShowError(L10n.Traslate(""), L10n.Traslate("error_connection"), "error_title");
                    isPair = false;
                    isCancel = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Any exception, including the OperationCanceledException from GetNewSerialNumber,
                // marks Error and ends the wait loop.
                Estado = EstadoConfiguracion.Error;
                isCancel = true;
            }
            finally
            {
                IsRegistrar = false;
            }
        }
        /// <summary>
        /// Retries by recursing every 2 s as long as the server returns an error, until the pairing
        /// is cancelled or times out, which throws to the caller; a non-numeric result makes
        /// uint.Parse throw to the caller.
        /// </summary>
        async Task<uint> GetNewSerialNumber()
        {
            var result = await ManagerController.Http.GetNewSerialNumber(Constantes.PRODUCTO_BLUETOOTH);
            if (!result.isError)
            {
                //New SerialNumber
                uint SerialNamber = uint.Parse(result.data.ToString());

                EscribirNumeroSerieCommand escribirNumeroSerieCommand = new EscribirNumeroSerieCommand();
                escribirNumeroSerieCommand.SerialNumber = SerialNamber;

                await BluetoothController.Instance.Send(escribirNumeroSerieCommand);
                return SerialNamber;
            }
            else
            {
                await Task.Delay(2000);
                return isCancel ? throw new OperationCanceledException() : await GetNewSerialNumber();
            }
        }

        public void CancelPair()
        {
            // The wait loop sees this on its next pass, within about 2 s, and the serial-number
            // retries stop at their next check.
            isCancel = true;
        }
    }
}
