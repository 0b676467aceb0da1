/*
 * Runs a firmware update of one Bluetooth device as a state machine kept in the singleton's State
 * property. UpdateFirmware(Guid) polls once a second. It either reuses the connected device or
 * scans for it, then drives reconnects and resends on timeouts. Connection events and device
 * replies reach Instance_OnConeccionState and Instance_OnReciveData, which move the state on:
 * password and bootloader commands, a reconnect, a flash erase, and writes of the downloaded
 * records one at a time. An exit-bootloader command ends the run. LineLoad splits one text record
 * of the downloaded file into its fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.component;
using ZaldaNex.com.constantes;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.utils;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.BluetoothLE;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaldaNex.com.controller
{
    /// <summary>
    /// The single instance made by the static constructor holds all update progress in its fields,
    /// so two overlapping runs would share them.
    /// </summary>
    public class BluetoothFirmwareController
    {
        #region UpdateFiles
        /// <summary>
        /// Instancia de la libreria FirmwareController.
        /// </summary>
        public static BluetoothFirmwareController Instance { get; private set; }
        /// <summary>
        /// Estado Actual de la libreria.
        /// </summary>
        public StateBluetoothUpdateFirmware State { get; private set; } = StateBluetoothUpdateFirmware.Stop;
        /// <summary>
        /// Name of the target device, taken from the connected device or from the scan result that
        /// matched the Uuid.
        /// </summary>
        public string DeviceName = "";

        static BluetoothFirmwareController()
        {
            Instance = new BluetoothFirmwareController();
        }

        /// <summary>
        /// Start of the current connect attempt in StartUpdate; the poll loop retries 30 s after
        /// it.
        /// </summary>
        private DateTime? TimeStartUpdate = null;
        /// <summary>
        /// Start of the wait while the link is down in Update; 30 s after it the poll loop forces a
        /// reconnect.
        /// </summary>
        private DateTime? ReconectUpdateTime = null;
        /// <summary>
        /// Start of the current connect attempt in ConnectDevice, retried every 30 s.
        /// </summary>
        private DateTime? TimeStartReconect = null;
        /// <summary>
        /// Time of the last SendCommand; null means no reply is being timed, so the 5 s resend
        /// check stays off.
        /// </summary>
        private DateTime? lastSend = null;
        /// <summary>
        /// The order of the values matters: the code treats UpdateComplete and everything after it
        /// as finished, so any new in-progress state must be placed before UpdateComplete.
        /// </summary>
        public enum StateBluetoothUpdateFirmware
        {
            WaitingForUpdate = 0,
            SearchDevice,
            StartUpdate,
            Update,
            ConnectDevice,
            ModeBootloaderDevice,
            CheckFirmware,
            UpdateComplete,
            Stop,
            Error
        }

        private uint SerialNamber = 0xFFFFFFFF;
        private Guid Uuid = Guid.Empty;
        /// <summary>
        /// Scan result of the target device; its Uuid is used for every later reconnect.
        /// </summary>
        private IScanResult Device = null;
        /// <summary>
        /// Set after one resend on timeout; a second 5 s timeout reconnects instead of resending
        /// again.
        /// </summary>
        private bool isReconect = false;

        /// <summary>
        /// Starts only when no run is active (State at UpdateComplete or later); otherwise it
        /// returns the current state at once. When it starts, it returns only after an event
        /// handler or ResetState moves State to UpdateComplete, Stop or Error.
        /// </summary>
        public async Task<StateBluetoothUpdateFirmware> UpdateFirmware(Guid Uuid)
        {
            TimeStartUpdate = null;
            ReconectUpdateTime = null;

            if (!BluetoothController.Instance.IsPowerOn())
            {
                BluetoothController.Instance.ActivateBluetooth();
                // Gives the adapter 10 s to switch on; if it is still off at the next check, State
                // becomes Error.
                await Task.Delay(10000);
            }

            if (State >= StateBluetoothUpdateFirmware.UpdateComplete)
            {
                if (Guid.Empty.Equals(Uuid))
                {
                    State = StateBluetoothUpdateFirmware.Error;
                    return State;
                }
                
                this.Uuid = Uuid;

                if (BluetoothController.Instance.IsPowerOn())
                {
                    // The target is already connected, so scanning is skipped and the bootloader
                    // sequence starts directly.
                    if (BluetoothController.Instance.IsConnected && BluetoothController.Instance.Connection == ConnectionStatus.Connected
                        && BluetoothController.Instance.DeviceSelected.Device.Uuid.Equals(Uuid))
                    {
                        DeviceName = BluetoothController.Instance.DeviceSelected.Device.Name;
                        Device = BluetoothController.Instance.DeviceSelected;
                        CambiaraBootLoader();
                    }
                    else
                    {
                        State = StateBluetoothUpdateFirmware.SearchDevice;
                        // Matching results are read from ScanCollectionResult by the loop below
                        // while this 30 s scan runs.
                        BluetoothController.Instance.ScanStart(TimeSpan.FromSeconds(30), true);
                    }
                    
                    
                }
                else
                    State = StateBluetoothUpdateFirmware.Error;

                // Each pass handles only the timers of the current state, refreshes the dialog,
                // then sleeps 1 s; the other state changes come from the event handlers and async
                // void methods.
                while (State < StateBluetoothUpdateFirmware.UpdateComplete)
                {
                    if (State == StateBluetoothUpdateFirmware.SearchDevice)
                    {
                        var dvc = (from x in BluetoothController.Instance.ScanCollectionResult where x.Device.Uuid.Equals(Uuid) select x).FirstOrDefault();

                        if (dvc != null)
                        {
                            BluetoothController.Instance.ScanStop();
                            if (State == StateBluetoothUpdateFirmware.SearchDevice)
                            {
                                TimeStartReconect = DateTime.Now;
                                State = StateBluetoothUpdateFirmware.ConnectDevice;
                                DeviceName = dvc.Device.Name;
                                Device = dvc;
                                // Handlers are removed and attached again so each event reaches
                                // this controller once; a successful connect then calls
                                // CambiaraBootLoader through Instance_OnConeccionState.
                                BluetoothController.Instance.RemoveEvents();
                                BluetoothController.Instance.OnConeccionState += Instance_OnConeccionState;
                                BluetoothController.Instance.OnReciveData += Instance_OnReciveData;
                                BluetoothController.Instance.Connect(Device);
                            }
                        }
                    }
                    else if (State == StateBluetoothUpdateFirmware.ConnectDevice)
                    {
                        // No connection 30 s after the attempt began: start another reconnect and
                        // restart the clock.
                        if (TimeStartReconect.HasValue && TimeSpan.FromTicks(DateTime.Now.Ticks - TimeStartReconect.Value.Ticks).TotalSeconds > 30)
                        {
                            TimeStartReconect = DateTime.Now;
                            ReconectUpdate();
                        }
                    }
                    else if (State == StateBluetoothUpdateFirmware.StartUpdate)
                    {
                        // Starts one connect when the link is idle; the connection event then
                        // calls StartUpdateFirmware.
                        if(BluetoothController.Instance.Connection != ConnectionStatus.Connected && BluetoothController.Instance.Connection != ConnectionStatus.Connecting && !TimeStartUpdate.HasValue)
                        {
                            TimeStartUpdate = DateTime.Now;
                            BluetoothController.Instance.Connect(Device.Device.Uuid);
                        }
                        else if (TimeStartUpdate.HasValue && TimeSpan.FromTicks(DateTime.Now.Ticks - TimeStartUpdate.Value.Ticks).TotalSeconds > 30)
                        {
                            TimeStartUpdate = null;
                            await Task.Delay(2000);
                            TimeStartUpdate = DateTime.Now;
                            BluetoothController.Instance.Connect(Device.Device.Uuid);
                        }

                       
                    }
                    else if (State == StateBluetoothUpdateFirmware.Update)
                    {
                        if (BluetoothController.Instance.IsConnected)
                        {
                            // Example: a write is sent at t=0 with no reply; around t=6 the same
                            // command is resent and isReconect is set; around t=12 a full
                            // reconnect follows.
                            if(lastSend != null)
                                if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastSend.Value.Ticks).TotalSeconds > 5)
                                {
                                    if (isReconect)
                                        ReconectUpdate();
                                    else
                                    {
                                        isReconect = true;
                                        SendCommand();
                                    }
                                }
                        }
                        else
                        {
                            // Waits for the device while it is disconnected, and forces a
                            // reconnect after 30 s. A link that dropped after a reconnect (which
                            // cleared the time) starts the 30 s now.
                            if(ReconectUpdateTime == null)
                                ReconectUpdateTime = DateTime.Now;
                            else if (TimeSpan.FromTicks(DateTime.Now.Ticks - ReconectUpdateTime.Value.Ticks).TotalSeconds > 30)
                                {
                                    ReconectUpdate();
                                }
                        }
                    }
                    UpdateView();
                    await Task.Delay(1000);
                }
            }

            return State;
        }
        /// <summary>
        /// Busca un dispositivo bluetooth
        /// </summary>
        public async void BuscarBluetooth(TimeSpan? timer = null, Func<object> function = null)
        {
            if (!BluetoothController.Instance.IsPowerOn())
            {
                BluetoothController.Instance.ActivateBluetooth();
                await Task.Delay(10000);
            }
            timer = timer is null ? TimeSpan.FromSeconds(30) : timer;
            BluetoothController.Instance.ScanStart(null, false);

            // The millisecond count goes through Convert.ToInt32, so timers longer than about 24.8
            // days overflow.
            await Task.Delay(Convert.ToInt32(timer.Value.TotalMilliseconds)).ContinueWith((T) =>
            {
                if (State >= StateBluetoothUpdateFirmware.UpdateComplete)
                    BluetoothController.Instance.ScanStop();

                function?.Invoke();
            });
        }

        /// <summary>
        /// Moving to Stop makes a running UpdateFirmware loop exit on its next pass; the progress
        /// counters are also cleared.
        /// </summary>
        public void ResetState()
        {
            State = StateBluetoothUpdateFirmware.Stop;
            linea = 0;
            FirmwareFile = null;
            veces = 0;
            SerialNamber = 0xFFFFFFFF;
        }

        /// <summary>
        /// Sends the exit-bootloader check only when none is pending; FirmwareActulizado also skips
        /// it while linea is 0.
        /// </summary>
        public void CheckFirmware()
        {
            if (!IsCheckingFirmware)
                FirmwareActulizado();
        }

        /// <summary>
        /// Clears lastSend so the resend timer stays off while reconnecting. It starts the 30 s
        /// disconnect wait only after the 2 s pause. The connection event in Update then resends
        /// cmdSend.
        /// </summary>
        private async void ReconectUpdate()
        {
            lastSend = null;
            ReconectUpdateTime = null;
            await Task.Delay(2000);
            ReconectUpdateTime = DateTime.Now;
            BluetoothController.Instance.RemoveEvents();
            BluetoothController.Instance.OnConeccionState += Instance_OnConeccionState;
            BluetoothController.Instance.OnReciveData += Instance_OnReciveData;
            BluetoothController.Instance.Connect(Device.Device.Uuid);
        }
        private void DesconectarDevice() => BluetoothController.Instance.Disconnect(false);
        /// <summary>
        /// Resends whatever cmdSend holds. The time is stamped before sending so the 5 s timeout
        /// counts from this attempt. A failed send is only logged, and recovery is left to that
        /// timeout.
        /// </summary>
        private async void SendCommand()
        {
            try {
            lastSend = DateTime.Now;
            await BluetoothController.Instance.Send(cmdSend);
                }catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Last command of the update sequence; it is kept for resends and for tracking which part
        /// of a record is being sent.
        /// </summary>
        BaseBluetoothCommand cmdSend = null;
        /// <summary>
        /// Does nothing when not connected; the reply is stored in ModelData by the
        /// LeerVersionFirmwareCommand case of Instance_OnReciveData.
        /// </summary>
        public async void LeerVersionFirmware()
        {
            try
            {
                if (BluetoothController.Instance.IsConnected)
                {
                    var cmdSend = new LeerVersionFirmwareCommand();
                    await BluetoothController.Instance.Send(cmdSend);
                }
            }catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #region Update
        /// <summary>
        /// Index in FirmwareFile of the record being written; shown as progress together with
        /// total.
        /// </summary>
        public int linea { get; private set; }
        /// <summary>
        /// Downloads the firmware records, trying once more before setting Error. It then sends the
        /// flash erase command, whose acknowledgement triggers the first UpdateFirmware. State is
        /// set to Update first so the poll loop's timers apply during the download.
        /// </summary>
        private async void StartUpdateFirmware()
        {
            State = StateBluetoothUpdateFirmware.Update;
            linea = 0;
            
            ReturnData resp = await ManagerController.Http.GetFirmwareFile(ModelData.EquipoSeleccionado);

            if (resp.isError)
            {
                resp = await ManagerController.Http.GetFirmwareFile(ModelData.EquipoSeleccionado);
                if (resp.isError)
                {
                    State = StateBluetoothUpdateFirmware.Error;
                    return;
                }
                else
                    FirmwareFile = (List<string>)resp.data;
            }
            else
                FirmwareFile = (List<string>)resp.data;
            
            lastSend = null;
            // Starts the disconnect wait clock in case the link drops before the erase is
            // acknowledged.
            ReconectUpdateTime = DateTime.Now;
            cmdSend = new BorrarMemoriaFlashCommand();
            isReconect = false;
            SendCommand();
        }
        public List<string> FirmwareFile { get; private set; } = null;
        /// <summary>
        /// Returns 1 rather than 0 while no file is loaded.
        /// </summary>
        public int total
        {
            get {
                if(FirmwareFile != null)
                    return FirmwareFile.Count; 
                return 1;
            }
        }
        /// <summary>
        /// Data of the latest type 04 record; it is put in front of each 4-digit record address to
        /// form the full write address.
        /// </summary>
        string FirstHighMemory = string.Empty;
        /// <summary>
        /// Full address of the first data record after the latest 04 record; it is sent with the
        /// exit-bootloader command.
        /// </summary>
        string firstAddress = string.Empty;
        /// <summary>
        /// First 16 hex characters (8 bytes, matching the count sent in FirmwareActulizado) of that
        /// same first data record.
        /// </summary>
        string firstDatta = string.Empty;
        /// <summary>
        /// Each record is written in two parts: Parte 1 is sent here, and its acknowledgement
        /// switches the same command object to Parte 2 and sends it again.
        /// </summary>
        private void EnviarFirmware(LineLoad item)
        {
            try
            {
                isReconect = false;
                // Example: FirstHighMemory "0001" and record address "2000" give the address
                // "00012000".
                cmdSend = new EscribirFirmwareBluetoothCommand() { Parte = 1, Address = FirstHighMemory + item.Address, Datos = item.Data };
                SendCommand();
            }catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion
        /// <summary>
        /// Serialising and deserialising turns the untyped response data into the DTO; the method
        /// returns null on an HTTP error.
        /// </summary>
        public async Task<IOT_FirmwareDto> GetFirmwareVersion()
        {
            var r = await ManagerController.Http.GetFirmwareVersion(Constantes.PRODUCTO_BLUETOOTH);

            if (!r.isError)
                return JsonConvert.DeserializeObject<IOT_FirmwareDto>(JsonConvert.SerializeObject(r.data));

            return null;
        }

        /// <summary>
        /// Returns null on an HTTP error; otherwise the response data must already be a
        /// List&lt;string&gt;, or the cast throws.
        /// </summary>
        public async Task<List<string>> GetFirmwareFile()
        {
            var r = await ManagerController.Http.GetFirmwareFile(Constantes.PRODUCTO_BLUETOOTH);

            if (!r.isError)
                return (List<string>)r.data;

            return null;
        }

        /// <summary>
        /// Sends the exit-bootloader command with the first written address and data, and marks the
        /// check as pending. An acknowledgement moves State to UpdateComplete; an error reply
        /// retries through a reconnect.
        /// </summary>
        private async void FirmwareActulizado()
        {
            if (linea != 0)
            {
                IsCheckingFirmware = true;
                State = StateBluetoothUpdateFirmware.CheckFirmware;
                BaseBluetoothCommand command;
                string cantidad = "00000008";
                command = new SalirModoBootloaderCommand() { Address = firstAddress, CantidadDatos = cantidad, Datos = firstDatta };
                await BluetoothController.Instance.Send(command);
            }
        }
        public bool IsCheckingFirmware { get; set; }
        /// <summary>
        /// Handles the record at linea. A type 04 record sets the high address and moves on to the
        /// next record. A type 00 record is sent once a high address is known. A type 01 record, or
        /// running past the end of the list, starts the final check. Any other record is skipped by
        /// recursion. Any exception sets Error.
        /// </summary>
        private void UpdateFirmware()
        {
            try
            {
                if (FirmwareFile.Count > linea)
                {
                    var data = LineLoad.Get(FirmwareFile[linea]);

                    // Clearing firstAddress and firstDatta here makes them be taken from the first
                    // data record after this 04 record.
                    if (data.Type.Equals("04"))
                    {
                        firstAddress = "";
                        firstDatta = "";
                        FirstHighMemory = data.Data;
                        linea++;

                        // If the 04 record is the last line, this index is out of range, and the
                        // catch sets Error.
                        data = LineLoad.Get(FirmwareFile[linea]);
                    }

                    // A data record before any 04 record falls through to the else branch and is
                    // skipped.
                    if (data.Type.Equals("00") && !string.IsNullOrEmpty(FirstHighMemory))
                    {
                        if (string.IsNullOrEmpty(firstAddress))
                            firstAddress = FirstHighMemory + data.Address;

                        if (string.IsNullOrEmpty(firstDatta))
                        {
                            firstDatta = data.Data;
                            if (firstDatta.Length > 16)
                                firstDatta = firstDatta.Substring(0, 16);
                        }

                        EnviarFirmware(data);
                    }
                    else if (data.Type.Equals("01"))
                    {
                        FirmwareActulizado();
                    }
                    else
                    {
                        linea++;
                        UpdateFirmware();
                    }
                }
                else
                {
                    FirmwareActulizado();
                }
            }catch(Exception ex)
            {
                Crashes.TrackError(ex);
                State = StateBluetoothUpdateFirmware.Error;
            }
        }

        /// <summary>
        /// Sends the password command and then the bootloader command, 2 s apart, on a background
        /// task, then disconnects. The handlers are detached while these commands are sent. After
        /// that they are reattached and, 2 s later, State becomes StartUpdate so the poll loop
        /// reconnects. A failed send is only logged, and the reattach and state change still
        /// happen.
        /// </summary>
        private void CambiaraBootLoader()
        {
            State = StateBluetoothUpdateFirmware.ModeBootloaderDevice;
            //Ingrasar contraseña
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    BluetoothController.Instance.RemoveEvents();
                    BaseBluetoothCommand command = new IngrasarContrasenaComando();

                    await BluetoothController.Instance.Send(command);
                    await Task.Delay(2000);

                    command = new ModoBootloaderCommand();

                    await BluetoothController.Instance.Send(command);

                    await Task.Delay(2000);

                    DesconectarDevice();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                //intentar Reconectar el dispositivo

                BluetoothController.Instance.RemoveEvents();
                BluetoothController.Instance.OnReciveData += Instance_OnReciveData;
                BluetoothController.Instance.OnConeccionState += Instance_OnConeccionState;

                await Task.Delay(2000);
                State = StateBluetoothUpdateFirmware.StartUpdate;
            });
        }

        /// <summary>
        /// Only connects (true) have an effect, and what happens depends on the current state;
        /// disconnects are left to the poll loop's timers.
        /// </summary>
        private void Instance_OnConeccionState(object sender, bool connection)
        {
            if(State == StateBluetoothUpdateFirmware.ConnectDevice)
            {
                if (connection)
                    CambiaraBootLoader();
            }
            else if(State == StateBluetoothUpdateFirmware.StartUpdate)
            {
                if (connection)
                {
                    StartUpdateFirmware();
                }
            }
            else if (State == StateBluetoothUpdateFirmware.Update)
            {
                if (connection)
                {
                    // Clears the disconnect clock so a later drop starts a new 30 s wait.
                    ReconectUpdateTime = null;
                    SendCommand();
                }
            }else if(State == StateBluetoothUpdateFirmware.CheckFirmware)
            {
                if (connection)
                {
                    FirmwareActulizado();
                }
            }
        }
        /// <summary>
        /// Number of reconnects tried after an error reply during the final check.
        /// </summary>
        public int veces { get; private set; }
        private async void Instance_OnReciveData(object sender, BaseBluetoothCommand e)
        {
            if (e == null)
                return;
            switch (e.Comando)
            {
                // Acknowledgement of the last command sent.
                case ComandoEjecutadoCommand.COMANDO:
                    if (State == StateBluetoothUpdateFirmware.Update)
                    {
                        if(cmdSend is EscribirFirmwareBluetoothCommand)
                        {
                            var cmd = (EscribirFirmwareBluetoothCommand)cmdSend;

                            // Parte 1 acknowledged: send Parte 2 of the same record. Parte 2
                            // acknowledged: move on to the next record.
                            if (cmd?.Parte == 1)
                            {
                                cmd.Parte = 2;
                                SendCommand();
                            }
                            else
                            {
                                // Index 0 is left as it is, so the first call reads the first
                                // record; after that, each acknowledgement moves one record
                                // forward.
                                if(linea == 0)
                                    linea = 0;
                                else
                                    linea++;
                                UpdateFirmware();
                            }
                        }
                        else
                        {
                            // Acknowledgement of a command that is not a write, such as the flash
                            // erase, which starts the writes.
                            if(linea == 0)
                                linea = 0;
                            else
                                linea++;
                            UpdateFirmware();
                        }
                    }
                    else if (State == StateBluetoothUpdateFirmware.CheckFirmware)
                    {
                        // The exit-bootloader check was accepted; this ends the poll loop.
                        State = StateBluetoothUpdateFirmware.UpdateComplete;
                    }
                    break;
                case ErrorGeneralCommand.COMANDO:
                case ErrorCRCCommand.COMANDO:
                    // In Update the same command is resent; in bootloader mode the update restarts
                    // after 5 s; during the check a reconnect is tried.
                    if (State == StateBluetoothUpdateFirmware.Update)
                    {
                        SendCommand();
                    }
                    else if (State == StateBluetoothUpdateFirmware.ModeBootloaderDevice)
                    {
                        await Task.Delay(5000);
                        State = StateBluetoothUpdateFirmware.StartUpdate;
                    }
                    else if (State == StateBluetoothUpdateFirmware.CheckFirmware)
                    {
                        // veces goes from 0 to 6 in six reconnects; the next error sets Error and
                        // resets the counter.
                        if(veces <= 5)
                        {
                            veces++;
                            ReconectUpdate();
                        }
                        else
                        {
                            State = StateBluetoothUpdateFirmware.Error;
                            veces = 0;
                        }
                        // Clears the pending flag so the next connect, or CheckFirmware, can send
                        // the check again.
                        IsCheckingFirmware = false;
                    }
                    break;
                // A reply with this code while entering bootloader mode starts the download and
                // erase after 200 ms.
                case 0xF000:
                    if (State == StateBluetoothUpdateFirmware.ModeBootloaderDevice)
                    {
                        await Task.Delay(200);
                        StartUpdateFirmware();
                    }
                    break;
                case LeerVersionFirmwareCommand.COMANDO:
                    // The version is stored both on the selected device and in the global model.
                    ModelData.EquipoSeleccionado.EstadoActual.VersionFirmware = ((LeerVersionFirmwareCommand)e).Version;
                    ModelData.VersionFirmwareDevice = ((LeerVersionFirmwareCommand)e).Version;
                    break;
            }
        }
        /// <summary>
        /// Looks at the first child of each open dialog and refreshes the first one that implements
        /// IBluetoothFirmwareRefresh. A dialog that is not a Layout&lt;View&gt; makes the cast
        /// throw, and the error is only logged.
        /// </summary>
        private void UpdateView()
        {
            try
            {
                (NavigationPageComponent.Instance.Dialogs.Select(x => ((Layout<View>)x).Children[0])
                    .Where(x => x is IBluetoothFirmwareRefresh).FirstOrDefault() as IBluetoothFirmwareRefresh)?.RefreshData();
                    
            }catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Splits one record line. The first character is skipped, the byte count is at 1–2, the
    /// address at 3–6 and the type at 7–8, followed by twice the byte count of data characters and
    /// 2 CRC characters. Example: count "10" is 16 bytes, so Data is 32 characters from index 9 and
    /// CRC starts at 41. A shorter line makes Substring throw.
    /// </summary>
    public class LineLoad
    {
        public string Length { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }
        public string CRC { get; set; }

        public LineLoad(string data)
        {
            Length = data.Substring(1, 2);
            Address = data.Substring(3, 4);
            Type = data.Substring(7, 2);
            // Only the first byte of the converted count is used, so the data length is 0 to 255
            // bytes.
            byte length = Utils.StringToByteArray(Length)[0];
            Data = data.Substring(9, (length * 2));
            CRC = data.Substring((9 + (length * 2)), 2);
        }

        public static LineLoad Get(string data) => new LineLoad(data);
    }
}
