/*
 * Wifi command 73 with no payload. Reading only stores the raw bytes in Mensaje, and writing
 * always returns an empty array.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class PlacaOnline : BaseCommand
    {
        public const ushort COMANDO = 73;

        public PlacaOnline()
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
