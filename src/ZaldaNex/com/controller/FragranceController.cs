/*
 * Wraps the fragrance HTTP calls on ManagerController.Http and forwards refill-counter updates to
 * the Bluetooth control panel. Each async method awaits one Http call and unwraps its ReturnData.
 * When isError is false it casts data to the expected type, and otherwise it returns null. Only
 * the two single-fragrance lookups catch exceptions: they report them to AppCenter and return
 * null. The other async methods let exceptions reach the caller.
 */
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZaldaNex.com.controller
{
    public class FragranceController
    {

        /// <summary>
        /// Shared instance, assigned once by the static constructor before any member is used. The
        /// private setter keeps outside code from replacing it.
        /// </summary>
        public static FragranceController Instance { get; private set; }

        static FragranceController()
        {
            Instance = new FragranceController();
        }

        public async Task<IOT_FraganciaDto> GetFragrance(ushort fraganciaId)
        {
            try
            {
                ReturnData result = await ManagerController.Http.GetFragrance(fraganciaId);
                if (!result.isError)
                {
                    // If data holds some other type, this cast throws InvalidCastException. The
                    // catch below reports it and returns null.
                    return (IOT_FraganciaDto)result.data;
                }
                return null;
            }
            catch(Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }
        }

        public async Task<IOT_FraganciaDto> GetFragranceByUsuarioFraganciaId(long usuarioFraganciaId)
        {
            try
            {
                ReturnData result = await ManagerController.Http.GetFragranceByUsuarioFraganciaId(usuarioFraganciaId);
                if (!result.isError)
                {
                    return (IOT_FraganciaDto)result.data;
                }
                return null;
            }
            catch(Exception ex)
            { 
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null; 
            }
        }

        public async Task<List<IOT_FraganciaDto>> GetFragrances()
        {
            // There is no try/catch here, so exceptions from the Http call or the cast reach the
            // caller. An error result gives null, not an empty list.
            ReturnData result = await ManagerController.Http.GetFragrances();
            if (!result.isError)
            {
                return (List<IOT_FraganciaDto>)result.data;
            }
            return null;
        }

        public async Task<List<IOT_FraganciaDto>> GetMyFragrances(long UsuarioId)
        {
            ReturnData result = await ManagerController.Http.GetMyFragrances(UsuarioId);
            if (!result.isError)
            {
                return (List<IOT_FraganciaDto>)result.data;
            }
            return null;
        }

        public async Task<TelviLioPuffData> ChangeFragrance(IOT_EquipoDto equipo, long fraganciaId)
        {
            // The long id is narrowed to ushort. In the default unchecked context, a value above
            // 65535 keeps only its low 16 bits, so 70000 becomes 4464.
            ReturnData result = await ManagerController.Http.ChangeFragrance(equipo, (ushort)fraganciaId);
            if (!result.isError)
            {
                return (TelviLioPuffData)result.data;
            }
            return null;
        }

        public async Task<TelviLioPuffData> ChangeFragrance(IOT_EquipoDto equipo, long fraganciaId, long usuarioFraganciaId)
        {
            // Same narrowing of fraganciaId as the two-argument overload, and the user-fragrance
            // id is passed on as a long.
            ReturnData result = await ManagerController.Http.ChangeFragrance(equipo, (ushort)fraganciaId, usuarioFraganciaId);
            if (!result.isError)
            {
                return (TelviLioPuffData)result.data;
            }
            return null;
        }

        public async Task<TelviLioPuffData> RemoveFragrance(IOT_EquipoDto equipo)
        {
            ReturnData result = await ManagerController.Http.RemoveFragrance(equipo);
            if (!result.isError)
            {
                return (TelviLioPuffData)result.data;
            }
            return null;
        }

        public async Task<TelviLioPuffData> DeleteFragrance(IOT_EquipoDto equipo, long fraganciaId, long usuarioFraganciaId)
        {
            ReturnData result = await ManagerController.Http.DeleteFragrance(equipo, (ushort)fraganciaId, usuarioFraganciaId);
            if (!result.isError)
            {
                return (TelviLioPuffData)result.data;
            }
            return null;
        }

        public void ActualizaContadores(ushort contadorDisparos, ushort contadorDisparosNoRealizados)
        {
            // Synchronous hand-off of both counters to the Bluetooth controller. Nothing is
            // returned or awaited here.
            BluetoothControlPanelController.Instance.BluetoothSendCambiarRepuesto(contadorDisparos, contadorDisparosNoRealizados);
        }

        public void ActualizaContadores(IOT_FraganciaDto fragancia)
        {
            BluetoothControlPanelController.Instance.BluetoothSendCambiarRepuesto(fragancia);
        }
    }
}
