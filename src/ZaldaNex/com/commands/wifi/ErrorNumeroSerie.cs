/*
 * Wifi command code 81 with no decoded fields. Reading keeps the raw bytes in Mensaje, and writing
 * always returns an empty byte array.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class ErrorNumeroSerie : BaseCommand
    {
        public const ushort COMANDO = 81;

        public ErrorNumeroSerie()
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
