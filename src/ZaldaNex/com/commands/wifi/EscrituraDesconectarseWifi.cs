/*
 * Wifi command 272 with no payload. Reading only keeps the raw bytes in Mensaje, and writing
 * always sends an empty array.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraDesconectarseWifi : BaseCommand
    {
        public const ushort COMANDO = 272;

        public EscrituraDesconectarseWifi()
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
