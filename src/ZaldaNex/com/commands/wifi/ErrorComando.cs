/*
 * Wifi command code 85 with no fields. Reading just keeps the raw bytes in Mensaje, and writing
 * always yields an empty payload.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class ErrorComando : BaseCommand
    {
        public const ushort COMANDO = 85;

        public ErrorComando()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;

        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }
}
