/*
 * Holds process-wide service references that other code assigns (WiFi, socket factory, system
 * info, notifications), plus one shared HTTPService. It also registers notification tags for
 * devices. The list overload sets IsRegistrarNotificaciones, so after a successful registration
 * later calls return at once; the single-device overload only checks that flag.
 */
using ZaldaNex.com.commands.wifi;
using ZaldaNex.gq.socket;
using System;
using System.Collections.Generic;
using System.Timers;
using ZaldaNex.com.notification;
using ZaldaNex.com.dto;
using ZaldaNex.com.model;
using ZaldaNex.com.httpService;
using Xamarin.Forms;

namespace ZaldaNex.com.manager
{
    public static class ManagerController
    {
        public static ZaldaNex.gq.wifi.IWifiManager WiFi { get; set; } = null;

        public static ZaldaNex.gq.socket.ISocketConnection Socket { get; set; } = null;
        public static global::com.SystemManager.ISystemManager SystemManager { get; set; } = null;
        public static INotifications Notifications { get; set; } = null;
        public readonly static HTTPService Http = new HTTPService();

        public static Boolean IsRegistrarNotificaciones = false;
        public static void RegistrarNotificaciones(List<IOT_EquipoDto> equipos)
        {
            if (ManagerController.IsRegistrarNotificaciones)
            {
                return;
            }
            ManagerController.IsRegistrarNotificaciones = true;

            List<string> empresas = new List<string> { };

            if (Notifications != null && equipos != null && equipos.Count > 0 && ModelData.UsuarioSeleccionado != null)
            {
                foreach (IOT_EquipoDto item in equipos)
                {
                    // Only the first device adds the company tag and the user tag, so both shared
                    // tags use the first device's EmpresaId. Example: devices (E1, 7) and (E1, 9)
                    // with user 3 give the tags E1, E1-u3, E1-7 and E1-9.
                    if (empresas.Count == 0)
                    {
                        empresas.Add(item.EmpresaId);
                        empresas.Add(item.EmpresaId + "-u" + ModelData.UsuarioSeleccionado.Id);
                    }
                    empresas.Add(item.EmpresaId + "-" + item.Id);
                }

                Notifications.Registered(empresas.ToArray());
            }
            else
            {
                // Reset so a later call with devices and a selected user can still register.
                ManagerController.IsRegistrarNotificaciones = false;
            }
        }

        /// <summary>
        /// Registers the single tag EmpresaId-Id for one device. It returns without registering
        /// once the list overload has succeeded, and it never sets the flag itself.
        /// </summary>
        public static void RegistrarNotificaciones(IOT_EquipoDto item)
        {
            if (ManagerController.IsRegistrarNotificaciones)
            {
                return;
            }

            List<string> empresas = new List<string> { };

            if (Notifications != null && item != null)
            {
                empresas.Add(item.EmpresaId + "-" + item.Id);
                Notifications.Registered(empresas.ToArray());
                return;
            }
        }
    }
}
