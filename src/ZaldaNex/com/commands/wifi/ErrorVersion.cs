/*
 * Wifi command code 84 with no fields. Reading only stores the raw bytes in Mensaje, and writing
 * always yields an empty payload.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class ErrorVersion : BaseCommand
    {
        public const ushort COMANDO = 84;

        public ErrorVersion()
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
