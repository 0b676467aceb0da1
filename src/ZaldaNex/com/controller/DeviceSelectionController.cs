/*
 * Wraps the server calls that list, fetch and delete devices, mapping each reply to a DTO, null or
 * a boolean. DeleteDeviceWithFragrance first removes an assigned fragrance, then deletes the
 * device, and puts the fragrance back if the delete fails after the removal succeeded.
 */
using System;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using Microsoft.AppCenter.Crashes;

namespace ZaldaNex.com.controller
{
    internal class DeviceSelectionController
    {
        //Auto Singleton
        public static DeviceSelectionController Instance { get; private set; }

        static DeviceSelectionController()
        {
            Instance = new DeviceSelectionController();
        }

        /// <summary>
        /// Returns null when the server reports an error, so callers must handle a missing page.
        /// </summary>
        public async Task<PagingDeviceDto> GetDevices(int pageIndex = 1)
        {
            var result = await ManagerController.Http.GetDevices(pageIndex);
            if (!result.isError)
            {
                return (PagingDeviceDto)result.data;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Server errors and exceptions both yield null; exceptions are also tracked.
        /// </summary>
        public async Task<IOT_EquipoDto> GetDevice(IOT_EquipoDto equipo)
        {
            try
            {
                var result = await ManagerController.Http.GetDevice(equipo);
                if (!result.isError)
                {
                    return (IOT_EquipoDto)result.data;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        public async Task<bool> DeleteDeviceOf(string idEquipo, string idUsuario)
        {
            var result = await ManagerController.Http.DeleteDeviceOf(idEquipo, idUsuario);
            // No reply (an empty body) is a failed delete, so the caller's restore still runs.
            return result != null && !result.isError;
        }

        public async Task<bool> DeleteDeviceWithFragrance(IOT_EquipoDto equipo, string idUsuario)
        {
            bool result = false;

            try
            {
                TelviLioPuffData resultState = null;
                IOT_FraganciaDto fragrance = null;

                // The fragrance is fetched before it is removed, so its Id is still available if
                // it has to be restored. If the removal returns null, the delete is not attempted
                // and the result stays false.
                if (equipo.EstadoActual.Datos.FraganciaId.HasValue)
                {
                    fragrance = await FragranceController.Instance.GetFragrance(equipo.EstadoActual.Datos.FraganciaId.Value);
                    resultState = await FragranceController.Instance.RemoveFragrance(equipo);

                    if (resultState != null)
                    {
                        result = await DeleteDeviceOf(equipo.Id, idUsuario);
                    }
                }
                else
                {
                    result = await DeleteDeviceOf(equipo.Id, idUsuario);
                }

                if (result)
                {
                    return result;
                }
                else if (resultState != null && fragrance != null)
                {
                    // Restoring runs only when the fragrance was removed but the delete failed;
                    // the outcome of the restore is not checked.
                    resultState = await FragranceController.Instance.ChangeFragrance(equipo, fragrance.Id.Value);
                }

                return result;
            }
            catch (Exception)
            {
                // The value reached so far is returned without tracking, for example false if the
                // exception came before the delete.
                return result;
            }
        }
    }
}
