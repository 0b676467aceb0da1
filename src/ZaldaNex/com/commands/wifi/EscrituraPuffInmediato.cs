/*
 * Wifi command 271 with no payload. Reading only stores the raw bytes in Mensaje, and writing
 * always returns an empty array.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraPuffInmediato : BaseCommand
    {
        public const ushort COMANDO = 271;

        public EscrituraPuffInmediato()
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
