/*
 * Turns one received Bluetooth buffer into at most one command object. It reads a 16-bit code from
 * the first two bytes and looks it up in a table of prototype commands. ProcessMessage wraps
 * GetCommand so that callers always get a list and never an exception; failures are reported to
 * App Center Crashes instead. GetCommand creates a fresh instance of the matched prototype's type
 * and lets that instance parse the whole buffer itself.
 */
using System;
using System.Collections.Generic;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.utils;
using Microsoft.AppCenter.Crashes;

namespace ZaldaNex.com.commands
{
    public static class BluetoothMessageManager
    {
        /// <summary>
        /// The returned list is never null. It is empty when no prototype has the code or when
        /// reading the buffer throws; otherwise it holds the single parsed command.
        /// </summary>
        public static List<BaseBluetoothCommand> ProcessMessage(byte[] buffer)
        {
            List<BaseBluetoothCommand> comandos_temp = new List<BaseBluetoothCommand>();
            try
            {
                BaseBluetoothCommand command = GetCommand(buffer);
                if (command != null)
                {
                    comandos_temp.Add(command);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return comandos_temp;
        }


        /// <summary>
        /// Returns null when no prototype matches, and the first match in the table wins.
        /// Activator.CreateInstance needs every command type to have a public parameterless
        /// constructor. Building a new instance keeps parsed state out of the shared prototypes.
        /// </summary>
        public static BaseBluetoothCommand GetCommand(byte[] dato)
        {
            // The code is read at offset 0 here, whereas the Wi-Fi frames carry it at offset 9
            // after their header.
            ushort comando = Utils.ToUInt16(dato, 0);

            for (int i = 0; i < commands.Length; i++)
            {
                if (commands[i].Comando == comando)
                {
                    BaseBluetoothCommand retorno = (BaseBluetoothCommand)Activator.CreateInstance(commands[i].GetType());
                    retorno.ReadBytes(dato);
                    return retorno;
                }
            }

            return null;
        }

        /// <summary>
        /// Prototype table used only for each entry's Comando and runtime type; its instances are
        /// never parsed into. Order matters only if two types report the same code.
        /// </summary>
        private static BaseBluetoothCommand[] commands = {
            new ActivarDispenserCommand (),
            new ActivarSensorFluejoAireCommand (),
            new ActivarSwitchAerosolCommand (),
            new ActualizarDiaHoraCommand (),
            new BorrarMemoriaFlashCommand (),
            new ComandoEjecutadoCommand (),
            new ErrorComandoNoDefinidoCommand (),
            new ErrorCRCCommand (),
            new ErrorGeneralCommand (),
            new ErrorLongitudTramaCommand (),
            new ErrorValorNoCompletadoCommand (),
            new ErrorDispenserDesactivadoCommand (),
            new ErrorNoHayAerosolCommand (),
            new ErrorHoraFueraRangoCommand (),
            new ErrorDiaFueraRangoCommand (),
            new ErrorTramoFueraRangoCommand (),
            new ErrorExcesoDisparosCommand (),
            new ErrorBDAIncorrectoCommand (),
            new EscribirCalibracionSensorFlujoAireCommand (),
            new EscribirContadorDisparosCommand (),
            new EscribirContadorNoDisparosCommand (),
            new EscribirContraseniaBluettothCommand (),
            new EscribirFirmwareBluetoothCommand (),
            new EscribirNombreBluetoothCommand (),
            new EscribirTablaDisparosCommand (),
            new EscribirTablaIntervalosCommand (),
            new EscribirTiempoSalidaCommand (),
            new EscribirNumeroSerieCommand (),
            new IngrasarContrasenaComando (),
            new LeerCalibracionSensorComando (),
            new LeerContrasenaComando (),
            new LeerCRCCommand (),
            new LeerModeloMicroControladorCommand (),
            new LeerStatusGeneralComando (),
            new LeerTablaDisparosCommand (),
            new LeerTablaIntervalosCommand (),
            new LeerTiempoSalidaOnComando (),
            new LeerVersionBootloaderCommand (),
            new LeerVersionFirmwareCommand (),
            new PuffInmediaroCommand (),
            new ModoBootloaderCommand (),
            new SalirModoBootloaderCommand (),
        };
    }
}
