/*
 * Bluetooth command 8450 carrying a single byte. Activar comes from payload byte 0 when reading
 * and is emitted as a one-byte array when writing.
 */
using ZaldaNex.com.utils;


namespace ZaldaNex.com.commands.bluetooth
{
    public class ActivarSwitchAerosolCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 8450;

        public byte Activar { get; set; }

        public ActivarSwitchAerosolCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Only the first byte is decoded. The rest of the payload is kept only in Mensaje.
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
