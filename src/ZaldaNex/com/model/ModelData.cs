/*
 * Static, app-wide state: service constants, the logged-in user, the selected device and
 * fragrance, fragrance lists, pairing values for a device being set up, and helpers for colors,
 * role and version. The static constructor runs the first time any member is used and starts an
 * asynchronous read of the stored account. UserName, Password and the two flags may therefore
 * still be unset right after that first access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZaldaNex.com.dto;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Threading.Tasks;
using ZaldaNex.com.controller;
using Xamarin.Auth;
using ZaldaNex.com.httpService.data;
using ZaldaNex.gq.localize;
using ZaldaNex.com.manager;
using ZaldaNex.com.style;

namespace ZaldaNex.com.model
{
    public static class ModelData
    {
        public const string PasswordAccountStore = "<account-store-password>";

        public const string EmpresaId = "<company-id>";

        /// <summary>
        /// Notification Hubs connection string, when it was created in the Azure portal
        /// </summary>
        public const string ListenConnectionString = "<notification-hub-listen-connection-string>";

        /// <summary>
        /// Notification Hub name, when it was created in the Azure portal
        /// </summary>
        public const string NotificationHubName = "<notification-hub-name>";

        ///<summary>
        /// Your project id (a.k.a. sender id), for google cloud messaging
        /// </summary>
        public const string SENDER_ID = "<sender-id>";

        public const string HttpServiceURL = "https://iot-service.example/app/";

        public const string SocketService = "iot-service.example:15000";

        /// <summary>
        /// Can only be set from within this assembly, and starts empty.
        /// </summary>
        public static string MensajeError { get; internal set; } = "";

        public static List<IOT_FraganciaDto> LstFragancias { get; set; } = new List<IOT_FraganciaDto> { };
        public static List<FraganciaNombre> LstNombreFragancias { get; set; } = new List<FraganciaNombre> { };
        public static List<IOT_FraganciaDto> LstTamañoFragancias { get; set; } = new List<IOT_FraganciaDto> { };

        public static ObservableCollection<int> NumbersSeries;

        /// <summary>
        /// Every failure in the account read is swallowed, which leaves whatever fields were
        /// already assigned before the failure.
        /// </summary>
        static ModelData()
        {
            NumbersSeries = new ObservableCollection<int> { };

            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Takes the first stored account for this service name. If there is none,
                    // account is null and all four values fall back to null or false.
                    Account account = (await SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex")).FirstOrDefault();
                    UserName = account?.Username;
                    // Indexing Properties throws when the Password key is missing. UserName has
                    // already been set by then, and both flags keep their default of false.
                    Password = account?.Properties["Password"];
                    // The stored text must parse as a boolean, such as "True" or "false". Any
                    // other text throws, and the catch swallows it.
                    NotWarningEyes = account != null && account.Properties.ContainsKey("NotWarningEyes") ? Convert.ToBoolean(account?.Properties["NotWarningEyes"]) : false;
                    NotTimeReorder = account != null && account.Properties.ContainsKey("NotTimeReorder") ? Convert.ToBoolean(account?.Properties["NotTimeReorder"]) : false;
                }
                catch { }
            });
        }

        #region Rol

        public static bool RolWatcherOnly { get; set; } = false;

        #endregion Rol

        #region SecureStorageAccountStore
        public static string UserName { get; set; }
        public static string Password { get; set; }

        public static bool NotWarningEyes { get; set; }
        public static bool NotTimeReorder { get; set; }
        #endregion SecureStorageAccountStore
        #region WAN

        public static GQ_UsuarioDto UsuarioSeleccionado { get; set; } = null;

        public static IOT_EquipoDto EquipoSeleccionado { get; set; } = null;

        public static IOT_FraganciaDto FraganciaActual { get; set; } = null;

        /// <summary>
        /// Lista de fragancias disponible en el equipo asociado a la session
        /// </summary>
        public static List<IOT_FraganciaDto> MisFragancias { get; set; }

        public static PagingDeviceDto pgnEquipos { get; set; }
        public static List<IOT_EquipoDto> lstEquipos { get; set; } = null;

        public static Position GPSPosition { get; internal set; } = null;

/// <summary>
/// Asks the server for the rol_watcher profile and decides whether the selected user holds only
/// that role. Example: user profiles [5] with role Id 5 give true, and [5, 8] give false. A server
/// error or any exception gives false. With no selected user and no error, the result stays true.
/// </summary>
public static async Task<Boolean> ObtenerRolWatcherOnly()
        {
            try
            {
                ReturnData json = await ManagerController.Http.GetRole("rol_watcher");

                ModelData.RolWatcherOnly = !json.isError;

                if (!json.isError && UsuarioSeleccionado != null)
                {
                    // Serializing json.data and reading it back converts the loosely typed payload
                    // into a GQ_PerfilesDto.
                    GQ_PerfilesDto rol = JsonConvert.DeserializeObject<GQ_PerfilesDto>(JsonConvert.SerializeObject(json.data));
                    if (UsuarioSeleccionado.Perfiles.Count == 1 && rol != null)
                    {
                        // Find returns null when no profile matches, so HasValue is then false.
                        ModelData.RolWatcherOnly = UsuarioSeleccionado.Perfiles.Find(x => x.Value.Equals(rol.Id)).HasValue;
                    }
                    else
                    {
                        ModelData.RolWatcherOnly = false;
                    }
                }
            }
            catch
            {
                ModelData.RolWatcherOnly = false;
            }

            return RolWatcherOnly;
        }

        #endregion WAN

        #region LAN

        /// <summary>
        /// Pairing values start at zero or empty and can only be written from inside this assembly.
        /// </summary>
        public static uint Emaprejamiento_Device_NumeroSerie { get; internal set; } = 0;
        public static ushort Emaprejamiento_Device_IdentificacionCliente { get; internal set; } = 0;
        public static byte Emaprejamiento_Device_IdentificacionProducto { get; internal set; } = 0;
        public static string Emaprejamiento_WIFI_SSID { get; internal set; } = "";
        public static string Emaprejamiento_WIFI_PASSWORD { get; internal set; } = "";

        public static string VersionFirmwareDevice { get; internal set; }

        #endregion LAN

        public static Color DefaultFragranceColor = Color.FromHex("#FF8000");
        public static Color NoFragranceColor = StyleApp.ColorGray;

        /// <summary>
        /// Uses the current fragrance's hex color. With no fragrance, no color or a parse
        /// exception, it returns NoFragranceColor.
        /// </summary>
        public static Color GetFragranceColor()
        {
            try
            {
                if (FraganciaActual != null && FraganciaActual.Color != null)
                {
                    return Color.FromHex(FraganciaActual.Color);
                }
                else
                {
                    return NoFragranceColor;
                }
            }
            catch (Exception)
            {
                return NoFragranceColor;
            }
        }

        /// <summary>
        /// Uses the same fallback for a hex string passed in directly.
        /// </summary>
        public static Color GetFragranceColor(string ColorHex)
        {
            try
            {
                return Color.FromHex(ColorHex);
            }
            catch (Exception)
            {
                return NoFragranceColor;
            }
        }

        /// <summary>
        /// Reads the limit from the translation table, so "20" yields 20. Text that int.Parse
        /// rejects, or any exception from the lookup, yields 12.
        /// </summary>
        public static int GetMaxFragrancesLibraryItems()
        {
            try
            {
                return int.Parse(L10n.Traslate("max_fragrance_item_count"));
            }
            catch (Exception)
            {
                return 12;
            }
        }

        /// <summary>
        /// Builds "v" + Version + "." + Build, so Version 1.2 and Build 34 give v1.2.34. Any
        /// exception, such as SystemManager not yet being assigned, returns an empty string.
        /// </summary>
        public static string GetAppVersion()
        {
            bool isLive = false;

            try
            {
                if (isLive)
                {
                    return "v" + ManagerController.SystemManager.Version + "." + ManagerController.SystemManager.Build + "rc";
                }
                else
                {
                    return "v" + ManagerController.SystemManager.Version + "." + ManagerController.SystemManager.Build;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
