/*
 * Wifi command code 512 that carries no decoded data. Reading only stores the raw bytes in
 * Mensaje, and writing always returns an empty array.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class ErrorCommand : BaseCommand
    {
        public const ushort COMANDO = 512;

        public ErrorCommand()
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
