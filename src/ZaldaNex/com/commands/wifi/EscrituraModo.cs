/*
 * Wifi command 40 carrying one mode byte. Modo is payload byte 0 on read and becomes a single-byte
 * array on write.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraModo : BaseCommand
    {
        public const ushort COMANDO = 40;

        public byte Modo { get; set; }

        public EscrituraModo()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Modo = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[] { Modo };
        }
    }
}
