/*
 * Connects fragrance screens to the currently selected device held in ModelData. Fragrance reads
 * go through FragranceController, and the names they return are upper-cased in place on the shared
 * objects. Device parameter, connection and status calls are sent to the Bluetooth or WiFi
 * controller, chosen by the selected device's product identification. Exceptions are reported to
 * App Center Crashes and turned into null, false or "DISCONNECTED", so callers never see them.
 */
using ZaldaNex.com.constantes;
using ZaldaNex.com.dto;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaldaNex.com.controller
{
    class FragranceSelectionController
    {
        public const int HOUR = 1800;
        static private bool? Retorno = null;
        public static bool isSendClave { get; private set; } = false;
        public static FragranceSelectionController Instance { get; private set; }

        /// <summary>
        /// The static constructor builds the one shared Instance before the class is first used.
        /// </summary>
        static FragranceSelectionController()
        {
            Instance = new FragranceSelectionController();
        }

        public async Task<IOT_FraganciaDto> GetFragrance()
        {
            try
            {
               
                // If UsuarioFraganciaId has no value, reading Value throws
                // InvalidOperationException; that exception is caught below and the method returns
                // null.
                return await FragranceController.Instance.GetFragranceByUsuarioFraganciaId(
                    ModelData.EquipoSeleccionado.EstadoActual.Datos.UsuarioFraganciaId.Value);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Being async void, callers cannot await this or observe when it finishes; they read the
        /// results from ModelData afterwards.
        /// </summary>
        public async void GetFragrances()
        {
            try
            {
                // The catalogue is fetched only while the list is empty; later calls reuse it. A
                // server error leaves it empty, so the next call fetches it again.
                if (ModelData.LstFragancias.Count == 0)
                {
                    ModelData.LstFragancias = await FragranceController.Instance.GetFragrances() ?? new List<IOT_FraganciaDto>();
                }

                // BeginInvokeOnMainThread queues the block and returns at once, so the refresh
                // below does not wait for the upper-casing or the name list.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var item in ModelData.LstFragancias)
                    {
                        item.Nombre = item.Nombre.ToUpper();
                    }

                    if (ModelData.LstNombreFragancias.Count == 0)
                    {
                        // The names are built only when the list is empty, and Distinct runs after
                        // ToUpper, so "Lavanda" and "LAVANDA" give one entry.
                        var nombres = ModelData.LstFragancias.Select(x => x.Nombre.ToUpper()).Distinct();
                        ModelData.LstNombreFragancias.Clear();
                        foreach (var item in nombres)
                        {
                            ModelData.LstNombreFragancias.Add(new FraganciaNombre { Nombre = item });
                        }
                    }
                });
                component.NavigationPageComponent.Current.RefreshData();
            }
            catch (Exception ex)
            {
                 Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public async Task<List<IOT_FraganciaDto>> GetMyFragrances(long UsuarioId)
        {
            try
            {
                // The result, null included, replaces ModelData.MisFragancias, and that same list
                // is returned, so the caller and ModelData share one instance.
                ModelData.MisFragancias = await FragranceController.Instance.GetMyFragrances(UsuarioId);

                if (ModelData.MisFragancias != null)
                {
                    foreach (var item in ModelData.MisFragancias)
                    {
                        item.Nombre = item.Nombre.ToUpper();
                    }
                }

                return ModelData.MisFragancias;
            }
            catch (Exception ex)
            {
                 Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// There is no try here, so exceptions from either controller reach the caller.
        /// actualizarBluetooth is passed only on the Bluetooth path. Any other product returns null
        /// without calling either controller.
        /// </summary>
        public async Task<IOT_EquipoDto> SetDeviceParams(IOT_EquipoDto equipo, string nombreDevice, string locacionId, string nombreUbicacion, bool actualizarBluetooth)
        {

            if(ModelData.EquipoSeleccionado.IdentificacionProducto==Constantes.PRODUCTO_BLUETOOTH)
            {
                return await BluetoothControlPanelController.Instance.SetDeviceParams(equipo, 
                    nombreDevice, locacionId, nombreUbicacion, actualizarBluetooth);
            }
            else if(ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
            {
                return await WiFiControlPanelController.Instance.SetDeviceParams(equipo,
                    nombreDevice, locacionId, nombreUbicacion);
            }

            return null;
        }

        public async Task<IOT_EquipoDto> SetDeviceParams(IOT_EquipoDto equipo, string nombreDevice, string locacionId, string nombreUbicacion)
        {
            try
            {

                // The save and the re-read run in order, so the returned device reflects the
                // server's state after the update.
                var response = await ManagerController.Http.SetDeviceParams(equipo, nombreDevice, locacionId, nombreUbicacion);
                if (!response.isError)
                {
                    response = await ManagerController.Http.GetDevice(equipo);
                    if (!response.isError)
                    {
                        // If data is not an IOT_EquipoDto, the cast throws; the catch reports it
                        // and the method returns null, the same result as an error response from
                        // either call.
                        return (IOT_EquipoDto)response.data;

                    }
                }
                
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            return null;
        }

        public bool DeviceIsConnected()
        {
            try
            {
                if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH)
                {
                    return BluetoothControlPanelController.Instance.BluetoothIsConnected();
                }
                else if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
                {
                    return WiFiControlPanelController.Instance.WiFiIsConnected();
                }
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // False covers three cases: a product that matches neither type, a thrown exception,
            // or a disconnected device.
            return false;
        }

        public string GetStatus()
        {
            try
            {
                if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH)
                {
                    return BluetoothControlPanelController.Instance.BluetoothGetStatus();
                }
                else if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
                {
                    return WiFiControlPanelController.Instance.WiFiGetStatus();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // This fallback is returned both for an unrecognised product and after an exception.
            return "DISCONNECTED";
            
        }


    }
}
