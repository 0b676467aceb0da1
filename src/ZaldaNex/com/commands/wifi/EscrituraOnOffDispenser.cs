/*
 * Wifi command 258 carrying one dispenser state byte. It is read from payload byte 0 and written
 * as a single byte, and the constructor enables AllowPreRecorded.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraOnOffDispenser : BaseCommand
    {
        public const ushort COMANDO = 258;

        public byte EstadoDispenser { get; set; }

        public EscrituraOnOffDispenser()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            EstadoDispenser = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesRet = new byte[0];

            // Appending to an empty array leaves one byte, EstadoDispenser.
            bytesRet = Utils.Combine(bytesRet, new byte[] { EstadoDispenser });

            return bytesRet;
        }
    }
}
