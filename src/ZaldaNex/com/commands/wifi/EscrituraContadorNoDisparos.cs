/*
 * Wifi command 270 holding a single ushort counter. It is decoded from offset 0 by Utils.ToUInt16,
 * encoded by Utils.GetBytes, and the constructor enables AllowPreRecorded.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraContadorNoDisparos : BaseCommand
    {
        public const ushort COMANDO = 270;

        public ushort ContadorNoDisparos { get; set; }

        public EscrituraContadorNoDisparos()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            ContadorNoDisparos = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[0];

            // Appending to an empty array yields just the encoded counter, which lines up with the
            // offset used when reading.
            bytesR = Utils.Combine(bytesR, Utils.GetBytes(ContadorNoDisparos));

            return bytesR;
        }
    }
}
