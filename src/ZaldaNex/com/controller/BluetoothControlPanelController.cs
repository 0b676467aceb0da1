/*
 * Drives the selected device over Bluetooth LE and mirrors its replies into
 * ModelData.EquipoSeleccionado. Commands wait in the Commands queue. Send appends a command and
 * calls senderNext, which transmits only the head; when a reply is handled, ReciveMessage removes
 * the head and sends the next, and a head left unanswered for five seconds is dropped.
 * StartService runs a one-second loop that pumps the queue while connected and retries the
 * connection while not, and each new connection starts SendFirst. Instance_OnReciveData copies
 * replies into the model and saves it to the server, and the Intervalos region converts between a
 * 7-by-24 hour grid and per-day interval lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.component;
using ZaldaNex.com.constantes;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.utils;
using Microsoft.AppCenter.Crashes;
using Plugin.BluetoothLE;
using Xamarin.Forms;

namespace ZaldaNex.com.controller
{
    /// <summary>
    /// Most members dereference ModelData.EquipoSeleccionado and its EstadoActual without checks,
    /// so a device must be selected first. Where such code sits inside a try, the resulting
    /// exception goes to Crashes.TrackError instead of reaching the caller.
    /// </summary>
    public class BluetoothControlPanelController
    {
        private const string TAG = "BluetoothControlPanelController";
        private StringBuilder ErrorFranjasHorariasMessage;
        /// <summary>
        /// Counts CRCError replies. The handler runs ValidateUpdateAction when it finds the count
        /// above 2, resets it to 0 and then increments it. The first check therefore happens on the
        /// fourth CRC error, and each later check on every third one after that.
        /// </summary>
        private int cantidadCRCError = 0;

        public BluetoothControlPanelController()
        {
        }

        /// <summary>
        /// SendFirst sets this when the opening sequence starts, and Connect and a disconnect event
        /// clear it. This way Instance_OnConeccionState starts SendFirst at most once per
        /// connection.
        /// </summary>
        public bool isSendClave
        {
            get;
            private set;
        }

        /// <summary>
        /// Outgoing queue whose head is the command in flight. The head leaves only through
        /// ReciveMessage or the five-second drop in senderNext, and StopService replaces the whole
        /// list instead of clearing it.
        /// </summary>
        public List<BaseBluetoothCommand> Commands
        {
            get;
            private set;
        } = new List<BaseBluetoothCommand>();

        /// <summary>
        /// Keyed by NumeroSerie; the value is true once the Tension notification has been raised
        /// for that device. Entries are added as false on the first reply from each device, and
        /// nothing in this class sets them back to false, so the notification fires at most once
        /// per device while the app runs.
        /// </summary>
        public Dictionary<long, bool> notificacionTension = new Dictionary<long, bool>();

        /// <summary>
        /// Same scheme as notificacionTension, for the notification raised when ContadorDisparos
        /// nears MaximoDisparos.
        /// </summary>
        public Dictionary<long, bool> notificacionPuff = new Dictionary<long, bool>();

        /// <summary>
        /// Stays null until the first reply that reaches the end of Instance_OnReciveData, which
        /// sets it to false. An OkRespuesta reply sets it to true, and nothing in this class turns
        /// a true value back.
        /// </summary>
        public bool? Retorno
        {
            get;
            private set;
        }

        /// <summary>
        /// Scan result of the device being driven, set by FindDevice or adopted in ConnectDevice.
        /// The service loop only pumps the queue while this is non-null.
        /// </summary>
        IScanResult DeviceSelected;

        /// <summary>
        /// True while the loop started by StartService should keep running. StopService clears it,
        /// and the loop exits at its next check, within about a second.
        /// </summary>
        public bool IsServiceRunner
        {
            get;
            private set;
        }

        public static BluetoothControlPanelController Instance { get; private set; }

        /// <summary>
        /// When true, the next firmware version reply starts ValidateUpdateAction and clears this
        /// flag, so the update check runs once each time the flag is set.
        /// </summary>
        public bool ValidarFirmwareVersion = true;

        /// <summary>
        /// Creates the single shared Instance, which other code and this class's own schedule
        /// methods go through.
        /// </summary>
        static BluetoothControlPanelController()
        {
            Instance = new BluetoothControlPanelController();
        }

        /// <summary>
        /// Returns null instead of throwing on any failure. A null UsuarioFraganciaId makes .Value
        /// throw InvalidOperationException inside the try, so it also ends in null, as does a
        /// missing device or state.
        /// </summary>
        public async Task<IOT_FraganciaDto> GetFragrance()
        {
            try
            {
                return await FragranceController.Instance.GetFragranceByUsuarioFraganciaId(
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.UsuarioFraganciaId.Value);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// With actualizarBluetooth true, the device is renamed over Bluetooth first and the server
        /// is updated only if that succeeds; a failed rename leaves the server untouched and
        /// returns null. With actualizarBluetooth false, it goes straight to the four-argument
        /// overload.
        /// </summary>
        public async Task<IOT_EquipoDto> SetDeviceParams(
            IOT_EquipoDto equipo,
            string nombreDevice,
            string locacionId,
            string nombreUbicacion,
            bool actualizarBluetooth)
        {
            if (!actualizarBluetooth || await SetNameDeviceBT(nombreDevice))
            {
                return await SetDeviceParams(equipo, nombreDevice, locacionId, nombreUbicacion);
            }

            return null;
        }

        /// <summary>
        /// Queues the rename and blocks until the whole queue drains, not only this command.
        /// Returns false if any error reply arrived in the meantime, or at once while the link is
        /// down, since the queue does not advance then.
        /// </summary>
        public async Task<bool> SetNameDeviceBT(string nombreDevice)
        {
            try
            {
                // Cleared so that only error replies handled during this wait count; the error
                // branch of Instance_OnReciveData is what sets it.
                LastError = 0;
                if (!BluetoothIsConnected())
                {
                    return false;
                }
                var timer = DateTime.Now;
                BaseBluetoothCommand cmd = new EscribirNombreBluetoothCommand() { Valor = nombreDevice };
                Send(cmd);
                // There is no time limit of its own here. The queue is checked every two seconds
                // and the loop ends only when replies or the five-second drop in senderNext have
                // emptied it.
                while (Commands.Count > 0)
                {
                    await Task.Delay(2000);
                }

                return LastError == 0;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Makes two server calls in sequence: save the parameters, then read the device back so
        /// the caller receives the server's current copy. An error flag on either call returns
        /// null, and so does any exception.
        /// </summary>
        public async Task<IOT_EquipoDto> SetDeviceParams(
            IOT_EquipoDto equipo,
            string nombreDevice,
            string locacionId,
            string nombreUbicacion)
        {
            try
            {
                ReturnData ret = await ManagerController.Http.SetDeviceParams(
                                 equipo,
                                 nombreDevice,
                                 locacionId,
                                 nombreUbicacion);

                if (!ret.isError)
                {
                    ret = await ManagerController.Http.GetDevice(equipo);
                    if (!ret.isError)
                    {
                        return (IOT_EquipoDto)ret.data;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends the phone's local day and time to the device and writes the same values into the
        /// model at once, before any reply. The ActualizarDiaHora reply later writes them again and
        /// queues a status read.
        /// </summary>
        public void BluetoothSendActualizarFechaHora()
        {
            DateTime localDateTime = DateTime.UtcNow;
            // Converting UtcNow to TimeZoneInfo.Local gives the current instant in local time, and
            // Dia and Hora are both computed from this local value.
            DateTime timestampLocal = TimeZoneInfo.ConvertTime(localDateTime, TimeZoneInfo.Local);

            // Hora holds Utils.GetSeconds halved. Convert.ToUInt16 throws OverflowException if the
            // halved value exceeds 65535, and nothing here catches it.
            var cmd = new ActualizarDiaHoraCommand()
            {
                Dia = Convert.ToByte(Utils.GetDay(timestampLocal)),
                Hora = Convert.ToUInt16(Utils.GetSeconds(timestampLocal) / 2)
            };

            Send(cmd);

            ModelData.EquipoSeleccionado.EstadoActual.Datos.Dia = cmd.Dia;
            ModelData.EquipoSeleccionado.EstadoActual.Datos.Hora = cmd.Hora;
        }

        /// <summary>
        /// The status read queued behind the change makes the device's reply refresh
        /// EstadoDispenser and the other status fields in the model.
        /// </summary>
        public void BluetoothSendActivarDispenser(byte v)
        {
            Send(new ActivarDispenserCommand() { Activar = v });
            Send(new LeerStatusGeneralComando());
        }

        /// <summary>
        /// Same pair of commands as BluetoothSendActivarDispenser, but enqueued from a background
        /// task, so the method may return before they are in the queue.
        /// </summary>
        public void BluetoothSendActivarSensorFluejoAire(byte v)
        {
            Task.Factory.StartNew(async () =>
            {
                BaseBluetoothCommand cmd = new ActivarSensorFluejoAireCommand() { Activar = v };
                Send(cmd);
                cmd = new LeerStatusGeneralComando();
                Send(cmd);
            });
        }

        /// <summary>
        /// Queues the command and a status read, then waits a fixed four seconds and returns true
        /// whatever replies arrived; the result does not report the device's answer.
        /// </summary>
        public async Task<bool> BluetoothSendPuffInmediatoAsync()
        {
            BaseBluetoothCommand cmd = new PuffInmediaroCommand();
            Send(cmd);
            cmd = new LeerStatusGeneralComando();
            Send(cmd);
            await Task.Delay(4000);
            return true;
        }

        /// <summary>
        /// Fire-and-forget form of BluetoothSendPuffInmediatoAsync: it queues the same two commands
        /// from a background task and does not wait.
        /// </summary>
        public void BluetoothSendPuffInmediato()
        {
            Task.Factory.StartNew(() =>
            {
                BaseBluetoothCommand cmd = new PuffInmediaroCommand();
                Send(cmd);
                cmd = new LeerStatusGeneralComando();
                Send(cmd);
            });
        }

        /// <summary>
        /// Schedule times are multiples of this value per hour. Hour 8 is 14400, hour 20 is 36000,
        /// and the end of the day, 24 * 1800, is 43200, which still fits in a ushort.
        /// </summary>
        public const int HOUR = 1800;

        /// <summary>
        /// Writes one interval from 14400 to 36000, at the device's FrecuencyTime, into all seven
        /// cached days, then rebuilds GridData from that cache and sends it. Because all seven keys
        /// are now present and non-null, GetScheduleGrid skips the server. It still queues seven
        /// table reads, and their replies later overwrite the cache with what the device holds.
        /// </summary>
        public async Task<bool> SetDefaultSchedule()
        {
            var StartHour = (ushort)(8 * HOUR);
            var EndHour = (ushort)(20 * HOUR);
            var frecu = ModelData.EquipoSeleccionado.FrecuencyTime();
            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["0"] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["1"] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["2"] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["3"] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["4"] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["5"] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["6"] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            // Round trip: the interval 14400 to 36000 marks grid hours 8 to 19, and
            // CreateScheduleInterval turns that run back into 14400 to 36000 when the grid is
            // sent.
            Instance.GridData = await Instance.GetScheduleGrid(false);

            return await Instance.SendScheduleInterval(Instance.GridData, false);
        }

        /// <summary>
        /// Single-day form: only the cache entry for index, a day from 0 to 6, is reset. The whole
        /// grid is still rebuilt, and all seven days are sent again.
        /// </summary>
        public async Task<bool> SetDefaultSchedule(int index)
        {
            var StartHour = (ushort)(8 * HOUR);
            var EndHour = (ushort)(20 * HOUR);
            var frecu = ModelData.EquipoSeleccionado.FrecuencyTime();
            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo[index.ToString()] = new List<IntervaloDto>()
            {
                new IntervaloDto(){StartHour = StartHour, EndHour = EndHour, Frecuency = frecu}
            };

            Instance.GridData = await Instance.GetScheduleGrid(false);

            return await Instance.SendScheduleInterval(Instance.GridData, false);
        }

        /// <summary>
        /// Starts a scan-and-connect for the selected device without touching the service loop. It
        /// refuses while a scan is already running and drops the current link. It then makes sure
        /// EstadoActual and Datos exist and sets ConeccionEstado to 3, the value FindDevice
        /// requires before it calls Connect. Finally it hands FindDevice to
        /// BluetoothController.Connect.
        /// </summary>
        public bool BluetoothConnect(long Timewait = 20)
        {
            bool result = false;
            if (BluetoothController.Instance.IsScan)
            {
                return false;
            }

            BluetoothController.Instance.CheckBluetooth();
            BluetoothController.Instance.RemoveEvents();
            BluetoothController.Instance.Disconnect();
            if (ModelData.EquipoSeleccionado != null && BluetoothController.Instance.IsPowerOn())
            {
                try
                {
                    if (ModelData.EquipoSeleccionado.EstadoActual == null)
                    {
                        ModelData.EquipoSeleccionado.EstadoActual = new IOT_Equipo_EstadoDto()
                        {
                            EmpresaId = ModelData.EquipoSeleccionado.EmpresaId,
                            EquipoId = ModelData.EquipoSeleccionado.Id
                        };
                    }

                    if (ModelData.EquipoSeleccionado.EstadoActual.Datos == null)
                    {
                        ModelData.EquipoSeleccionado.EstadoActual.Datos = new TelviLioPuffData();
                    }

                    ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = 3;
                    BluetoothController.Instance.RemoveEvents();
                    BluetoothController.Instance.ScanStart();
                    BluetoothController.Instance.Connect(FindDevice);

                }
                catch (Exception ex)
                {
                    // The state is put back to disconnected so it does not stay at 3 after a
                    // failed attempt.
                    Crashes.TrackError(ex);
                    ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = Constantes.CONEXION_ESTADO_DESCONECTADO;
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Queued read of the firmware version, sent only while the link is up. The reply stores
        /// VersionFirmware and may start ValidateUpdateAction.
        /// </summary>
        public void BluetoothSendLeerVersionFirmware()
        {
            try
            {
                if (BluetoothController.Instance.IsConnected)
                {
                    LeerVersionFirmwareCommand cmd = new LeerVersionFirmwareCommand();
                    Send(cmd);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Both the BLE link and the model must say connected. In this class the model's state
        /// becomes CONEXION_ESTADO_CONECTADO only when Instance_OnReciveData handles a reply, so
        /// right after the link opens this still returns false. A missing device or state throws
        /// inside the try and yields false.
        /// </summary>
        public bool BluetoothIsConnected()
        {
            try
            {
                return BluetoothController.Instance.Connection == ConnectionStatus.Connected
                && ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado == Constantes.CONEXION_ESTADO_CONECTADO;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Upper-cased name of the value from BluetoothGetStatusEnum, for example CONNECTED.
        /// </summary>
        public string BluetoothGetStatus()
        {
            return BluetoothGetStatusEnum()
                .ToString().ToUpper();
        }

        /// <summary>
        /// Reports Connected only when BluetoothIsConnected agrees. When the link is up but no
        /// reply has yet marked the model connected, it reports Connecting; otherwise it passes on
        /// the link's own status. Any exception maps to Disconnected.
        /// </summary>
        public ConnectionStatus BluetoothGetStatusEnum()
        {
            try
            {
                if (BluetoothIsConnected())
                {
                    return ConnectionStatus.Connected;
                }
                else
                {
                    if (BluetoothController.Instance.Connection != ConnectionStatus.Connected)
                    {
                        return BluetoothController.Instance.Connection;
                    }
                    else
                    {
                        return ConnectionStatus.Connecting;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return ConnectionStatus.Disconnected;
            }
        }

        /// <summary>
        /// Starts over with an empty queue, so any pending command is discarded without a reply,
        /// then queues both counter writes and a status read. Being async void, callers cannot
        /// await it, and the trailing two-second delay holds only this method.
        /// </summary>
        public async void BluetoothSendCambiarRepuesto(ushort contadorDisparos, ushort contadorDisparosNoRealizados)
        {
            try
            {
                try
                {
                    // The queue is cleared under ObjectSend like the other queue changes.
                    // Resetting sending lets the first new Send go out at once instead of waiting
                    // behind a head that no longer exists.
                    lock (ObjectSend)
                    {
                        Commands.Clear();
                    }
                    sending = false;
                }
                catch (Exception)
                {
                    throw;
                }

                BaseBluetoothCommand cmd = new EscribirContadorDisparosCommand() { Valor = contadorDisparos };
                Send(cmd);
                cmd = new EscribirContadorNoDisparosCommand() { Valor = contadorDisparosNoRealizados };
                Send(cmd);
                cmd = new LeerStatusGeneralComando();
                Send(cmd);

                await Task.Delay(2000);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends the counters from the fragrance record straight through BluetoothController,
        /// outside the queue. They are therefore not ordered against queued commands and are not
        /// subject to the five-second drop. The status read follows after a two-second pause.
        /// </summary>
        public async void BluetoothSendCambiarRepuesto(IOT_FraganciaDto fragancia)
        {
            try
            {
                BaseBluetoothCommand cmd = new EscribirContadorDisparosCommand() { Valor = (ushort)fragancia.UsuarioFragancia.Disparos };
                await BluetoothController.Instance.Send(cmd);
                cmd = new EscribirContadorNoDisparosCommand() { Valor = (ushort)fragancia.UsuarioFragancia.NoDisparos };
                await BluetoothController.Instance.Send(cmd);

                await Task.Delay(2000);

                cmd = new LeerStatusGeneralComando();
                await BluetoothController.Instance.Send(cmd);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Reconnection attempts in the current cycle; each attempt adds 15 seconds to the wait
        /// before the next one.
        /// </summary>
        int counterReintentos = 0;

        /// <summary>
        /// Starts the background loop once; a second call while it runs only starts ConnectDevice,
        /// and only when not connected. The loop ticks every second. While connected it calls
        /// senderNext, which is where a head left unanswered for five seconds gets dropped;
        /// otherwise it retries the connection after a growing wait.
        /// </summary>
        public void StartService()
        {
            counterReintentos = 0;
            if (!IsServiceRunner)
            {
                IsServiceRunner = true;

                DeviceSelected = null;

                ConnectDevice();

                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        var Timer = DateTime.Now.Ticks;
                        while (IsServiceRunner)
                        {
                            if (DeviceSelected != null && BluetoothIsConnected())
                            {
                                // The timer is kept current while connected, so the first retry
                                // waits the full interval counted from the last connected tick.
                                Timer = DateTime.Now.Ticks;

                                senderNext();
                            }
                            else
                            {
                                // The wait grows with counterReintentos: 45, 60, 75, 90, 105 and
                                // 120 seconds for counts 0 to 5. After that the count wraps to 0
                                // and the cycle starts again at 45.
                                if (System.TimeSpan.FromTicks(DateTime.Now.Ticks - Timer).TotalSeconds > 45 + (counterReintentos * 15))
                                {
                                    Timer = DateTime.Now.Ticks;
                                    // The model still says connected while the link is down, so
                                    // this is a lost link to a known device. The state is moved to
                                    // 3 first because Connect does nothing while the model says
                                    // connected, and DeviceSelected is then reconnected without a
                                    // scan. Otherwise ConnectDevice scans again.
                                    if (DeviceSelected != null && ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado == Constantes.CONEXION_ESTADO_CONECTADO)
                                    {
                                        ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = 3;
                                        Connect();
                                    }
                                    else
                                    {
                                        ConnectDevice();
                                    }

                                    counterReintentos++;

                                    if(counterReintentos>5)
                                    {
                                        counterReintentos = 0;
                                    }
                                }
                            }

                            // The page refresh runs on every tick, connected or not, and its
                            // failures are reported without stopping the loop.
                            try
                            {
                                NavigationPageComponent.Current.RefreshData();
                            }
                            catch (Exception ex)
                            {
                                Crashes.TrackError(ex);
                            }

                            await Task.Delay(1000);
                        }
                    }
                    catch (Exception exc)
                    {
                        Crashes.TrackError(exc);
                    }
                });
            }
            else
            {
                if (!BluetoothIsConnected())
                {
                    ConnectDevice();
                }
            }
        }

        /// <summary>
        /// Ends the loop, marks the model disconnected, detaches the handlers, disconnects and
        /// forgets the device. The queue is swapped for an empty list and sending is reset, so the
        /// next session starts with nothing in flight.
        /// </summary>
        public void StopService()
        {
            IsServiceRunner = false;

            try
            {
                if (ModelData.EquipoSeleccionado != null &&
                    ModelData.EquipoSeleccionado.EstadoActual != null)
                {
                    ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = Constantes.CONEXION_ESTADO_DESCONECTADO;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            BluetoothController.Instance.RemoveEvents();
            BluetoothController.Instance.Disconnect();

            DeviceSelected = null;

            Commands = new List<BaseBluetoothCommand>();
            sending = false;
        }

        /// <summary>
        /// Full connect path used by StartService and its retries. A link BluetoothController
        /// already holds is kept when its serial matches and dropped otherwise. Every connection
        /// the adapter reports is cancelled, the model state is prepared and the handlers attached.
        /// Then either SendFirst starts on a still-open matching link, or a scan runs and
        /// FindDevice picks the device.
        /// </summary>
        public async void ConnectDevice()
        {
            BluetoothController.Instance.CheckBluetooth();
            BluetoothController.Instance.RemoveEvents();

            if (BluetoothController.Instance.DeviceSelected != null &&
                BluetoothController.Instance.IsConnected &&
                BluetoothController.Instance.DeviceSelected.Device.IsConnected())
            {
                // A link to a different serial is disconnected. A matching one is adopted as
                // DeviceSelected and its connection cancelled, and the same check further down
                // then decides whether it is still open.
                if (!BluetoothController.Instance.NumberSerialEqual(ModelData.EquipoSeleccionado.NumeroSerie))
                {
                    BluetoothController.Instance.Disconnect();
                }
                else
                {
                    DeviceSelected = BluetoothController.Instance.DeviceSelected;
                    DeviceSelected.Device.CancelConnection();
                }
            }

            if (ModelData.EquipoSeleccionado != null && BluetoothController.Instance.IsPowerOn())
            {
                // The cancellations run when the observable emits, which may be after the steps
                // that follow, since this subscribes instead of waiting.
                CrossBleAdapter.Current.GetConnectedDevices()
                    .Subscribe((devicesConnected) =>
                    {
                        foreach (var device in devicesConnected)
                        {
                            device.CancelConnection();
                        }
                    });

                if (ModelData.EquipoSeleccionado.EstadoActual == null)
                {
                    ModelData.EquipoSeleccionado.EstadoActual = new IOT_Equipo_EstadoDto()
                    {
                        EmpresaId = ModelData.EquipoSeleccionado.EmpresaId,
                        EquipoId = ModelData.EquipoSeleccionado.Id
                    };
                }

                if (ModelData.EquipoSeleccionado.EstadoActual.Datos == null)
                {
                    ModelData.EquipoSeleccionado.EstadoActual.Datos = new TelviLioPuffData();
                }

                ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = 3;

                // Attached after the RemoveEvents call at the top, on every call of this method.
                // These handlers feed replies into the model and advance the queue.
                BluetoothController.Instance.OnConeccionState += Instance_OnConeccionState;
                BluetoothController.Instance.OnReciveData += Instance_OnReciveData;

                if (BluetoothController.Instance.DeviceSelected != null &&
                BluetoothController.Instance.IsConnected &&
                BluetoothController.Instance.DeviceSelected.Device.IsConnected())
                {
                    if (!BluetoothController.Instance.NumberSerialEqual(ModelData.EquipoSeleccionado.NumeroSerie))
                    {
                        BluetoothController.Instance.ScanStart();
                        BluetoothController.Instance.Connect(FindDevice);
                    }
                    else
                    {
                        // An already-open matching link raises no new connection event, so the
                        // opening sequence is started here directly, with state 2.
                        ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = 2;
                        SendFirst();
                    }
                }
                else
                {
                    BluetoothController.Instance.ScanStart();
                    // The scan runs for two seconds before Connect is asked to match its results
                    // with FindDevice.
                    await Task.Delay(2000);
                    BluetoothController.Instance.Connect(FindDevice);
                }
            }
        }

        /// <summary>
        /// Direct, unqueued firmware read, used by ValidateUpdateAction; it does nothing while
        /// BluetoothController reports no link.
        /// </summary>
        public async void LeerVersionFirmware()
        {
            try
            {
                if (BluetoothController.Instance.IsConnected)
                {
                    BaseBluetoothCommand cmd;
                    cmd = new LeerVersionFirmwareCommand();
                    await BluetoothController.Instance.Send(cmd);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Direct, unqueued counter write. Instance_OnReciveData uses it to push a merged
        /// ContadorDisparos back to the device.
        /// </summary>
        public async void EscribirContadorDisparos(ushort disparos)
        {
            try
            {
                if (BluetoothController.Instance.IsConnected)
                {
                    BaseBluetoothCommand cmd;

                    cmd = new EscribirContadorDisparosCommand()
                    {
                        Valor = disparos
                    };
                    await BluetoothController.Instance.Send(cmd);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same as EscribirContadorDisparos, for ContadorDisparosNoRealizados.
        /// </summary>
        public async void EscribirContadorNoDisparos(ushort disparos)
        {
            try
            {
                if (BluetoothController.Instance.IsConnected)
                {
                    BaseBluetoothCommand cmd;

                    cmd = new EscribirContadorNoDisparosCommand()
                    {
                        Valor = disparos
                    };
                    await BluetoothController.Instance.Send(cmd);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Queues one table read per day. Days in the model run from 0 to 6 and go out as 1 to 7,
        /// and the reply handler subtracts 1 again to find the cache key, so the default reads fill
        /// keys "0" to "6".
        /// </summary>
        public void BluetoothSendLeerTablasIntervalos(byte[] dias = null)
        {
            dias = dias == null ? new byte[] { 0, 1, 2, 3, 4, 5, 6 } : dias;

            foreach (var dia in dias)
            {
                BaseBluetoothCommand cmd = new LeerTablaIntervalosCommand() { Dia = (byte)(dia + 1) };
                Send(cmd);
            }
        }

        /// <summary>
        /// Turns each day of senData into one table write holding at most three intervals, in slots
        /// 1 to 3; a fourth or later interval is not sent. On the grid path
        /// IsFranjasHorariasValidas rejects such days first. The same days are then read back, so
        /// the device's replies replace the cache.
        /// </summary>
        public void BluetoothSendEscribirTablaIntervalos(ScheduleDto senData)
        {
            foreach (var dia in senData.Days)
            {
                var cmd = new EscribirTablaIntervalosCommand();
                cmd.Dia = (byte)(dia + 1);
                for (int i = 0; i < senData.Intervalos.Count; i++)
                {
                    if (i == 0)
                    {
                        cmd.Inicio1 = senData.Intervalos[i].StartHour;
                        cmd.Intervalo1 = senData.Intervalos[i].Frecuency;
                        cmd.Fin1 = senData.Intervalos[i].EndHour;
                    }

                    if (i == 1)
                    {
                        cmd.Inicio2 = senData.Intervalos[i].StartHour;
                        cmd.Intervalo2 = senData.Intervalos[i].Frecuency;
                        cmd.Fin2 = senData.Intervalos[i].EndHour;
                    }

                    if (i == 2)
                    {
                        cmd.Inicio3 = senData.Intervalos[i].StartHour;
                        cmd.Intervalo3 = senData.Intervalos[i].Frecuency;
                        cmd.Fin3 = senData.Intervalos[i].EndHour;
                    }
                }
                Send(cmd);
            }
            BluetoothSendLeerTablasIntervalos(senData.Days);
        }

        #region Intervalos

        /// <summary>
        /// One row per day, 0 to 6, and one column per hour, 0 to 23; a cell is true when that hour
        /// lies inside a scheduled interval.
        /// </summary>
        public bool[,] GridData { get; set; } = new bool[7, 24];

        /// <summary>
        /// Builds one ScheduleDto per grid row. Only if every day has at most three intervals does
        /// it queue all seven writes and update the cache; otherwise it shows the invalid dialog
        /// and queues nothing. It then polls each second, with no time limit, until the queue is
        /// empty, including the table reads queued after each write.
        /// </summary>
        public async Task<bool> SendScheduleInterval(bool[,] data, bool ShowHourGlass = true)
        {
            if (ShowHourGlass)
            {
                NavigationPageComponent.Instance.ShowHourglass();
            }

            try
            {
                List<ScheduleDto> schedules = new List<ScheduleDto>();
                for (int i = 0; i < 7; i++)
                {
                    var ret = CreateScheduleInterval(i, data);
                    schedules.Add(ret);
                }

                int count = 0;
                if (IsFranjasHorariasValidas(schedules))
                {
                    foreach (var sch in schedules)
                    {
                        // This two-argument overload queues the write and read-back for one day
                        // and replaces that day's cached list at once.
                        SendScheduleInterval(count, sch);

                        count++;
                    }
                }
                else
                {
                    if (ShowHourGlass)
                    {
                        NavigationPageComponent.Instance.HideHourglass();
                    }

                    NavigationPageComponent.Instance.ShowDialogFranjasHorariasInvalid();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }

            while (Commands.Count > 0)
            {
                await Task.Delay(1000);
            }

            if (ShowHourGlass)
            {
                NavigationPageComponent.Instance.HideHourglass();
            }

            return true;
        }

        /// <summary>
        /// Collapses a grid row into intervals by runs of true hours. A run starts at its first
        /// hour times HOUR and ends at the hour that turns false; for example, hours 8 to 11 and 14
        /// give 14400 to 21600 and 25200 to 27000. A run lasting to hour 23 is closed after the
        /// loop at 43200, an empty row gives no intervals, and every interval gets the device's
        /// current FrecuencyTime.
        /// </summary>
        public ScheduleDto CreateScheduleInterval(int day, bool[,] data)
        {
            ScheduleDto senData = new ScheduleDto();
            try
            {
                var currentStart = -1;
                var frecu = ModelData.EquipoSeleccionado.FrecuencyTime();
                for (int i = 0; i < 24; i++)
                {
                    if (data[day, i])
                    {
                        if (currentStart == -1)
                        {
                            currentStart = i * HOUR;
                        }

                    }
                    else
                    {
                        // Resetting currentStart on every false hour keeps it at -1 between runs,
                        // so the next true hour starts a new interval.
                        if (currentStart > -1)
                        {
                            senData.Intervalos.Add(new IntervaloDto()
                            {
                                StartHour = Convert.ToUInt16(currentStart),
                                EndHour = Convert.ToUInt16(i * HOUR),
                                Frecuency = frecu
                            });
                        }

                        currentStart = -1;
                    }
                }

                if (currentStart > -1)
                {
                    senData.Intervalos.Add(new IntervaloDto()
                    {
                        StartHour = Convert.ToUInt16(currentStart),
                        EndHour = Convert.ToUInt16(HOUR * 24),
                        Frecuency = frecu
                    });
                }


                // The DTO names only this day, so BluetoothSendEscribirTablaIntervalos writes just
                // one table for it. An exception leaves the DTO partly filled instead of failing
                // the call.
                senData.Days = new byte[] { Convert.ToByte(day) };
                senData.EquipoId = ModelData.EquipoSeleccionado.Id;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return senData;
        }

        /// <summary>
        /// Queues the device write for senData and replaces the cached list for day at once, so
        /// GetScheduleGrid shows the change before the device answers. It returns false only when
        /// something throws.
        /// </summary>
        public bool SendScheduleInterval(int day, ScheduleDto senData)
        {
            try
            {
                BluetoothSendEscribirTablaIntervalos(senData);

                // Remove followed by Add replaces the key whether or not it existed; Add alone
                // would throw ArgumentException on an existing key.
                if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.ContainsKey(day.ToString()))
                {
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Remove(day.ToString());
                }

                ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add(day.ToString(),
                senData.Intervalos);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reloads GridData on a background task with the hourglass shown and refreshes the page
        /// when done.
        /// </summary>
        public void CargarScheduleGridData()
        {
            Task.Factory.StartNew(async () =>
            {
                GridData = await GetScheduleGrid(true);

                NavigationPageComponent.Current.RefreshData();
            });
        }

        /// <summary>
        /// Makes sure the cache holds all seven days, reloading it from the server when not, queues
        /// fresh reads from the device, and converts the current cache into the grid straight away.
        /// The device's answers arrive later through Instance_OnReciveData, so the returned grid
        /// shows the cache as it was before them.
        /// </summary>
        public async Task<bool[,]> GetScheduleGrid(bool ShowHourGlass = true)
        {
            var ret = new bool[7, 24];

            if (ShowHourGlass)
            {
                NavigationPageComponent.Instance.ShowHourglass();
            }

            // Any missing day, null list or key count other than seven triggers the server reload.
            // A failed reload, or null data, keeps the old cache.
            if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo == null
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Keys.Count != 7
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["0"] == null
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["1"] == null
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["2"] == null
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["3"] == null
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["4"] == null
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["5"] == null
                || ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["6"] == null)
            {
                var dataSchedules = await ManagerController.Http.GetScheduleBluetooth(ModelData.EquipoSeleccionado);

                if (!dataSchedules.isError)
                {
                    var data = (Dictionary<string, List<IntervaloDto>>)dataSchedules.data;

                    if (data != null)
                    {
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo = data;
                    }
                }
            }

            //pedimos asincronicamente los datos actualizados
            Instance.BluetoothSendLeerTablasIntervalos();

            // A cell is true when an interval covers the start of that hour (start inclusive, end
            // exclusive). A day the cache still lacks, as when the server failed, stays empty.
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 24; j++)
                {
                    bool value = false;
                    if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo?.GetValueOrDefault(i.ToString()) != null)
                    {
                        // Example: the interval 14400 to 36000 marks j from 8 to 19. At j = 20,
                        // checkHour is 36000, which fails EndHour > checkHour.
                        var checkHour = j * HOUR;

                        value = ModelData.EquipoSeleccionado.EstadoActual.Datos
                            .ScheduleIntervalo[i.ToString()].Where(x => x.StartHour <= checkHour && x.EndHour > checkHour)
                            .Count() > 0;
                    }

                    ret[i, j] = value;
                }
            }

            if (ShowHourGlass)
            {
                NavigationPageComponent.Instance.HideHourglass();
            }

            return ret;
        }

        /// <summary>
        /// Accepts at most seven schedules with at most three intervals each, the three slots a
        /// table write can carry. Any exception, such as a null Intervalos list, counts as invalid.
        /// </summary>
        private bool IsFranjasHorariasValidas(List<ScheduleDto> schedules)
        {
            int cantidadSchedule = 0;

            try
            {
                if (schedules.Count > 7)
                    return false;

                foreach (var schedule in schedules)
                {
                    if (schedule.Intervalos.Count > 3)
                        return false;

                    cantidadSchedule++;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
            return true;
        }
        #endregion

        #region
        /// <summary>
        /// Predicate handed to BluetoothController.Connect. A scan result matches when its
        /// advertisement type equals CLIENT_ID and its SerialNumberNew reading equals NumeroSerie,
        /// or when its SerialNumberLast reading equals NumeroSerie regardless of type. The first
        /// match stops the scan and becomes DeviceSelected, and Connect is called only when the
        /// state is 3, the value both connect paths set before scanning.
        /// </summary>
        private bool FindDevice()
        {
            try
            {
                var result = BluetoothController.Instance.ScanCollectionResult
                    .Where(x =>
                    (BluetoothController.Instance.TypeNumber(x.AdvertisementData) == BluetoothController.CLIENT_ID &&
                    BluetoothController.Instance.SerialNumberNew(x.AdvertisementData) == ModelData.EquipoSeleccionado.NumeroSerie)
                    || (BluetoothController.Instance.SerialNumberLast(x.AdvertisementData) == ModelData.EquipoSeleccionado.NumeroSerie)
                    ).FirstOrDefault();

                if (result != null)
                {
                    BluetoothController.Instance.ScanStop();
                    DeviceSelected = result;
                    if (ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado == 3)
                    {
                        Connect();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Opens the link to DeviceSelected unless the model already says connected. Clearing
        /// isSendClave first lets the next connected event run SendFirst, and state 2 marks the
        /// attempt.
        /// </summary>
        private void Connect()
        {
            if (ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado != Constantes.CONEXION_ESTADO_CONECTADO)
            {
                isSendClave = false;
                ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = 2;
                var device = DeviceSelected.Device;

                BluetoothController.Instance.Connect(DeviceSelected);
            }
        }

        /// <summary>
        /// Opening sequence for each session. The password command and a status read go straight to
        /// BluetoothController, one second apart and ahead of anything queued. The firmware read,
        /// the date and time update and the seven table reads then go through the queue.
        /// isSendClave is set first, so a second connected event during the awaits does not start
        /// this again.
        /// </summary>
        private async void SendFirst()
        {
            isSendClave = true;

            BaseBluetoothCommand cmd = new IngrasarContrasenaComando
            {
            };

            await BluetoothController.Instance.Send(cmd);

            await Task.Delay(1000);

            cmd = new LeerStatusGeneralComando();
            await BluetoothController.Instance.Send(cmd);

            await Task.Delay(1000);

            BluetoothSendLeerVersionFirmware();

            BluetoothSendActualizarFechaHora();

            BluetoothSendLeerTablasIntervalos();
        }

        /// <summary>
        /// True while the queue head has been handed to BluetoothController and awaits its reply;
        /// ReciveMessage clears it.
        /// </summary>
        static bool sending = false;
        /// <summary>
        /// Pumps the queue. Under ObjectSend it returns on an empty queue, and claims the head if
        /// nothing is in flight. If the head is in flight, it returns unless the head's Sended tick
        /// count is set and at least five seconds old; then the head is dropped and the next one
        /// claimed. For example, a head stamped 5.3 seconds ago is removed on the next service
        /// tick. The send itself happens after the lock is released.
        /// </summary>
        private async void senderNext()
        {
            try
            {
                lock (ObjectSend)
                {
                    if (Commands.Count == 0)
                        return;

                    if (!sending)
                    {
                        sending = true;
                    }
                    else
                    {
                        // While Sended is zero ticks the head is never timed out, however long it
                        // has waited.
                        var m = Commands[0].Sended;
                        if (!m.Equals(TimeSpan.FromTicks(0)))
                        {
                            m = TimeSpan.FromTicks(DateTime.Now.Ticks);
                            m = m.Subtract(Commands[0].Sended);

                            if (m.TotalSeconds >= 5)
                            {
                                Commands.RemoveAt(0);
                                sending = true;
                            }
                            else
                                return;
                        }
                        else
                            return;
                    }
                }

                // Checked again because the timeout branch may have removed the last command.
                if (Commands.Count > 0)
                {
                    await BluetoothController.Instance.Send(Commands[0]);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Every queued command enters here. Appending under the lock and then pumping sends the
        /// command at once when the queue was idle; otherwise it waits its turn.
        /// </summary>
        private void Send(BaseBluetoothCommand cmd)
        {
            lock (ObjectSend)
            {
                Commands.Add(cmd);
            }
            senderNext();
        }

        /// <summary>
        /// Handles connection events from BluetoothController. A connect runs SendFirst unless this
        /// session already started it, and a disconnect clears the session flag and marks the model
        /// disconnected; the page is refreshed either way.
        /// </summary>
        private void Instance_OnConeccionState(object sender, bool isConected)
        {
            try
            {
                if (isConected)
                {
                    if (!isSendClave)
                    {
                        SendFirst();
                    }
                }
                else
                {
                    isSendClave = false;
                    ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = Constantes.CONEXION_ESTADO_DESCONECTADO;

                }

                NavigationPageComponent.Current.RefreshData();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Handles every reply from the device. It records the time and command, marks the model
        /// connected and copies the reply's fields into EstadoActual.Datos by command type. For
        /// most types it then saves the state to the server, refreshes the page and advances the
        /// queue. RepuestoCambiado, LeerTablaIntervalos and LeerTablaDisparos return early after
        /// their own ReciveMessage, skipping the save and the Retorno update.
        /// </summary>
        private void Instance_OnReciveData(object sender, BaseBluetoothCommand e)
        {
            try
            {
                // Both dictionaries are filled under the single lock on notificacionTension, so
                // each serial has a false entry before the indexers below read it.
                lock (notificacionTension)
                {
                    if (!notificacionTension.ContainsKey(ModelData.EquipoSeleccionado.NumeroSerie))
                    {
                        notificacionTension.Add(ModelData.EquipoSeleccionado.NumeroSerie, false);
                    }
                    if (!notificacionPuff.ContainsKey(ModelData.EquipoSeleccionado.NumeroSerie))
                    {
                        notificacionPuff.Add(ModelData.EquipoSeleccionado.NumeroSerie, false);
                    }
                }

                ModelData.EquipoSeleccionado.EstadoActual.Fecha = DateTime.Now;
                ModelData.EquipoSeleccionado.EstadoActual.Command = e.Comando;
                // Any reply, even an error, is what lets BluetoothIsConnected return true.
                ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = Constantes.CONEXION_ESTADO_CONECTADO;
                // Each case casts e to its command subclass; a reply of another type throws
                // InvalidCastException, which the catch reports.
                switch (e.Comando)
                {
                    case (ushort)ConstanteBluetooth.ActivarDispenser:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser = ((
                            ActivarDispenserCommand)e).Activar;

                        break;
                    case (ushort)ConstanteBluetooth.ActivarSensorFluejoAire:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoSensorAire = ((
                            ActivarSensorFluejoAireCommand)e).Activar;

                        break;
                    case (ushort)ConstanteBluetooth.ActivarSwitchAerosol:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoSensorSwitch = ((
                            ActivarSwitchAerosolCommand)e).Activar;

                        break;
                    case (ushort)ConstanteBluetooth.ActualizarDiaHora:
                        var ActualizarDiaHora = (ActualizarDiaHoraCommand)e;

                        ModelData.EquipoSeleccionado.EstadoActual.Datos.Dia =
                            ActualizarDiaHora.Dia;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.Hora =
                            ActualizarDiaHora.Hora;

                        // A status read follows so the remaining status fields catch up with the
                        // new day and time.
                        var cmd1 = new LeerStatusGeneralComando();
                        Send(cmd1);

                        break;
                    case (ushort)ConstanteBluetooth.EscribirCalibracionSensorFlujoAire:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.CalibrarSensorFlujo = ((
                            EscribirCalibracionSensorFlujoAireCommand)e).Valor;

                        break;
                    case (ushort)ConstanteBluetooth.EscribirContadorDisparos:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos =
                            ((EscribirContadorDisparosCommand)e).Valor;

                        break;
                    case (ushort)ConstanteBluetooth.EscribirContadorNoDisparos:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparosNoRealizados =
                            ((EscribirContadorNoDisparosCommand)e)
                            .Valor;

                        break;
                    case (ushort)ConstanteBluetooth.EscribirContraseña:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ContraseniaBluetooth =
                            ((EscribirContraseniaBluettothCommand)e).Valor;
                        break;
                    case (ushort)ConstanteBluetooth.EscribirNombreBlutooth:
                        ModelData.EquipoSeleccionado.Nombre =
                            ((EscribirNombreBluetoothCommand)e).Valor;
                        break;
                    case (ushort)ConstanteBluetooth.EscribirTiempoSalida:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.TiempoSalida =
                            ((EscribirTiempoSalidaCommand)e).Valor;

                        break;

                    case (ushort)ConstanteBluetooth.LeerVersionFirmware:
                        ModelData.EquipoSeleccionado.EstadoActual.VersionFirmware =
                            ((ZaldaNex.com.commands.bluetooth.LeerVersionFirmwareCommand)e).Version;

                        // Only the first version reply after ValidarFirmwareVersion is set starts
                        // the update check. The flag is cleared before the call, so later replies,
                        // including the one ValidateUpdateAction itself requests, do not repeat
                        // it.
                        if (BluetoothIsConnected() && ValidarFirmwareVersion)
                        {
                            ValidarFirmwareVersion = false;
                            ValidateUpdateAction();
                        }
                        break;

                    // Queues a status read and advances the queue itself, returning before the
                    // save and refresh at the end of the handler.
                    case (ushort)ConstanteBluetooth.RepuestoCambiado:
                        var LeerStatusGeneral = new ZaldaNex.com.commands.bluetooth.LeerStatusGeneralComando();
                        Send(LeerStatusGeneral);
                        ReciveMessage();
                        return;
                    case (ushort)ConstanteBluetooth.PuffInmediato:
                        break;
                    case (ushort)ConstanteBluetooth.LeerCalibracionSensor:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.CalibrarSensorFlujo =
                            (ushort)((LeerCalibracionSensorComando)e).Calibrar;
                        break;
                    case (ushort)ConstanteBluetooth.IngresarClaveDeBluetooth:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ContraseniaBluetooth =
                            ((LeerContrasenaComando)e).Clave;
                        break;

                    case (ushort)ConstanteBluetooth.LeerStatusGeneral:
                        var leerGeneral = (LeerStatusGeneralComando)e;

                        ModelData.EquipoSeleccionado.EstadoActual.Datos.Alimentacion = leerGeneral.Alimentacion;

                        // When the cached counter is higher than the device's, the device's count
                        // is added to it and the sum is written back to the device; otherwise the
                        // device's value is taken. Example: cached 500 and device 20 give 520 in
                        // the model and 520 sent. The ushort cast wraps sums above 65535, and a
                        // null cached value takes the device's value.
                        if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos > leerGeneral.ContadorDisparos &&
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos != null)
                        {
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos =
                                (ushort)(ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos +
                                leerGeneral.ContadorDisparos);

                            EscribirContadorDisparos((ushort)ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos);
                        }
                        else
                        {
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos =
                                leerGeneral.ContadorDisparos;
                        }

                        // Same merge for ContadorDisparosNoRealizados, written back through
                        // EscribirContadorNoDisparos.
                        if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparosNoRealizados >
                            leerGeneral.ContadorDisparosNoRealizados &&
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.
                            ContadorDisparosNoRealizados != null)
                        {
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.
                                ContadorDisparosNoRealizados =
                                (ushort)(ModelData.EquipoSeleccionado.EstadoActual.Datos.
                                ContadorDisparosNoRealizados +
                                leerGeneral.ContadorDisparosNoRealizados);

                            EscribirContadorNoDisparos((ushort)
                                ModelData.EquipoSeleccionado.EstadoActual.Datos.
                                ContadorDisparosNoRealizados);
                        }
                        else
                        {
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.
                                ContadorDisparosNoRealizados =
                                leerGeneral.ContadorDisparosNoRealizados;
                        }



                        ModelData.EquipoSeleccionado.EstadoActual.Datos.Dia = leerGeneral.Dia;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser =
                            leerGeneral.EstadoDispenser;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoSensorAire =
                            leerGeneral.EstadoSensorAire;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoSensorSwitch =
                            leerGeneral.EstadoSensorSwitch;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.Hora = leerGeneral.Hora;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.LecturaSwitch1 =
                            leerGeneral.LecturaSwitch1;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.Tension = leerGeneral.Tension;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.CalibrasionSensorNTC =
                            leerGeneral.CalibrasionSensorNTC;
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.PresenciadeAerosol =
                            leerGeneral.PresenciadeAerosol;


                        // Raised once per serial, when Alimentacion is 0 and Tension is at or
                        // below 2160. The flag is set before sending, so later status replies skip
                        // it.
                        if (ModelData.EquipoSeleccionado.EstadoActual.Datos.Alimentacion == 0 &&
                            !notificacionTension[ModelData.EquipoSeleccionado.NumeroSerie] &&
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Tension <= 2160)
                        {
                            notificacionTension[ModelData.EquipoSeleccionado.NumeroSerie] = true;
                            ZaldaNex.com.dto.NotificationMessage notificationMessage;
                            notificationMessage = new ZaldaNex.com.dto.NotificationMessage();
                            notificationMessage.id = (ZaldaNex.com.model.ModelData.EquipoSeleccionado.EmpresaId + "-" +
                                ZaldaNex.com.model.ModelData.EquipoSeleccionado.Id);
                            notificationMessage.title =
                                ZaldaNex.com.model.ModelData.EquipoSeleccionado.Nombre;
                            notificationMessage.body = "";
                            notificationMessage.launch_image = "icon_notification_puff.png";
                            notificationMessage.loc_key = "NOTIFICATION_BATTERY_LOW";
                            notificationMessage.loc_args = new string[0];
                            notificationMessage.DataExtra.Add("EquipoId",
                                ZaldaNex.com.model.ModelData.EquipoSeleccionado.Id);
                            notificationMessage.TIPO = "NOTIFICATION_BATTERY_LOW";
                            //Notificacion
                            ZaldaNex.com.manager.ManagerController.Notifications.SendNotification(
                                notificationMessage);
                        }


                        // Raised once per serial when ContadorDisparos exceeds 95 percent of
                        // MaximoDisparos; with MaximoDisparos at 2000, that means any count above
                        // 1900.
                        if (ModelData.EquipoSeleccionado.EstadoActual.Datos.
                            ContadorDisparos > ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos * 0.95
                            && !notificacionPuff[ModelData.EquipoSeleccionado.NumeroSerie])
                        {
                            notificacionPuff[ModelData.EquipoSeleccionado.NumeroSerie] = true;
                            ZaldaNex.com.dto.NotificationMessage notificationMessage;
                            notificationMessage = new ZaldaNex.com.dto.NotificationMessage();
                            notificationMessage.id = (ZaldaNex.com.model.ModelData.EquipoSeleccionado.EmpresaId + "-" +
                                ZaldaNex.com.model.ModelData.EquipoSeleccionado.Id);
                            notificationMessage.title =
                                ZaldaNex.com.model.ModelData.EquipoSeleccionado.Nombre;
                            notificationMessage.body = "";
                            notificationMessage.launch_image = "icon_notification_puff.png";
                            notificationMessage.loc_key = "NOTIFICATION_SHOOT_LOW";
                            notificationMessage.loc_args = new string[0];
                            notificationMessage.DataExtra.Add("EquipoId",
                                ZaldaNex.com.model.ModelData.EquipoSeleccionado.Id);
                            notificationMessage.TIPO = "NOTIFICATION_SHOOT_LOW";
                            //Notificacion
                            ZaldaNex.com.manager.ManagerController.Notifications.SendNotification(
                                notificationMessage);
                        }

                        break;
                    case (ushort)ConstanteBluetooth.LeerTablaIntervalos:
                        var Intervalos = (LeerTablaIntervalosCommand)e;
                        // A cache that is null or lacks seven keys is replaced by seven empty
                        // lists, discarding what it held, before the reply is applied.
                        if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo == null ||
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Keys.Count != 7)
                        {
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo = new Dictionary<string, List<IntervaloDto>>();
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add("0", new List<IntervaloDto>());
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add("1", new List<IntervaloDto>());
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add("2", new List<IntervaloDto>());
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add("3", new List<IntervaloDto>());
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add("4", new List<IntervaloDto>());
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add("5", new List<IntervaloDto>());
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add("6", new List<IntervaloDto>());
                        }

                        // Day 255 carries no table and changes nothing. Any other day d updates
                        // cache key d - 1, so a day outside 1 to 7 finds no key and the throw is
                        // reported by the catch.
                        if (Intervalos.Dia != 255)
                        {

                            var tablaIntInterna = (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo[(Intervalos.Dia - 1).ToString()]);

                            // Slots are read in order, and a frequency of 255 ends the table.
                            // Slots before it overwrite or extend the cached list, and cached
                            // entries past it are cut off. Example: a cached list of three, with
                            // slots 1 and 2 set and slot 3 at 255, keeps its first two entries;
                            // slot 1 at 255 empties the day.
                            if (Intervalos.Intervalo1 != 255)
                            {
                                var inter = new IntervaloDto()
                                {
                                    StartHour = Intervalos.Inicio1,
                                    Frecuency = Intervalos.Intervalo1,
                                    EndHour = Intervalos.Fin1
                                };
                                if (tablaIntInterna.Count >= 1)
                                {
                                    tablaIntInterna[0] = inter;
                                }
                                else
                                {
                                    tablaIntInterna.Add(inter);
                                }

                                if (Intervalos.Intervalo2 != 255)
                                {
                                    var inter2 = new IntervaloDto()
                                    {
                                        StartHour = Intervalos.Inicio2,
                                        Frecuency = Intervalos.Intervalo2,
                                        EndHour = Intervalos.Fin2
                                    };
                                    if (tablaIntInterna.Count >= 2)
                                    {
                                        tablaIntInterna[1] = inter2;
                                    }
                                    else
                                    {
                                        tablaIntInterna.Add(inter2);
                                    }

                                    if (Intervalos.Intervalo3 != 255)
                                    {
                                        var inter3 = new IntervaloDto()
                                        {
                                            StartHour = Intervalos.Inicio3,
                                            Frecuency = Intervalos.Intervalo3,
                                            EndHour = Intervalos.Fin3
                                        };
                                        if (tablaIntInterna.Count >= 3)
                                        {
                                            tablaIntInterna[2] = inter3;
                                        }
                                        else
                                        {
                                            tablaIntInterna.Add(inter3);
                                        }
                                    }
                                    else if (tablaIntInterna.Count > 2)
                                    {
                                        tablaIntInterna = new List<IntervaloDto>() { tablaIntInterna[0], tablaIntInterna[1] };
                                    }
                                }
                                else
                                if (tablaIntInterna.Count > 1)
                                {
                                    tablaIntInterna = new List<IntervaloDto>() { tablaIntInterna[0] };
                                }
                            }
                            else
                            {
                                tablaIntInterna = new List<IntervaloDto>();
                            }

                            // The rebuilt list is stored back, since the truncating branches
                            // create new lists, and the day is saved to the server under its
                            // 0-based index.
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo[(Intervalos.Dia - 1).ToString()] = tablaIntInterna;

                            //guardar en servidor
                            ZaldaNex.com.manager.ManagerController.Http.GuardarScheduleIntervalo(
                                ZaldaNex.com.model.ModelData.EquipoSeleccionado,
                                (Intervalos.Dia - 1),
                                ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo[(Intervalos.Dia - 1).ToString()]);
                        }

                        // Advances the queue and requests a debounced refresh, returning before
                        // the state save at the end of the handler.
                        ReciveMessage();
                        RefreshDataView();
                        return;
                    case (ushort)ConstanteBluetooth.LeerTablaDisparos:
                        // Each reply carries eight values for one Tramo of a day, and they land at
                        // Tramo * 8 to Tramo * 8 + 7 in a 256-slot array; Tramo 3, for example,
                        // fills 24 to 31. The day's array is created on first use, and Dia is
                        // 1-based as in the interval tables.
                        var ts = (LeerTablaDisparosCommand)e;

                        if (ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule == null ||
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule.Length != 7)
                        {
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule = new ushort[7][];
                        }

                        for (var i = 0; i < 8; i++)
                        {
                            if (ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule[ts.Dia - 1] == null)
                            {
                                ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule[ts.Dia - 1] = new ushort[256];
                            }

                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule[ts.Dia - 1][ts.Tramo * 8 + i] = ts.Tabla[i];
                        }

                        ReciveMessage();
                        RefreshDataView();
                        return;
                    case (ushort)ConstanteBluetooth.LeerTiempoSalidaOn:
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.TiempoSalida = ((
                            LeerTiempoSalidaOnComando)e).Tiempo;

                        break;
                    case (ushort)ConstanteBluetooth.OkRespuesta:
                        Retorno = true;
                        break;
                    // CRC errors only feed cantidadCRCError, whose comment gives when the firmware
                    // check runs.
                    case (ushort)ConstanteBluetooth.CRCError:


                        if (cantidadCRCError > 2)
                        {
                            ValidateUpdateAction();
                            cantidadCRCError = 0;
                        }


                        cantidadCRCError++;

                        break;
                    // Every error code is kept in LastError, which SetNameDeviceBT checks, and a
                    // status read is queued so the model shows the device's state after the
                    // failure.
                    case (ushort)ConstanteBluetooth.ErrorRespuesta:
                    case (ushort)ConstanteBluetooth.Error0:
                    case (ushort)ConstanteBluetooth.Error1:
                    case (ushort)ConstanteBluetooth.Error2:
                    case (ushort)ConstanteBluetooth.Error3:
                    case (ushort)ConstanteBluetooth.Error4:
                    case (ushort)ConstanteBluetooth.Error5:
                    case (ushort)ConstanteBluetooth.Error6:
                    case (ushort)ConstanteBluetooth.Error7:
                    case (ushort)ConstanteBluetooth.Error8:
                    case (ushort)ConstanteBluetooth.Error9:
                        LastError = (e.Comando);

                        var cmdPlease = new LeerStatusGeneralComando();
                        Send(cmdPlease);
                        break;
                    default:
                        break;
                }

                if (!Retorno.HasValue)
                {
                    Retorno = false;
                }

                // Every reply that reaches this point sends the whole state to the server and
                // refreshes the page.
                ManagerController.Http.GuardarEstado(ModelData.EquipoSeleccionado);

                NavigationPageComponent.Current.RefreshData();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // This runs after the catch too, so a reply that failed to apply still advances the
            // queue.
            ReciveMessage();
        }

        /// <summary>
        /// Set while a refresh is pending; it is set under RefreshViewLock and cleared by the
        /// delayed task.
        /// </summary>
        bool RefreshViewExecute = false;
        private object RefreshViewLock = new object();

        /// <summary>
        /// Coalesces page refreshes. The first call schedules one refresh two seconds later, and
        /// calls during those two seconds are ignored, so seven table replies arriving within that
        /// window cause a single refresh. The flag is cleared just before refreshing, so a reply
        /// after that point schedules another.
        /// </summary>
        private void RefreshDataView()
        {
            lock (RefreshViewLock)
            {
                if (RefreshViewExecute)
                    return;

                RefreshViewExecute = true;
            }

            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(2000);
                RefreshViewExecute = false;
                NavigationPageComponent.Current.RefreshData();
            });
        }

        /// <summary>
        /// Called once per handled reply. It removes the queue head, whichever command the reply
        /// answers, clears sending and pumps the next command; on an empty queue only the flag is
        /// reset and nothing is sent.
        /// </summary>
        private void ReciveMessage()
        {
            try
            {
                lock (ObjectSend)
                {
                    if (Commands.Count > 0)
                    {
                        Commands.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            sending = false;
            senderNext();
        }

        /// <summary>
        /// Lock that senderNext, Send, ReciveMessage and BluetoothSendCambiarRepuesto take around
        /// their changes to Commands.
        /// </summary>
        private object ObjectSend = new object();

        #endregion

        #region Web request info

        /// <summary>
        /// Latest firmware the server lists for PRODUCTO_BLUETOOTH, or null when the request
        /// reports an error.
        /// </summary>
        public async Task<IOT_FirmwareDto> GetFirmwareVersionWeb()
        {
            ReturnData datafirmware = await ManagerController.Http.GetFirmwareVersion(ZaldaNex.com.constantes.Constantes.PRODUCTO_BLUETOOTH);

            if (!datafirmware.isError)
            {
                return (IOT_FirmwareDto)datafirmware.data;
            }
            return null;
        }

        /// <summary>
        /// Keeps the flag in ModelData and stores it as a string property on the first account
        /// saved under the app's service key, adding the property when absent and overwriting it
        /// otherwise.
        /// </summary>
        public async void SaveNotWarningEyes(bool notWarningEyes)
        {
            ZaldaNex.com.model.ModelData.NotWarningEyes = notWarningEyes;
            var account = (await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex")).FirstOrDefault();
            if (account.Properties.ContainsKey("NotWarningEyes"))
            {
                account.Properties["NotWarningEyes"] = notWarningEyes.ToString();
            }
            else
            {
                account.Properties.Add("NotWarningEyes", notWarningEyes.ToString());
            }
            await SecureStorageAccountStore.SaveAsync(account, "com.gq.zaldanex");
        }
        #endregion

        #region firmware

        /// <summary>
        /// Checks for a firmware update on a background task. When the server returns a version, it
        /// asks the device for its version and compares right away. LeerVersionFirmware is async
        /// void and not awaited, so the comparison uses the version already in the model. Any
        /// difference, including a null version on the device side, shows the update dialog.
        /// </summary>
        public void ValidateUpdateAction()
        {
            Task.Factory.StartNew(async () =>
            {
                var firmwareInternet = await Instance.GetFirmwareVersionWeb();

                if (firmwareInternet != null)
                {
                    Instance.LeerVersionFirmware();

                    var FirmwareEquipo = ModelData.EquipoSeleccionado?.EstadoActual?.VersionFirmware;
                    if (FirmwareEquipo != firmwareInternet.Version)
                    {
                        NavigationPageComponent.Instance.ShowDialogUpdateFirmware(firmwareInternet);
                    }
                }
            });
        }

        /// <summary>
        /// Code of the last error reply handled. SetNameDeviceBT resets it to 0 before waiting and
        /// reads it afterwards.
        /// </summary>
        public ushort LastError
        {
            get;
            private set;
        }
        #endregion
    }
}
