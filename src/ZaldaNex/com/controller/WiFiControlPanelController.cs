/*
 * Keeps the cached state of ModelData.EquipoSeleccionado in step with the server over HTTP.
 * StartService runs a background loop that calls UpdateData every 15 s until StopService clears
 * the shared isActualizacion flag. Command methods send a WiFi command, wait briefly, update the
 * cache and call RefreshData on the current page. The weekly schedule moves between a 7×24 bool
 * grid and per-day IntervaloDto lists keyed "0" to "6". SendScheduleInterval encodes grid rows,
 * and GetScheduleGrid decodes them. When the interval form is missing or incomplete,
 * GetScheduleGrid converts the older ushort-array schedule and uploads it. Most failures are
 * reported to AppCenter and turned into null or false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.constantes;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;

namespace ZaldaNex.com.controller
{
    public class WiFiControlPanelController
    {
        public const string TAG = "WiFiControlPanelController";
        public static WiFiControlPanelController Instance { get; private set; }
        /// <summary>
        /// Rows are days 0 to 6, matching the ScheduleIntervalo keys, and columns are 24 blocks of
        /// HOUR each. CargarScheduleGridData fills it from GetScheduleGrid.
        /// </summary>
        public bool[,] GridData { get; set; } = new bool[7, 24];

        static WiFiControlPanelController()
        { 
            Instance = new WiFiControlPanelController();
        }

        public async Task<IOT_FraganciaDto> GetFragrance()
        {
            try
            { 
                // Reading .Value on a null UsuarioFraganciaId throws InvalidOperationException. So
                // does a missing selected device, which throws NullReferenceException. Both are
                // caught and return null.
                return await FragranceController.Instance.GetFragranceByUsuarioFraganciaId(ModelData.EquipoSeleccionado.EstadoActual.Datos.UsuarioFraganciaId.Value);
            }
            catch(Exception ex) 
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null; 
            }
        }

        public async Task<IOT_EquipoDto> SetDeviceParams(IOT_EquipoDto equipo, string nombreDevice, string locacionId, string nombreUbicacion, bool actualizarWiFi)
        {
            // Forwards to the four-argument overload.
            return await SetDeviceParams(equipo, nombreDevice, locacionId, nombreUbicacion);
        }

        public async Task<IOT_EquipoDto> SetDeviceParams(IOT_EquipoDto equipo, string nombreDevice, string locacionId, string nombreUbicacion)
        {
            try
            {
                ReturnData result = await ManagerController.Http.SetDeviceParams(equipo, nombreDevice, locacionId, nombreUbicacion);
                if (!result.isError)
                {
                    // After a successful update, the device is fetched again so the caller gets
                    // the server's copy. Null is returned if either call fails or throws.
                    result = await ManagerController.Http.GetDevice(equipo);
                    if (!result.isError)
                    {
                        return (IOT_EquipoDto)result.data;
                    }
                }
                return null;
            }
            catch(Exception ex) 
            { 
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null; 
            }
    }

    /// <summary>
    /// The lock guards only the test-and-set in StartService. StopService, UpdateData and the
    /// polling loop read or clear isActualizacion without it.
    /// </summary>
    object isActualizacionLock = new object();
    bool isActualizacion;

    public void WiFiSendPuffInmediato()
    {
      Task.Factory.StartNew(async () =>
      {
          ReturnData result = await ManagerController.Http.SendCommand(ModelData.EquipoSeleccionado, new ZaldaNex.com.commands.wifi.EscrituraPuffInmediato());
                // The 500 ms pause separates the command from reading the device data back. On
                // success, the whole Datos object is replaced before the page refreshes.
                await Task.Delay(500);
                result = await ManagerController.Http.GetData(ModelData.EquipoSeleccionado);
                if (!result.isError)
                {
                    // The payload is round-tripped through JSON to convert the loosely typed
                    // result.data into TelviLioPuffData.
                    ModelData.EquipoSeleccionado.EstadoActual.Datos = JsonConvert.DeserializeObject<TelviLioPuffData>(JsonConvert.SerializeObject(result.data));
                }
                NavigationPageComponent.Current.RefreshData();
            });
        }

    public void WiFiSendActivarDispenser(byte v)
    {
            Task.Factory.StartNew(async () =>
            {
                await ManagerController.Http.SendCommand(ModelData.EquipoSeleccionado, new ZaldaNex.com.commands.wifi.EscrituraOnOffDispenser() { EstadoDispenser = v });
                await Task.Delay(500);
                // After the pause, the cache is set to v directly instead of being read back from
                // the server. The page then refreshes from that value.
                ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser = v;
                NavigationPageComponent.Current.RefreshData();
            });
        }

    public void WiFiSendActivarSensorFluejoAire(byte v)
    {
            Task.Factory.StartNew(async () =>
            {
                await ManagerController.Http.SendCommand(ModelData.EquipoSeleccionado, new ZaldaNex.com.commands.wifi.EscrituraOnOffSensorFlujoAire() { EstadoSensorAire = v });
                await Task.Delay(500);
                ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoSensorAire = v;
                NavigationPageComponent.Current.RefreshData();
            });
        }

    public bool WiFiIsConnected()
    {
            try
            {
                // With no selected device or no EstadoActual, the null-conditional chain yields
                // null. Null never equals the connected constant, so the result is false.
                return ModelData.EquipoSeleccionado?.EstadoActual?.ConeccionEstado == Constantes.CONEXION_ESTADO_CONECTADO;
            }
            catch (Exception ex) 
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return false;
        }

    public void StartService()
    {
            // Checking and setting the flag under the lock means that, of two calls racing here,
            // only one goes on to start the loop.
            lock (isActualizacionLock)
            {
                if (isActualizacion)
                {
                    return;
                }
                isActualizacion = true;
            }
            try
            {
                // A new loop task is created only when there is none yet or the previous one has
                // finished, been cancelled or faulted.
                if (pollingTask == null || pollingTask.IsCompleted || pollingTask.IsCanceled || pollingTask.IsFaulted)
                {
                   pollingTask = Task.Factory.StartNew(async () =>
                    {
                        while (isActualizacion)
                        {
                            await UpdateData();
                            // The flag is checked again after the update, so a StopService that
                            // arrives during the request skips the 15 s wait.
                            if (isActualizacion)
                            {
                                await Task.Delay(15000);
                            }
                        }
                    });
                }
            }
            catch (Exception ex) 
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        Task pollingTask = null;

    /// <summary>
    /// Column j of the grid starts at j*HOUR. For example, j=3 gives 5400, j=23 gives 41400, and
    /// the end of the last column is 24*1800 = 43200.
    /// </summary>
    public const int HOUR = 1800;

    public async Task UpdateData()
    {
            try
            {
                // The flag is tested before the request and again after it, so a result that
                // arrives after StopService is dropped.
                if (ModelData.EquipoSeleccionado != null && isActualizacion)
                {
                    ReturnData result = await ManagerController.Http.GetEstadoActual(ModelData.EquipoSeleccionado);
                    if (!result.isError && isActualizacion)
                    {
                        //Antes de que se hubiese cancelado la actualizacion
                        IOT_Equipo_EstadoDto equipoEstado = (IOT_Equipo_EstadoDto)result.data;

                        // The Id match skips the copy when the selected device changed while the
                        // request was in flight.
                        if (ModelData.EquipoSeleccionado != null && ModelData.EquipoSeleccionado.Id == equipoEstado.EquipoId)
                        {
                            // Only these fields are copied. Other parts of Datos, such as
                            // ScheduleIntervalo and UsuarioFraganciaId, keep their cached values.
                            ModelData.EquipoSeleccionado.EstadoActual.Fecha = equipoEstado.Fecha;
                            ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado = equipoEstado.ConeccionEstado;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Alimentacion = equipoEstado.Datos.Alimentacion;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos = equipoEstado.Datos.ContadorDisparos;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Dia = equipoEstado.Datos.Dia;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Hora = equipoEstado.Datos.Hora;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser = equipoEstado.Datos.EstadoDispenser;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoSensorAire = equipoEstado.Datos.EstadoSensorAire;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoSensorSwitch = equipoEstado.Datos.EstadoSensorSwitch;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.LecturaSwitch1 = equipoEstado.Datos.LecturaSwitch1;
                            ModelData.EquipoSeleccionado.EstadoActual.Datos.Tension = equipoEstado.Datos.Tension;
                        }
                        if (isActualizacion)
                        {
                            NavigationPageComponent.Current.RefreshData();
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
    }

    public string WiFiGetStatus()
    {
            try
            {
                // The numeric state is cast to WifiConnectionStatus and its name is uppercased.
                // Any exception, including a null device, falls back to the uppercased
                // Disconnected name.
                var status = (WifiConnectionStatus)ModelData.EquipoSeleccionado.EstadoActual.ConeccionEstado;
                return status.ToString().ToUpper();
            }
            catch(Exception ex) 
            { 
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return WifiConnectionStatus.Disconnected.ToString().ToUpper(); 
            }
        }

    public void StopService()
    {
            // Only clears the flag. A running loop exits once its current request or 15 s delay
            // finishes.
            isActualizacion = false;
    }

        public async Task<bool> SendScheduleInterval(bool[,] data)
        {

            // Days 0 to 6 are sent one after another, each awaited before the next starts.
            NavigationPageComponent.Instance.ShowHourglass();

            bool enviado = true;
            try
            { 
                for (int i = 0; i < 7; i++)
                {
                    // Every day is still attempted, but one failed day makes the whole send
                    // report false.
                    if (!await SendScheduleInterval(i, data))
                    {
                        enviado = false;
                    }
                }
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }

            NavigationPageComponent.Instance.HideHourglass();

            return enviado;
        }

        public async Task<bool> SendScheduleInterval(int day, bool[,] data)
        {
            try
            { 

                ScheduleDto senData = new ScheduleDto();
                
                int startHour = -1;
                // Each run of true cells becomes one interval. For example, a row true at columns
                // 2 to 4 and false at 5 sets startHour=3600 at i=2, then closes at i=5 with
                // EndHour=9000.
                for (int i = 0; i < 24; i++)
                {
                    if (data[day, i])
                    {
                        if (startHour == -1)
                        {
                            startHour = i * HOUR;
                        }
                    }
                    else
                    {
                        //Cerramos el tramo
                        if (startHour > -1)
                        {
                            senData.Intervalos.Add(new IntervaloDto() { StartHour = System.Convert.ToUInt16(startHour), EndHour = System.Convert.ToUInt16(i * HOUR), Frecuency = ModelData.EquipoSeleccionado.FrecuencyTime() });
                        }
                        startHour = -1;
                    }
                }
                // A run still open after column 23 ends at 43200, the end of the last column. This
                // value fits the ushort conversion.
                if (startHour > -1)
                {
                    senData.Intervalos.Add(new IntervaloDto() { StartHour = System.Convert.ToUInt16(startHour), EndHour = System.Convert.ToUInt16(43200), Frecuency = ModelData.EquipoSeleccionado.FrecuencyTime() });
                }

                // Each request carries exactly one day, so the intervals apply only to that day on
                // the server.
                senData.Days = new byte[] { System.Convert.ToByte(day) };
                senData.EquipoId = ModelData.EquipoSeleccionado.Id;
                ReturnData result = await ManagerController.Http.SendSchedule(senData);
                // A failed send is retried exactly once. After that, a second failure leaves the
                // cached schedule for that day untouched and returns false.
                if (result.isError)
                { 
                    result = await ManagerController.Http.SendSchedule(senData);
                }

                if (!result.isError)
                {
                    // The cache is updated only after the server accepted the day, so
                    // GetScheduleGrid and the cache show the same intervals.
                    if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo == null)
                    {
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo = new Dictionary<string, List<IntervaloDto>>();
                    }
                    if(ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.ContainsKey(day.ToString()))
                    {
                        // The old entry is removed first because Dictionary.Add throws
                        // ArgumentException on a key that already exists.
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Remove(day.ToString());
                    }
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Add(day.ToString(), senData.Intervalos);
                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }

            return true;
        }

        public async void CargarScheduleGridData()
        {
            GridData = await GetScheduleGrid();
            NavigationPageComponent.Current.RefreshData();
        }
    public async Task<bool[,]> GetScheduleGrid()
    {

            bool[,] result = new bool[7, 24];
            
            NavigationPageComponent.Instance.ShowHourglass();

            #region Con Intervalos
            ReturnData resultSchedule = await ManagerController.Http.GetScheduleIntervalo(ModelData.EquipoSeleccionado);
            if (!resultSchedule.isError)
            {
                Dictionary<string, List<IntervaloDto>> diasIntervalos = (Dictionary<string, List<IntervaloDto>>)resultSchedule.data;
                // A null dictionary from the server leaves the previously cached intervals in
                // place.
                if (diasIntervalos != null)
                {
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo = diasIntervalos;
                }

                // The || chain short-circuits, so the count of 7 is checked before the "0" to "6"
                // indexers run. Any missing or null day sends the whole schedule through the
                // older-format conversion.
                if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo == null ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo.Keys.Count != 7 ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["0"] == null ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["1"] == null ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["2"] == null ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["3"] == null ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["4"] == null ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["5"] == null ||
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo["6"] == null)
                {
                    ReturnData ModeloAnterior = await ManagerController.Http.GetSchedule(ModelData.EquipoSeleccionado);
                    if (!ModeloAnterior.isError)
                    {
                        List<byte> dias = new List<byte>();
                        //Es un modelo anterior. Debe convertir los datos y guardarlos en el dispositivo para actualizar
                        bool asignado = false;

                        // Days that already exist in the interval format with a list are copied
                        // across unchanged. Only the remaining days get converted from the older
                        // ushort slot arrays.
                        var intervalosExistentes = (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo ?? new Dictionary<string, List<IntervaloDto>>()).ToList();

                        // In the older format, each element of the outer array is one day's ushort
                        // slot array, in order from day 0.
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule = (ushort[][])ModeloAnterior.data;

                        var ScheduleIntervalo = new Dictionary<string, List<IntervaloDto>>();

                        int pos = 0;

                        List<IntervaloDto> intervalo = new List<IntervaloDto>();
                        IntervaloDto horario = new IntervaloDto();

                        // prior holds the previous slot of the current day. It is declared outside
                        // the day loop but is always written before the EndHour branch can read
                        // it.
                        ushort prior = 0;

                        foreach (ushort[] item in ModelData.EquipoSeleccionado.EstadoActual.Datos.Schedule)
                        {
                            try
                            {
                                asignado = false;

                                // A day that already has an interval list keeps it, and its older
                                // slot array is ignored.
                                for (int i = 0; i < intervalosExistentes.Count; i++)
                                {
                                    if (intervalosExistentes[i].Key == pos.ToString() && intervalosExistentes[i].Value != null)
                                    {
                                        ScheduleIntervalo.Add(pos.ToString(), intervalosExistentes[i].Value);
                                        asignado = true;
                                    }
                                }
                                if (!asignado && item != null)
                                {

                                    horario = new IntervaloDto();
                                    intervalo = new List<IntervaloDto>();

                                    dias.Add(System.Convert.ToByte(pos));

                                    foreach (var slot in item)
                                    {

                                        // A StartHour of 0 means not set yet, so a slot equal to 0
                                        // never becomes the start. Only the first block is kept:
                                        // StartHour is its first non-MaxValue slot and EndHour the
                                        // slot before the next MaxValue. If no MaxValue follows
                                        // the start, EndHour stays 0.
                                        if (slot != ushort.MaxValue && horario.StartHour == 0)
                                        {
                                            horario.StartHour = slot;
                                        }
                                        else if (slot == ushort.MaxValue && horario.StartHour != 0 && horario.EndHour == 0)
                                        {
                                            horario.EndHour = System.Convert.ToUInt16(prior);
                                        }

                                        prior = slot;
                                    }

                                    // With slots 600 and 720 the result is (720-600)*2/60 = 4. A
                                    // negative result or one above 255 makes Convert.ToByte throw.
                                    // So does an array with fewer than two slots, at the indexer,
                                    // which sends the day to the catch.
                                    horario.Frecuency = System.Convert.ToByte((item[1] - item[0]) * 2 / 60); //Va de dos en dos
                                 
                                    intervalo.Add(horario);

                                    ScheduleIntervalo.Add(pos.ToString(), intervalo);

                                }
                            }
                            catch (Exception ex)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                                // The catch runs the same conversion again for this day, so the
                                // day gets converted even when an exception was thrown in the try
                                // block. The frequency, which is what throws, is then taken from the
                                // device's intensity, as SendScheduleInterval does.
                                if (item != null)
                                {

                                    horario = new IntervaloDto();
                                    intervalo = new List<IntervaloDto>();

                                    dias.Add(System.Convert.ToByte(pos));

                                    foreach (var slot in item)
                                    {

                                        if (slot != ushort.MaxValue && horario.StartHour == 0)
                                        {
                                            horario.StartHour = slot;
                                        }
                                        else if (slot == ushort.MaxValue && horario.StartHour != 0 && horario.EndHour == 0)
                                        {
                                            horario.EndHour = System.Convert.ToUInt16(prior);
                                        }

                                        prior = slot;
                                    }

                                    horario.Frecuency = ModelData.EquipoSeleccionado.FrecuencyTime();

                                    intervalo.Add(horario);

                                    ScheduleIntervalo.Add(pos.ToString(), intervalo);

                                }



                            }
                            pos++;
                        }

                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo = ScheduleIntervalo;

                        ScheduleDto senData = new ScheduleDto();

                        // Every converted or kept day is uploaded in its own request. senData and
                        // dias are reused, and each holds only the current day when sent. A failed
                        // upload is reported and the next day is still tried.
                        foreach (KeyValuePair<string, List<IntervaloDto>> item in ScheduleIntervalo)
                        {
                            try
                            {
                                dias.Clear();
                                dias.Add(System.Convert.ToByte(item.Key));

                                senData.Intervalos = item.Value;
                                senData.Days = dias.ToArray();
                                senData.EquipoId = ModelData.EquipoSeleccionado.Id;
                                await ManagerController.Http.SendSchedule(senData);
                            }
                            catch(Exception ex)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                            }
                        }
                        #endregion
                    }
                }
            }

                // Cell [i, j] is true when any interval of day i satisfies StartHour <= j*HOUR <
                // EndHour. For example, 5400 to 9000 marks columns 3 and 4 but not 5.
                for (int i = 0; i < 7; i++)
                { 
                    for (int j = 0; j < 24; j++)
                    {
                        bool valor = false;
                        // A day with no key or a null list leaves all 24 cells of its row false.
                        if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo?.GetValueOrDefault(i.ToString()) != null)
                        {
                            int horaEnSegundos = j * HOUR;
                            valor = ModelData.EquipoSeleccionado.EstadoActual.Datos.ScheduleIntervalo[i.ToString()].Where(x => x.StartHour <= horaEnSegundos && x.EndHour > horaEnSegundos).Count() > 0;
                        }
                        result[i, j] = valor;
                    }
                }

                NavigationPageComponent.Instance.HideHourglass();

                return result;
    }

        public async void SaveNotWarningEyes(bool notWarningEyes)
        {
            // The flag is set in memory first, then saved as a string property on the first stored
            // account for the service.
            ModelData.NotWarningEyes = notWarningEyes;
            var account = (await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex")).FirstOrDefault();
            account.Properties["NotWarningEyes"] = notWarningEyes.ToString();
            await SecureStorageAccountStore.SaveAsync(account, "com.gq.zaldanex");
        }

    public async Task<bool> SetRemindMeLaterTimeReorder()
    {
            // Uses the user-fragrance Id of the current fragrance. .Value throws if it is null,
            // and that exception reaches the caller since there is no catch here.
            ReturnData result = await ManagerController.Http.SetRemindMeLaterTimeReorder(ModelData.FraganciaActual.UsuarioFragancia.Id.Value);
            if (!result.isError)
            {
                return true;
            }
            return false;
        }

    }
}
