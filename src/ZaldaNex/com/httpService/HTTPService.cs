/*
 * Wraps a JSON gateway over HTTP. Each public endpoint method builds a route, adds a body when
 * there is one, and calls send. send uses POST when it has a body and GET when it does not. Both
 * end in FetchAsync, which requests URL plus the route and deserializes the reply into the type
 * argument T, returned as ReturnData. All instances share one static CookieContainer, so cookies
 * set by any reply go out with later requests from every instance and feed SessionId. send turns
 * any exception into a ReturnData flagged isError, though its result can still be null when the
 * reply body deserializes to nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ZaldaNex.com.commands.wifi;
using ZaldaNex.com.constantes;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService.data;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;



namespace ZaldaNex.com.httpService
{
    public class HTTPService
    {
        /// <summary>
        /// Static and shared by every HTTPService instance, so cookies stored by one instance's
        /// replies are sent by all others. Replacing it drops those cookies.
        /// </summary>
        public static CookieContainer cookieContainer = new CookieContainer();
        public string SessionId
        {
            get
            {
                // Stays empty unless the container holds a cookie named jwt for the current URL.
                // new Uri throws if URL is not an absolute URI.
                string sessionId = "";
                Uri uri = new Uri(URL);
                foreach (Cookie cook in cookieContainer.GetCookies(uri))
                {
                    if (cook.Name.Equals("jwt"))
                    {
                        sessionId = cook.Value;
                        break;
                    }

                }

                return sessionId;
            }
        }
        public string URL
        {
            get;
            private set;
        } = "http://10.246.6.161:4537/Gateway.ashx";

        /// <summary>
        /// The constructor overwrites the property initializer, so every instance starts out
        /// pointing at the base address of the setting ZALDANEX_API_URL, else at this one.
        /// </summary>
        public HTTPService()
        {
            URL = Environment.GetEnvironmentVariable("ZALDANEX_API_URL") ?? "https://api.scent-devices.example/mobile/";
        }

        /// <summary>
        /// Serializes data with Json.NET and POSTs it. Any exception, including one from
        /// serialization, is tracked and returned as a ReturnData with isError set and the
        /// exception in data, so this method itself does not throw.
        /// </summary>
        private async Task<ReturnData> send<T>(string metoth, object data)
            where T : ReturnData
        {

            ReturnData ret = null;
            try
            {
                ret = await POST<T>(metoth, JsonConvert.SerializeObject(data));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                ret = new ReturnData();
                ret.isError = true;
                ret.data = e;
            }

            return ret;



        }

        /// <summary>
        /// Body-less counterpart of the overload above. It issues a GET with an empty json string
        /// and wraps failures the same way.
        /// </summary>
        private async Task<ReturnData> send<T>(string metoth)
            where T : ReturnData
        {

            ReturnData ret = null;
            try
            {
                ret = await GET<T>(metoth, "");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                ret = new ReturnData();
                ret.isError = true;
                ret.data = e;
            }

            return ret;



        }

        /// <summary>
        /// The DELETE, GET, PATCH, PUT and POST wrappers differ only in the verb string handed to
        /// FetchAsync, which compares it against "POST" exactly.
        /// </summary>
        public async Task<ReturnData> DELETE<T>(string webPart, string json)
            where T : ReturnData
        {
            return await FetchAsync<T>("DELETE", webPart, json);
        }

        public async Task<ReturnData> GET<T>(string webPart, string json)
            where T : ReturnData
        {
            return await FetchAsync<T>("GET", webPart, json);
        }

        public async Task<ReturnData> PATCH<T>(string webPart, string json)
            where T : ReturnData
        {
            return await FetchAsync<T>("PATCH", webPart, json);
        }

        public async Task<ReturnData> POST<T>(string webPart, string json)
            where T : ReturnData
        {
            return await FetchAsync<T>("POST", webPart, json);
        }

        public async Task<ReturnData> PUT<T>(string webPart, string json)
            where T : ReturnData
        {
            return await FetchAsync<T>("PUT", webPart, json);
        }

        /// <summary>
        /// The verb decides whether json is sent at all. T selects the ReturnData subclass that the
        /// reply is read into.
        /// </summary>
        private async Task<ReturnData> FetchAsync<T>(string Method, string webPart, string json)
                     where T : ReturnData
        {
            ReturnData result = null;


            try
            {

                // webPart is appended to URL as is, so the base address must end with a slash for
                // routes such as "Mobile/GetLocaciones" to resolve correctly.
                var request = (HttpWebRequest)WebRequest.Create(URL + webPart);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.ContentType = "application/json";
                request.Method = Method;
                // Attaching the shared container both sends the stored cookies and stores any
                // cookies the reply sets.
                request.CookieContainer = cookieContainer;
                // Timeout is in milliseconds: 60 * 1000 is one minute.
                request.Timeout = 60 * 1000;

                // Only POST writes a body. For GET, DELETE, PATCH and PUT the json argument is
                // never used.
                if (Method == "POST")
                {
                    using (var streamWriter = request.GetRequestStream())
                    {
                        // The body goes out as UTF-8 bytes, and the request stream is closed
                        // before the response is requested.
                        var bytes = System.Text.Encoding.UTF8.GetBytes(json);
                        streamWriter.Write(bytes, 0, bytes.Length);
                        streamWriter.Flush();
                        streamWriter.Close();
                        using (var response = await request.GetResponseAsync())
                        {
                            using (var stream = response.GetResponseStream())
                            {
                                using (var sr = new StreamReader(stream))
                                {
                                    using (var reader = new JsonTextReader(sr))
                                    {
                                        var serializer = new JsonSerializer();
                                        // Json.NET fills an instance of T straight from the
                                        // response stream. An empty body yields null, which
                                        // becomes the result.
                                        result = serializer.Deserialize<T>(reader);
                                    }
                                }

                            }
                        }

                    }
                }
                else
                {
                    // Non-POST path: the response is read the same way, without writing anything
                    // first.
                    using (var response = await request.GetResponseAsync())
                    {
                        using (var stream = response.GetResponseStream())
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                using (var reader = new JsonTextReader(sr))
                                {
                                    var serializer = new JsonSerializer();
                                    result = serializer.Deserialize<T>(reader);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is tracked here and then rethrown, so send's catch receives it and
                // builds the error result.
                Crashes.TrackError(e);
                throw e;
            }

            return result;
        }

        public async Task<ReturnData> SendCommand(IOT_EquipoDto equipo, BaseCommand command)
        {
            // The gateway expects the short keys ic, ip and ns for the client id, product id and
            // serial number. value carries whatever the command produces for writing.
            var data = new
            {
                ic = equipo.IdentificacionCliente,
                ip = equipo.IdentificacionProducto,
                ns = equipo.NumeroSerie,
                command = command.Comando,
                value = command.ProsesarWriteMensaje()
            };
            return await send<ReturnData>("Mobile/SendCommand", data);

        }

        public async Task<ReturnData> GetIsConnect()
        {
            var result = new ReturnData();

            try
            {
                // The reply's own data is discarded. It is replaced by true when a non-null reply
                // without isError arrives, and by false otherwise.
                result = await send<ReturnData>("Mobile/GetVersion/" + 1);
                if (result != null && !result.isError)
                {
                    result.data = true;
                }
                else
                {
                    // send() returns null for an empty body, and a fresh result then carries the
                    // false.
                    result = result ?? new ReturnData();
                    result.data = false;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // This writes onto the ReturnData created at the start of the method, or onto the
                // one send already returned.
                result.data = false;
                result.isError = true;
            }

            return result;

        }

        public async Task<ReturnData> GetVersion(string version)
        {
            return await send<ReturnData>("Mobile/GetVersion/" + version);

        }

        public async Task<ReturnData> GetRole(string role)
        {
            return await send<ReturnData>("Mobile/GetRole/" + role);
        }

        public async Task<ReturnData> Login(string usuario, string clave)
        {
            // Credentials travel only in the POST body as a GQ_UsuarioDto. The reply is read as
            // ReturnData<GQ_UsuarioDto>, and any cookies it sets land in the shared container.
            var data = new GQ_UsuarioDto() { NombreUsuario = usuario, Password = clave };

            return await send<ReturnData<GQ_UsuarioDto>>("Login/Login", data);

        }

        public async Task<ReturnData> LogOut()
        {
            return await send<ReturnData>("Login/Logout");

        }

        public async Task<ReturnData> DeleteDeviceOf(string idEquipo, string idUsuario)
        {

            return await send<ReturnData>("Mobile/DeleteDeviceOf/" + idEquipo + "/" + idUsuario);
        }

        public async Task<ReturnData> SetDeviceParams(IOT_EquipoDto equipo, string nombre, string LocacionId, string UbicacionId)
        {
            return await send<ReturnData>("Mobile/SetDeviceParams", new
            {
                Id = equipo.Id,
                ic = equipo.IdentificacionCliente,
                ip = equipo.IdentificacionProducto,
                ns = equipo.NumeroSerie,
                Nombre = nombre,
                LocacionId = LocacionId,
                UbicacionId = UbicacionId
            });





        }

        public async Task<ReturnData> GetNewSerialNumber(int IdentificacionProducto)
        {
            return await send<ReturnData>("Mobile/GetNewSerialNumber/" + IdentificacionProducto);
        }

        public async Task<ReturnData> GetSchedule(IOT_EquipoDto equipo)
        {
            // The type argument decides what data is deserialized into, here a jagged ushort
            // array. GetDevice below relies on the same mechanism when it casts ret.data to
            // IOT_EquipoDto.
            return await send<ReturnData<ushort[][]>>("Mobile/GetSchedule/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie);
        }

        public async Task<ReturnData> GetScheduleIntervalo(IOT_EquipoDto equipo)
        {
            return await send<ReturnData<Dictionary<string, List<IntervaloDto>>>>("Mobile/GetScheduleIntervalo/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie);
        }

        public async Task<ReturnData> GetScheduleBluetooth(IOT_EquipoDto equipo)
        {
            return await send<ReturnData<Dictionary<string, List<IntervaloDto>>>>("Mobile/GetScheduleBluetooth/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie);
        }

        public async Task<ReturnData> GetEstadoActual(IOT_EquipoDto equipo)
        {
            return await send<ReturnData<IOT_Equipo_EstadoDto>>("Mobile/GetEstadoActual/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie);
        }

        public async Task<ReturnData> GetData(IOT_EquipoDto equipo)
        {

            return await send<ReturnData>($"Mobile/GetData/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie);
        }

        public async Task<ReturnData> GetDevice(IOT_EquipoDto equipo)
        {
            var ret = await send<ReturnData<IOT_EquipoDto>>("Mobile/GetDevice/"
                + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie);
            // The timestamp is adjusted only when send reported no error and a device came back.
            if (!ret.isError)
            {
                var data = (IOT_EquipoDto)ret.data;

                // EstadoActual.Fecha is converted to the phone's local zone. For example, a value
                // read as 12:00 UTC becomes 14:00 on a phone at UTC+2.
                if (data != null)
                    data.EstadoActual.Fecha =
                        TimeZoneInfo.ConvertTime(data.EstadoActual.Fecha.ToUniversalTime(), TimeZoneInfo.Local);
            }

            return ret;


        }

        /// <summary>
        /// Same as the overload above, but it takes the product id and serial number directly, so
        /// the caller needs no IOT_EquipoDto.
        /// </summary>
        public async Task<ReturnData> GetDevice(byte IdentificacionProducto, uint NumeroSerie)
        {
            var ret = await send<ReturnData<IOT_EquipoDto>>("Mobile/GetDevice/" + IdentificacionProducto + "/" + NumeroSerie);
            if (!ret.isError)
            {
                var data = (IOT_EquipoDto)ret.data;

                if (data != null)
                    data.EstadoActual.Fecha =
                        TimeZoneInfo.ConvertTime(data.EstadoActual.Fecha.ToUniversalTime(), TimeZoneInfo.Local);
            }

            return ret;
        }

        public async Task<ReturnData> GetDevices(int paginIndex = 1)
        {
            var ret = await send<ReturnData<PagingDeviceDto>>("Mobile/GetDevices/" + paginIndex);
            if (!ret.isError)
            {
                var data = (PagingDeviceDto)ret.data;
                if (data.Data != null)
                {
                    // Devices whose IdentificacionProducto differs from
                    // Constantes.PRODUCTO_BLUETOOTH are removed from the returned page.
                    data.Data = data.Data.Where(x => x.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH).ToList();
                    // RecordCount is reset to the size of the filtered page, not to a server-side
                    // total. If a page of 10 devices holds 3 matches, RecordCount becomes 3.
                    data.RecordCount = data.Data.Count;
                    foreach (var item in data.Data)
                    {
                        // Each remaining device gets the same UTC-to-local conversion that
                        // GetDevice applies.
                        item.EstadoActual.Fecha = TimeZoneInfo.ConvertTime(item.EstadoActual.Fecha.ToUniversalTime(), TimeZoneInfo.Local);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Posts the filter as the body to FilterDevices. It then filters, recounts and converts
        /// times exactly as the paging overload does.
        /// </summary>
        public async Task<ReturnData> GetDevices(FilterDeviceDto filtro)
        {
            var ret = await send<ReturnData<PagingDeviceDto>>("Mobile/FilterDevices", filtro);
            if (!ret.isError)
            {
                var data = (PagingDeviceDto)ret.data;
                if (data.Data != null)
                {
                    data.Data = data.Data.Where(x => x.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH).ToList();
                    data.RecordCount = data.Data.Count;
                    foreach (var item in data.Data)
                    {
                        item.EstadoActual.Fecha = TimeZoneInfo.ConvertTime(item.EstadoActual.Fecha.ToUniversalTime(), TimeZoneInfo.Local);
                    }
                }
            }

            return ret;
        }

        public async Task<ReturnData> GetDevicesAdmin()
        {
            return await send<ReturnData>("Mobile/GetDevicesAdmin");
        }

        public async Task<ReturnData> ValidarNumeroSerie(string identificador)
        {
            // The identifier is URL-encoded so it stays one path segment. For example, "a b@c" is
            // sent as "a+b%40c".
            return await send<ReturnData>("Mobile/ValidarNumerSerie/" + WebUtility.UrlEncode(identificador));

        }

        public async Task<ReturnData> CreateUser(GQ_UsuarioDto data)
        {
            // Perfiles is replaced with an empty list on the caller's own object, so any profiles
            // the caller set are neither sent nor kept.
            data.Perfiles = new List<long?>();

            return await send<ReturnData>("Mobile/CreateUser", data);



        }

        public async Task<ReturnData> ValidateUniqueUser(string user)
        {
            return await send<ReturnData>("Mobile/ValidateUniqueUser/" + WebUtility.UrlEncode(user));


        }

        public async Task<ReturnData> ValidateUniqueMail(string mail)
        {
            return await send<ReturnData>("Mobile/ValidateUniqueMail/" + WebUtility.UrlEncode(mail));
        }

        public async Task<ReturnData> RecoverPassword(string user)
        {
            return await send<ReturnData>("Mobile/RecoverPassword/" + WebUtility.UrlEncode(user));
        }

        public async Task<ReturnData> ChangeEmail(GQ_UsuarioDto data)
        {
            // Like CreateUser, this clears Perfiles on the caller's object before posting.
            data.Perfiles = new List<long?>();

            return await send<ReturnData<GQ_UsuarioDto>>("Mobile/ChangeEmail", data);

        }

        public async Task<ReturnData> ChangePassword(GQ_UsuarioDto data)
        {
            // Clears Perfiles the same way. The reply is read as ReturnData<GQ_UsuarioDto>.
            data.Perfiles = new List<long?>();
            return await send<ReturnData<GQ_UsuarioDto>>("Mobile/ChangePassword", data);
        }

        public async Task<ReturnData> RecoveredPassword(GQ_UsuarioDto data)
        {
            return await send<ReturnData>("Mobile/RecoveredPassword", data);



        }


        public async Task<ReturnData> IsDeviceConected(byte ip, uint ns)
        {
            return await send<ReturnData>("Mobile/IsDeviceConected/" + ip + "/" + ns);
        }


        public async Task<ReturnData> VincularDevice(RegistrarDevice data)
        {


            return await send<ReturnData<IOT_EquipoDto>>("Mobile/VincularDevice", data);
        }

        public async Task<ReturnData> SendSchedule(ScheduleDto senData)
        {
            return await send<ReturnData>("Mobile/SendSchedule", senData);
        }

        public async Task<ReturnData> ObtenerNumeros(byte IdentificacionProducto)
        {
            return await send<ReturnData<List<int>>>("Mobile/ObtenerNumeros/" + IdentificacionProducto);
        }

        public async Task<ReturnData> GetLocaciones()
        {
            return await send<ReturnData>("Mobile/GetLocaciones");
        }

        public async Task<ReturnData> SetDeviceLocacionId(string idLocacion, string idEquipo)
        {
            return await send<ReturnData>("Mobile/SetLocacionInEquipo/" + idLocacion + "/" + idEquipo);

        }

        public async Task<ReturnData> GuardarEstado(IOT_EquipoDto equipoSeleccionado)
        {
            // HorasConexion and Schedule are nulled on the caller's device before posting
            // EstadoActual. The caller's object keeps those nulls after the call.
            equipoSeleccionado.EstadoActual.Datos.HorasConexion = null;
            equipoSeleccionado.EstadoActual.Datos.Schedule = null;
            return await send<ReturnData>("Mobile/DeviceDataUpdate", equipoSeleccionado.EstadoActual);
        }

        public async Task<ReturnData> GuardarScheduleIntervalo(IOT_EquipoDto equipoSeleccionado, int dia, List<IntervaloDto> v)
        {
            // Posts one day's interval list to the same DeviceDataUpdate route, with the device Id
            // and the day number as extra path segments.
            return await send<ReturnData>("Mobile/DeviceDataUpdate/" + equipoSeleccionado.Id + "/" + dia, v);
        }

        public async Task<ReturnData> GetFirmwareVersion(IOT_EquipoDto equipo)
        {
            // Delegates to the byte overload using only the device's product id.
            return await GetFirmwareVersion(equipo.IdentificacionProducto);
        }

        public async Task<ReturnData> GetFirmwareVersion(byte IdentificacionProducto)
        {
            return await send<ReturnData<IOT_FirmwareDto>>("Mobile/GetFirmwareVersion/" + IdentificacionProducto);

        }

        public async Task<ReturnData> GetFirmwareFile(IOT_EquipoDto equipo)
        {

            // Like GetFirmwareVersion, this uses only the product id. The reply is read as a list
            // of strings.
            return await GetFirmwareFile(equipo.IdentificacionProducto);
        }

        public async Task<ReturnData> GetFirmwareFile(byte IdentificacionProducto)
        {



            return await send<ReturnData<List<string>>>("Mobile/GetFirmwareFile/" + IdentificacionProducto);
        }

        public async Task<ReturnData> ChangeFragrance(IOT_EquipoDto equipo, UInt16 FragaciaId)
        {
            return await send<ReturnData<TelviLioPuffData>>("Mobile/ChangeFragrance/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie + "/" + FragaciaId);
        }

        public async Task<ReturnData> ChangeFragrance(IOT_EquipoDto equipo, ushort FragaciaId, long UsuarioFraganciaId)
        {
            // Same route as the two-argument overload, with UsuarioFraganciaId appended as a
            // fourth segment.
            return await send<ReturnData<TelviLioPuffData>>("Mobile/ChangeFragrance/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie + "/" + FragaciaId + "/" + UsuarioFraganciaId);
        }

        public async Task<ReturnData> RemoveFragrance(IOT_EquipoDto equipo)
        {

            return await send<ReturnData<TelviLioPuffData>>("Mobile/RemoveFragrance/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie);
        }

        public async Task<ReturnData> GetFragranceByUsuarioFraganciaId(long UsuarioFraganciaId)
        {
            return await send<ReturnData<IOT_FraganciaDto>>("Mobile/GetFragranceByUsuarioFraganciaId/" + UsuarioFraganciaId);

        }

        public async Task<ReturnData> GetFragrance(UInt16 FragaciaId)
        {
            return await send<ReturnData<IOT_FraganciaDto>>("Mobile/GetFragrance/" + FragaciaId);



        }

        public async Task<ReturnData> GetFragrances()
        {
            // Unlike most routes here, this one ends in a trailing slash, so the requested address
            // ends with "GetFragrances/".
            return await send<ReturnData<List<IOT_FraganciaDto>>>("Mobile/GetFragrances/");
        }

        public async Task<ReturnData> GetTamanos()
        {
            return await send<ReturnData<List<IOT_FraganciaDto>>>("Mobile/GetTamanos/");


        }

        public async Task<ReturnData> GetMyFragrances(long UsuarioId)
        {
            return await send<ReturnData<List<IOT_FraganciaDto>>>("Mobile/GetMyFragrances/" + UsuarioId);
        }

        public async Task<ReturnData> DeleteFragrance(IOT_EquipoDto equipo, UInt16 FragaciaId, long UsuarioFraganciaId)
        {
            // Identifies the fragrance by both FragaciaId and UsuarioFraganciaId, in the same
            // segment order as the three-argument ChangeFragrance.
            return await send<ReturnData<TelviLioPuffData>>("Mobile/DeleteFragrance/" + equipo.IdentificacionProducto + "/" + equipo.NumeroSerie + "/" + FragaciaId + "/" + UsuarioFraganciaId);
        }

        public async Task<ReturnData> SetRemindMeLaterTimeReorder(long UsuarioFraganciaId)
        {


            // Sends a body-less GET. The id is appended without encoding, since a long only yields
            // digits and a minus sign.
            return await send<ReturnData>("Mobile/SetRemindMeLaterTimeReorder/" + UsuarioFraganciaId);
        }
    }
}
