/*
 * Pairs a Wi-Fi device from the phone. The phone joins the device's own access point and opens a
 * socket to it. Through a chain of acknowledged commands it writes the home network SSID, the
 * password, two server endpoints and a mode. It then polls the HTTP service until the device
 * reports in, and registers the device to the client. PairDevice runs these steps in order and
 * waits on shared status fields (SendDataComplete, ChequearConexionServerState, isCancel) that
 * socket handlers and background tasks set, while Estado and Step record progress and UpdateView
 * refreshes the current page after most changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNex.com.commands.wifi;
using ZaldaNex.com.component;
using ZaldaNex.com.httpService;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.socket;
using ZaldaNex.com.utils;
using ZaldaNex.gq.wifi;
using Microsoft.AppCenter.Crashes;
namespace ZaldaNex.com.controller
{
    /// <summary>
    /// Used as a singleton through Instance; all pairing state lives in its fields, so a later
    /// pairing starts from the socket, counters and flags left by the earlier one.
    /// </summary>
    public class WifiPairController
    {

        public WifiPairController()
        {
        }

        /// <summary>
        /// Created once by the static constructor; the public constructor does not stop other
        /// instances from being made, and those would not share this one's state.
        /// </summary>
        public static WifiPairController Instance { get; private set; }

        static WifiPairController()
        {
            Instance = new WifiPairController();
        }

        /// <summary>
        /// Filled by ScanWifi and FindDevices from the Wi-Fi manager's list; both clear it before
        /// scanning, so it holds only the latest scan.
        /// </summary>
        public ObservableCollection<WifiItems> Wifis { get; set; } = new ObservableCollection<WifiItems>();
        /// <summary>
        /// Progress shown to the view. ChequeandoConexionServer also works as a switch: once it is
        /// set, Socket_OnState and Socket_OnRecive ignore every socket event.
        /// </summary>
        public EstadoConfiguracion Estado = EstadoConfiguracion.Wait;
        /// <summary>
        /// Count of socket drops seen by Socket_OnState; the fourth drop puts it back to zero and
        /// is otherwise ignored.
        /// </summary>
        public int conectionFaulds { get; set; } = 0;
        /// <summary>
        /// Result of the settings chain: 0 while it runs, 1 once the mode command has been sent and
        /// 5 seconds have passed, 2 on a send failure or socket drop. SendCredentials resets it to
        /// 0, and PairDevice waits while it stays 0.
        /// </summary>
        public int SendDataComplete { get; private set; } = 0;
        /// <summary>
        /// Set to Step1 when the Wi-Fi step starts and back to None when the Wi-Fi or socket step
        /// fails.
        /// </summary>
        public Steps Step = Steps.None;
        /// <summary>
        /// Highest retry number for ChequearConexionServer; attempts are numbered from 0, so 30
        /// allows up to 31 server checks.
        /// </summary>
        private int MaxIntentos = 30;
        /// <summary>
        /// Does nothing when location is off, leaving the list as it was. Otherwise it clears the
        /// list and copies the manager's whole network list into it when the scan callback runs;
        /// the method returns before the scan ends.
        /// </summary>
        public async void ScanWifi()
        {
            if (await Geolocator.IsGeolocationEnabled())
            {
                Wifis.Clear();
                ManagerController.WiFi.Find((action, result) =>
                {
                    foreach (var wifi in ManagerController.WiFi.Wifis)
                    {
                        Wifis.Add(wifi);
                    }
                });
            }
        }

        /// <summary>
        /// Joins the device's access point unless the phone is already on it, then polls the
        /// connected SSID every 5 seconds. The connect request is repeated at poll 5 and at poll
        /// maxIntentos/2, and polling stops after maxIntentos polls. With the default 15, retries
        /// happen at polls 5 and 7 (15/2 is 7 in integer division), and it gives up after about 75
        /// seconds. On failure it resets Step and shows a dialog.
        /// </summary>
        public async Task<bool> ConectarWifi(int maxIntentos = 15)
        {
            Step = Steps.Step1;
            bool Complete = false;
            try
            {
                bool ChequearWifi = true;
                if (ManagerController.WiFi.SSIDConected() != "ZaldaNex")
                {
                    ManagerController.WiFi.Connect("ZaldaNex", "123456789");
                    int count = 0;
                    while (ChequearWifi)
                    {
                        if (ManagerController.WiFi.SSIDConected() == "ZaldaNex")
                        {
                            Complete = true;
                            ChequearWifi = false;
                            break;
                        }
                        // The SSID is checked right after the connect request, before the first
                        // wait, so a phone that joins at once is seen without delay.
                        await Task.Delay(5000);
                        count++;

                        if (count == 5)
                        {
                            ManagerController.WiFi.Connect("ZaldaNex", "123456789");
                        }

                        // If maxIntentos/2 is also 5, as with 10 or 11, both conditions hit the
                        // same poll and the connect request is sent twice in a row.
                        if (count == maxIntentos/2)
                        {
                            ManagerController.WiFi.Connect("ZaldaNex", "123456789");
                        }

                        // Uses >= so a maxIntentos of 0 or less still ends the loop after the
                        // first wait.
                        if (count >= maxIntentos)
                        {
                            ChequearWifi = false;
                        }

                        UpdateView();
                    }
                }
                else
                {
                    Complete = true;
                }

            }
            catch (Exception e)
            {
                // An exception from the Wi-Fi manager is logged and counts as a failed connection,
                // because Complete is only set to true just before leaving the try block.
                Crashes.TrackError(e);
            }
            UpdateView();
            if (!Complete)
            {
                Step = Steps.None;
                NavigationPageComponent.Instance.ShowDialog4F();
            }
            return Complete;
        }

        private bool IsChequeando = false;
        /// <summary>
        /// Outcome for PairDevice to poll: 0 while checking, 1 when the device is online and
        /// registered, 2 when the retries run out, the window is left or an exception is caught.
        /// </summary>
        private int ChequearConexionServerState = 0;
        private Object ChequearConexionServerLock = new object();
        /// <summary>
        /// Asks the HTTP service whether the device with the paired product id and serial is
        /// online. If it is, the method registers the device to the client with the time zone and
        /// an optional position, then loads the device's record. Each failed attempt schedules a
        /// new call with intentos + 1 on a background task instead of looping, so the state stays 0
        /// through retries. Every attempt waits 2.5 seconds before asking, so with MaxIntentos at
        /// 30 the checks take at least about 77 seconds before failing.
        /// </summary>
        private async void ChequearConexionServer(int intentos = 0)
        {
            try
            {
                // Leaving the window ends the check with state 2, so PairDevice stops waiting.
                if (NavigationPageComponent.Instance.ExitWindows)
                {
                    ChequearConexionServerState = 2;
                    return;
                }

                // The lock keeps concurrent retries from running two server checks at once.
                // IsChequeando is cleared whenever a check ends, so a later pairing can check
                // again.
                lock (ChequearConexionServerLock)
                {
                    if (IsChequeando)
                    {
                        return;
                    }

                    IsChequeando = true;
                }
                // Each retry sets the state back to 0 here, so PairDevice keeps waiting until some
                // attempt reaches 1 or 2.
                ChequearConexionServerState = 0;
                Estado = EstadoConfiguracion.ChequeandoConexionServer;
                await Task.Delay(2500);
                // The window can be closed during the wait or during the request, so the exit
                // check is repeated after each await.
                if (NavigationPageComponent.Instance.ExitWindows)
                {
                    IsChequeando = false;
                    ChequearConexionServerState = 2;
                    return;
                }
                var rd = await ManagerController.Http.IsDeviceConected(ModelData.Emaprejamiento_Device_IdentificacionProducto, ModelData.Emaprejamiento_Device_NumeroSerie);

                if (NavigationPageComponent.Instance.ExitWindows)
                {
                    IsChequeando = false;
                    ChequearConexionServerState = 2;
                    return;
                }

                // When isError is false, data is expected to hold a bool; the device counts as
                // online only when it is true.
                if (!rd.isError && (bool)rd.data)
                {
                    var requestVinculacion = new RegistrarDevice();
                    requestVinculacion.IdentificacionCliente = ModelData.Emaprejamiento_Device_IdentificacionCliente;
                    requestVinculacion.IdentificacionProducto = ModelData.Emaprejamiento_Device_IdentificacionProducto;
                    requestVinculacion.NumeroSerie = ModelData.Emaprejamiento_Device_NumeroSerie;
                    // The local zone's display name is sent, not its id.
                    requestVinculacion.TimeZone = TimeZoneInfo.Local.DisplayName;
                    // A position is sent only if CheckWifi, started just before this check, has
                    // stored one by now.
                    if (ModelData.GPSPosition != null)
                    {
                        requestVinculacion.Lat = ModelData.GPSPosition.Latitude;
                        requestVinculacion.Lon = ModelData.GPSPosition.Longitude;
                    }
                    // A failed registration falls through to the retry path below, so the next
                    // attempt checks the online state again before registering.
                    rd = await ManagerController.Http.VincularDevice(requestVinculacion);
                    if (!rd.isError)
                    {
                        rd = await ManagerController.Http.GetDevice(new dto.IOT_EquipoDto()
                        {
                            IdentificacionCliente = ModelData.Emaprejamiento_Device_IdentificacionCliente,
                            IdentificacionProducto = ModelData.Emaprejamiento_Device_IdentificacionProducto,
                            NumeroSerie = ModelData.Emaprejamiento_Device_NumeroSerie
                        });
                        // A failed record load still ends in state 1; EquipoSeleccionado then
                        // keeps whatever value it had before.
                        if (!rd.isError)
                        {
                            ModelData.EquipoSeleccionado = (dto.IOT_EquipoDto)rd.data;
                        }
                        ChequearConexionServerState = 1;
                        IsChequeando = false;
                        return;
                    }
                    
                }

                IsChequeando = false;
                // With intentos starting at 0, the call numbered 30 is the last one; it sets 2
                // instead of scheduling another.
                if (intentos >= MaxIntentos)
                {
                    ChequearConexionServerState = 2;// no se pudo conectar.
                }
                else
                {
                    if (NavigationPageComponent.Instance.ExitWindows)
                    {
                        ChequearConexionServerState = 2;
                        return;
                    }
                    // The retry runs on a pool thread and is not awaited; IsChequeando was cleared
                    // above, so the new call can pass the lock.
                    Task.Factory.StartNew(() =>
                    {
                        ChequearConexionServer(intentos + 1);
                    });
                }

                

            }
            catch (Exception e)
            {
                // Any exception ends the check at once with state 2, and no retry is scheduled.
                Crashes.TrackError(e);
                ChequearConexionServerState = 2;
            }
        }
        /// <summary>
        /// Connection to the device on its access point. ConectarSocket replaces it when it is not
        /// connected, and Socket_OnState sets it to null after a drop.
        /// </summary>
        public SocketClient socket = null;
        /// <summary>
        /// Result of ConectarSocket. Conecting is also what comes back when the wait is cancelled
        /// before the device answers.
        /// </summary>
        public enum ConexionStatus
        {
            Conecting,
            Conected,
            Disconected,
            NoSerialNamber,
        }

        /// <summary>
        /// Reuses the socket if it is already connected. Otherwise it discards the socket, builds a
        /// new one with temporary handlers and connects on a background task, then polls status
        /// every second until a handler changes it or the pairing is cancelled. A PING, or a
        /// serial-number report with a non-zero serial, gives Conected and removes the temporary
        /// handlers. A drop sets Disconected 3 seconds later. Any result other than Conected resets
        /// Step to None.
        /// </summary>
        public async Task<ConexionStatus> ConectarSocket()
        {
            var status = ConexionStatus.Conecting;
            if (socket == null ||
                socket.State != gq.socket.StateConnection.Connected)
            {
                if (!isCancel)
                {

                    if (socket != null)
                    {
                        socket.Desconectar();
                        socket = null;
                    }
                    socket = new SocketClient();

                    // These handlers write the local status variable that the wait loop below
                    // reads; the lambdas and the loop share it through closure capture.
                    socket.OnRecive += async (List<BaseCommand> comandos) =>
                    {
                        foreach (var cmd in comandos)
                        {
                            switch (cmd.Comando)
                            {
                                // A SOCKET command only reaches the shared break and leaves status
                                // unchanged.
                                case ComandosIds.SOCKET:
                                case ComandosIds.PING:
                                    {
                                        if (cmd.Comando == ComandosIds.PING)
                                        {
                                            socket.RemoveEvents();
                                            status = ConexionStatus.Conected;
                                        }
                                        break;
                                    }
                                case ComandosIds.ESCRITURANUMEROSERIE:
                                    {
                                        ModelData.Emaprejamiento_Device_IdentificacionCliente = cmd.IdentificacionCliente;
                                        ModelData.Emaprejamiento_Device_IdentificacionProducto = cmd.IdentificacionProducto;
                                        ModelData.Emaprejamiento_Device_NumeroSerie = cmd.NumeroSerie;
                                        // A serial number of zero means the device has none. One
                                        // is taken from the pool and written to the device. The
                                        // reply then comes back through ESCRITURAWIFI or LECTURA
                                        // commands rather than this handler, so the lambda returns
                                        // without setting status. The caller keeps waiting
                                        // until the socket drops or a PING arrives.
                                        if (cmd.NumeroSerie == 0)
                                        {
                                            if (await NumberSeriesController.Instance.ObtenerNumerosSeries(cmd.IdentificacionProducto))
                                            {
                                                var n = await NumberSeriesController.Instance.GetAndRemoveNumber(cmd.IdentificacionProducto);
                                                if (n.HasValue)
                                                {
                                                    socket.Send(new EscrituraNumeroSerie()
                                                    {
                                                        IdentificacionCliente = ModelData.Emaprejamiento_Device_IdentificacionCliente,
                                                        IdentificacionProducto = ModelData.Emaprejamiento_Device_IdentificacionProducto,
                                                        NumeroSerie = ModelData.Emaprejamiento_Device_NumeroSerie,
                                                        NumeroSerieChange = n.Value,
                                                    });
                                                    ModelData.Emaprejamiento_Device_NumeroSerie = n.Value;
                                                    await Task.Delay(2000);
                                                    socket.Send(new LecturaSTA_Password()
                                                    {
                                                        IdentificacionCliente = ModelData.Emaprejamiento_Device_IdentificacionCliente,
                                                        IdentificacionProducto = ModelData.Emaprejamiento_Device_IdentificacionProducto,
                                                        NumeroSerie = ModelData.Emaprejamiento_Device_NumeroSerie,
                                                    });
                                                    return;
                                                }
                                            }
                                            // Reached when no serial could be fetched for the
                                            // product or none was left; the socket is closed and
                                            // the caller gets NoSerialNamber.
                                            socket.Desconectar();
                                            status = ConexionStatus.NoSerialNamber;
                                        }
                                        else
                                        {
                                            socket.RemoveEvents();
                                            status = ConexionStatus.Conected;
                                        }
                                        break;
                                    }
                            }
                        }
                        UpdateView();
                    };

                    // A drop does not end the wait at once: status becomes Disconected only after
                    // 3 seconds, and the socket is then closed.
                    socket.OnState += (connected) =>
                    {
                        if (!connected)
                        {
                            Task.Factory.StartNew(async () =>
                            {
                                await Task.Delay(3000);
                                status = ConexionStatus.Disconected;
                                socket.RemoveEvents();
                                socket.Desconectar();
                            });
                        }

                        UpdateView();

                    };

                    // Connects on a pool thread so the polling loop below starts at once; a cancel
                    // that comes before the task runs skips the connect.
                    Task.Factory.StartNew(() =>
                    {
                        if (!isCancel)
                        {
                            socket.Conectar("192.168.4.1", 1001, true);
                        }
                    });


                    // There is no time limit here; the loop ends only through a handler or
                    // CancelPair.
                    while (status == ConexionStatus.Conecting && !isCancel)
                    {
                        await Task.Delay(1000);
                    }

                }
                else
                {
                    status = ConexionStatus.Disconected;
                }
            }
            else
            {
                // Already connected: no new socket is made and no handlers are added.
                status = isCancel ? ConexionStatus.Disconected : ConexionStatus.Conected;
            }
            if (status != ConexionStatus.Conected)
            {
                Step = Steps.None;
            }
            UpdateView();
            return status;
            
        }

        /// <summary>
        /// Only raises the flag. Each wait loop in ConectarSocket and PairDevice checks it on its
        /// next pass, so the stop takes up to one poll interval (1 or 4 seconds); ConectarWifi does
        /// not read it.
        /// </summary>
        public void CancelPair()
        {
            isCancel = true;
        }

        /// <summary>
        /// Runs the full pairing in order: join the device's access point, open the socket, write
        /// the settings, then wait for the server to see the device. Each step runs only if the one
        /// before it succeeded. A failure, or a cancel seen by a wait loop, leaves Estado at Error
        /// and returns false. The result is true only when the server check reports 1.
        /// </summary>
        public async Task<bool> PairDevice()
        {
            // Clears a cancel left over from an earlier run so this pairing starts uncancelled.
            isCancel = false;
            Estado = EstadoConfiguracion.Wait;
            bool Complete = false;
            UpdateView();

            if (await ConectarWifi())
            {
                UpdateView();
                if (await ConectarSocket() == ConexionStatus.Conected && !isCancel)
                {
                    UpdateView();
                    
                    // These handlers drive the settings chain. They are attached only after
                    // ConectarSocket has removed its own handlers; a reused socket still holds
                    // them from the earlier attempt, so they are taken off first.
                    socket.OnRecive -= Socket_OnRecive;
                    socket.OnState -= Socket_OnState;
                    socket.OnRecive += Socket_OnRecive;
                    socket.OnState += Socket_OnState;
                    SendCredentials();

                    // Polls every second; SendDataComplete leaves 0 only when Socket_OnRecive
                    // finishes the chain (1) or a send or drop fails (2).
                    while (SendDataComplete == 0 && !isCancel)
                    {
                        UpdateView();
                        await Task.Delay(1000);
                    }

                    if (SendDataComplete == 1 && !isCancel)
                    {
                        //Success
                        
                        CheckWifi();
                        // CheckWifi is async void and starts right before this, so the position
                        // may arrive while the server check is already running.
                        ChequearConexionServer();
                        // Polls every 4 seconds; each server attempt takes at least 2.5 seconds.
                        while (ChequearConexionServerState == 0 && !isCancel)
                        {
                            UpdateView();
                            await Task.Delay(4000);
                        }

                        if (ChequearConexionServerState == 1 && !isCancel)
                        {
                            Complete = true;

                        }
                        else
                        {
                            Estado = EstadoConfiguracion.Error;
                        }
                    }
                    else
                    {
                        Estado = EstadoConfiguracion.Error;
                    }
                }
                else
                {
                    Estado = EstadoConfiguracion.Error;
                }
            }
            else
            {
                Estado = EstadoConfiguracion.Error;
            }
            UpdateView();
            // Cleared again so a later pairing or socket connection is not stopped by this run's
            // cancel.
            isCancel = false;
            return Complete;
        }

        /// <summary>
        /// Starts the settings chain by sending the home network SSID after 500 ms on a background
        /// task. The device's acknowledgement comes back through Socket_OnRecive, which sends the
        /// next setting.
        /// </summary>
        private void SendCredentials()
        {
            // Must be reset before the send, because PairDevice waits only while this is 0.
            SendDataComplete = 0;
            try
            {
                Estado = EstadoConfiguracion.EnviandoDatos;
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        await Task.Delay(500);
                        var command = new EscrituraSTA_SSID()
                        {
                            IdentificacionCliente = ModelData.Emaprejamiento_Device_IdentificacionCliente,
                            IdentificacionProducto = ModelData.Emaprejamiento_Device_IdentificacionProducto,
                            NumeroSerie = ModelData.Emaprejamiento_Device_NumeroSerie,
                            SSID = ModelData.Emaprejamiento_WIFI_SSID
                        };
                        socket.Send(command);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        // A send failure sets 2, which ends PairDevice's wait as a failure.
                        SendDataComplete = 2;
                    }
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                SendDataComplete = 2;
            }
        }

        /// <summary>
        /// Values shown to the view; ChequeandoConexionServer also stops the socket handlers from
        /// reacting.
        /// </summary>
        public enum EstadoConfiguracion
        {
            Wait,
            Conectando,
            Conectado,
            Desconectado,
            Error,
            EnviandoDatos,
            ChequeandoConexionServer
        }



        /// <summary>
        /// Handles socket state changes during the settings chain. On a drop it marks Desconectado.
        /// Then, on a background task, it closes and forgets the socket, and 2 seconds later it
        /// sets SendDataComplete to 2 so PairDevice stops waiting. Events are ignored once the
        /// window is closed or the server check has begun, so drops after the mode command do not
        /// fail the pairing.
        /// </summary>
        private void Socket_OnState(bool connected)
        {

            try
            {
                if (NavigationPageComponent.Instance.ExitWindows)
                {
                    return;
                }

                if (Estado == EstadoConfiguracion.ChequeandoConexionServer)
                {
                    return;
                }

                if (connected == false)
                {
                    conectionFaulds++;
                    // Drops 1 to 3 each fail the chain; the fourth resets the count to 0 and is
                    // ignored, and the cycle starts again with the fifth.
                    if (conectionFaulds > 3)
                    {
                        conectionFaulds = 0;
                        return;
                    }
                    Estado = EstadoConfiguracion.Desconectado;
                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            socket.Desconectar();
                            // Clearing the field makes the next ConectarSocket build a fresh
                            // socket.
                            socket = null;
                            await Task.Delay(2000);
                            SendDataComplete = 2;
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                            SendDataComplete = 2;
                        }
                    });
                }
                else
                {
                    Estado = EstadoConfiguracion.Conectado;
                }
            }
            catch (Exception e)
            {

                Crashes.TrackError(e);
                SendDataComplete = 2;
            }



        }

        /// <summary>
        /// Runs the settings chain. Each acknowledgement from the device triggers the next write
        /// 500 ms later on a background task, in this order: SSID, password, first server endpoint,
        /// second server endpoint, mode 1. The ids in each reply are copied into the next command.
        /// Events are ignored once the window is closed or once the mode command is under way.
        /// </summary>
        private void Socket_OnRecive(List<BaseCommand> msg)
        {
            BaseCommand command = null;
            try
            {
                if (NavigationPageComponent.Instance.ExitWindows)
                {
                    return;
                }

                if (Estado == EstadoConfiguracion.ChequeandoConexionServer)
                {
                    return;
                }

                foreach (var cmd in msg)
                {
                    switch (cmd.Comando)
                    {
                        case ComandosIds.ESCRITURANOMBREPRODUCTO: // No hace falta.
                        {
                            break;
                        }
                        // A product-name read reply also starts the chain at the SSID write.
                        case ComandosIds.LECTURANOMBREPRODUCTO:
                        {
                            Estado = EstadoConfiguracion.EnviandoDatos;
                            Task.Factory.StartNew(async () => {
                                await Task.Delay(500);
                                command = new EscrituraSTA_SSID()
                                {
                                    IdentificacionCliente = cmd.IdentificacionCliente,
                                    IdentificacionProducto = cmd.IdentificacionProducto,
                                    NumeroSerie = cmd.NumeroSerie,
                                    SSID = ModelData.Emaprejamiento_WIFI_SSID
                                };
                                socket.Send(command);
                            });
                            break;
                        }
                        case ComandosIds.ESCRITURAWIFI_SSID:
                        {
                            Estado = EstadoConfiguracion.EnviandoDatos;
                            Task.Factory.StartNew(async () => {
                                await Task.Delay(500);
                                command = new EscrituraSTA_Password()
                                {
                                    IdentificacionCliente = cmd.IdentificacionCliente,
                                    IdentificacionProducto = cmd.IdentificacionProducto,
                                    NumeroSerie = cmd.NumeroSerie,
                                    Password = ModelData.Emaprejamiento_WIFI_PASSWORD
                                };
                                socket.Send(command);
                            });
                            break;
                        }
                        case ComandosIds.ESCRITURAWIFI_PASSWORD:
                        {
                            Estado = EstadoConfiguracion.EnviandoDatos;
                            Task.Factory.StartNew(async () =>
                            {
                                await Task.Delay(500);
                                // The host:port string is split on the colon; the first part is
                                // the host, and the second is parsed as a ushort port, which
                                // throws if it is not a number from 0 to 65535.
                                var urlPort = "server.example:15000".Split(':');
                                command = new EscrituraURL_1()
                                {
                                    IdentificacionCliente = cmd.IdentificacionCliente,
                                    IdentificacionProducto = cmd.IdentificacionProducto,
                                    NumeroSerie = cmd.NumeroSerie,
                                    URL = urlPort[0],
                                    Port = ushort.Parse(urlPort[1])
                                };
                                socket.Send(command);
                            });
                            break;
                        }
                        case ComandosIds.ESCRITURAURL_1:
                        {
                            Estado = EstadoConfiguracion.EnviandoDatos;
                            Task.Factory.StartNew(async () =>
                            {
                                await Task.Delay(500);
                                // Same string as for the first endpoint, so both endpoints get the
                                // same host and port.
                                var urlPort = "server.example:15000".Split(':');
                                command = new EscrituraURL_2()
                                {
                                    IdentificacionCliente = cmd.IdentificacionCliente,
                                    IdentificacionProducto = cmd.IdentificacionProducto,
                                    NumeroSerie = cmd.NumeroSerie,
                                    URL = urlPort[0],
                                    Port = ushort.Parse(urlPort[1])
                                };
                                socket.Send(command);
                            });
                            break;
                        }
                        // Reply to the second endpoint write; the chain ends with the mode
                        // command.
                        case ComandosIds.ESCRITURAURL_2:
                        {
                            Estado = EstadoConfiguracion.EnviandoDatos;
                            Task.Factory.StartNew(async () =>
                            {
                                await Task.Delay(500);
                                // se completo todo el proceso.

                                command = new EscrituraModo()
                                {
                                    IdentificacionCliente = cmd.IdentificacionCliente,
                                    IdentificacionProducto = cmd.IdentificacionProducto,
                                    NumeroSerie = cmd.NumeroSerie,
                                    Modo = 1,
                                };
                                // Set before sending so that both handlers ignore every socket
                                // event from here on.
                                Estado = EstadoConfiguracion.ChequeandoConexionServer;
                                socket.Send(command);
                                await Task.Delay(5000);
                                // PairDevice moves on to the server check only after this, 5
                                // seconds after the mode command is sent.
                                SendDataComplete = 1;
                            });
                            break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                SendDataComplete = 2;

            }
            UpdateView();

        }


        /// <summary>
        /// Refreshes the current page; failures are logged and swallowed so a refresh error does
        /// not interrupt pairing.
        /// </summary>
        private void UpdateView()
        {
            try
            {
                NavigationPageComponent.Current.RefreshData();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return;
            }
        }

        /// <summary>
        /// Stores the current GPS position in ModelData.GPSPosition when location is on, for use in
        /// the registration request; otherwise it shows a dialog whose callback opens the location
        /// settings.
        /// </summary>
        public async void CheckWifi()
        {
            if (await Geolocator.IsGeolocationEnabled())
            {
                ModelData.GPSPosition = await Geolocator.GetPosition(10);
            }
            else
            {
                NavigationPageComponent.Instance.ShowDialog4E((result) =>
                {
                    Geolocator.OpenSettings();
                });
            }
        }







        /// <summary>
        /// Outcome of FindDevices; Device is set only when the state is OK.
        /// </summary>
        public class ResultScan
        {
            public ScanState ScanState { get; set; } = ScanState.None;
            public WifiItems Device { get; set; }
        }



        /// <summary>
        /// OK means exactly one device network was found, MoreOne means several, None means none.
        /// </summary>
        public enum ScanState
        {
            OK,
            MoreOne,
            None
        }

        public enum Steps
        {
            None,
            Step1,
            Step2,
            Step3
        }

        /// <summary>
        /// Starts a scan, waits a fixed 30 seconds, then counts networks whose SSID matches the
        /// device network's name, ignoring case. One match gives OK with that network, more than
        /// one gives MoreOne with no device, and none gives None. The scan callback copies the list
        /// into Wifis, so only networks reported within the 30 seconds are counted.
        /// </summary>
        public async Task<ResultScan> FindDevices()
        {
            ResultScan resultScan = new ResultScan();

            var timespane = TimeSpan.FromSeconds(30);
            Wifis.Clear();
            ManagerController.WiFi.Find((action, result) =>
            {
                foreach (var wifi in ManagerController.WiFi.Wifis)
                {
                    Wifis.Add(wifi);
                }
            });

            await Task.Delay(timespane);


            List<WifiItems> Found = Wifis.Where(x => x.SSID.ToLower().Equals("zaldanex")).ToList();
            if (Found.Count == 1)
            {
                resultScan.ScanState = ScanState.OK;
                resultScan.Device = Found[0];
            }
            else if (Found.Count > 1)
            {
                resultScan.ScanState = ScanState.MoreOne;
            }
            else
            {
                resultScan.ScanState = ScanState.None;
            }

            return resultScan;

        }

        #region CANCEL
        /// <summary>
        /// Set by CancelPair and read by the wait loops; PairDevice clears it at its start and end.
        /// </summary>
        private bool isCancel = false;
        #endregion
    }
}
