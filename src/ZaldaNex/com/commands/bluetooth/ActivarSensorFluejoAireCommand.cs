/*
 * Bluetooth command 8451 with a one-byte payload. Activar is taken from payload byte 0 on read and
 * sent back as a one-element array on write.
 */
using ZaldaNex.com.utils;


namespace ZaldaNex.com.commands.bluetooth
{
    public class ActivarSensorFluejoAireCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 8451;

        public byte Activar { get; set; }

        public ActivarSensorFluejoAireCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Bytes past the first are ignored apart from the raw copy stored in Mensaje.
            Activar = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[1];

            bytesR[0] = Activar;

            return bytesR;
        }
    }
}
