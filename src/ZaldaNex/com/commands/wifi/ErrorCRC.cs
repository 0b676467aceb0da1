/*
 * Wifi command code 82 with no decoded content. Reading only stores the raw bytes in Mensaje, and
 * writing always returns an empty payload.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class ErrorCRC : BaseCommand
    {
        public const ushort COMANDO = 82;

        public ErrorCRC()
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
