/*
 * Wifi command code 83 with no fields. Reading only stores the raw bytes in Mensaje, and writing
 * always produces an empty payload.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class ErrorLongitud : BaseCommand
    {
        public const ushort COMANDO = 83;

        public ErrorLongitud()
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
