namespace ZaldaNex.com.commands.bluetooth
{
    /// <summary>
    /// Bluetooth command codes, each the COMANDO of the class the control panel casts the reply
    /// to.
    /// </summary>
    public enum ConstanteBluetooth : ushort
    {
        OkRespuesta = ComandoEjecutadoCommand.COMANDO,
        ErrorRespuesta = ErrorGeneralCommand.COMANDO,
        CRCError = ErrorCRCCommand.COMANDO,
        LeerStatusGeneral = LeerStatusGeneralComando.COMANDO,
        LeerCalibracionSensor = LeerCalibracionSensorComando.COMANDO,
        LeerTiempoSalidaOn = LeerTiempoSalidaOnComando.COMANDO,
        LeerTablaDisparos = LeerTablaDisparosCommand.COMANDO,
        LeerTablaIntervalos = LeerTablaIntervalosCommand.COMANDO,
        /// <summary>
        /// The reply read is LeerContrasenaComando (0x110A), not the 0x3100 that sends the key.
        /// </summary>
        IngresarClaveDeBluetooth = LeerContrasenaComando.COMANDO,
        LeerVersionFirmware = LeerVersionFirmwareCommand.COMANDO,
        ActualizarDiaHora = ActualizarDiaHoraCommand.COMANDO,
        ActivarDispenser = ActivarDispenserCommand.COMANDO,
        ActivarSwitchAerosol = ActivarSwitchAerosolCommand.COMANDO,
        ActivarSensorFluejoAire = ActivarSensorFluejoAireCommand.COMANDO,
        EscribirContadorDisparos = EscribirContadorDisparosCommand.COMANDO,
        EscribirContadorNoDisparos = EscribirContadorNoDisparosCommand.COMANDO,
        EscribirCalibracionSensorFlujoAire = EscribirCalibracionSensorFlujoAireCommand.COMANDO,
        EscribirTiempoSalida = EscribirTiempoSalidaCommand.COMANDO,
        EscribirContraseña = EscribirContraseniaBluettothCommand.COMANDO,
        EscribirNombreBlutooth = EscribirNombreBluetoothCommand.COMANDO,
        PuffInmediato = PuffInmediaroCommand.COMANDO,
        Error0 = ErrorComandoNoDefinidoCommand.COMANDO,
        Error1 = ErrorLongitudTramaCommand.COMANDO,
        Error2 = ErrorValorNoCompletadoCommand.COMANDO,
        Error3 = ErrorDispenserDesactivadoCommand.COMANDO,
        Error4 = ErrorNoHayAerosolCommand.COMANDO,
        Error5 = ErrorHoraFueraRangoCommand.COMANDO,
        Error6 = ErrorDiaFueraRangoCommand.COMANDO,
        Error7 = ErrorTramoFueraRangoCommand.COMANDO,
        Error8 = ErrorExcesoDisparosCommand.COMANDO,
        Error9 = ErrorBDAIncorrectoCommand.COMANDO,
        /// <summary>
        /// Not in the source: no command carries this code, so the value only has to differ from
        /// the others.
        /// </summary>
        RepuestoCambiado = 0xFFFF
    }
}
