/*
 * Wifi command 269 carrying one ushort counter. Utils.ToUInt16 reads it from offset 0 and
 * Utils.GetBytes writes it back, and the constructor switches on AllowPreRecorded.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraContadorDisparos : BaseCommand
    {
        public const ushort COMANDO = 269;

        public ushort ContadorDisparos { get; set; }

        public EscrituraContadorDisparos()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            ContadorDisparos = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[0];

            // Combining with an empty array leaves only the encoded counter, so the output matches
            // the read offset 0.
            bytesR = Utils.Combine(bytesR, Utils.GetBytes(ContadorDisparos));

            return bytesR;
        }
    }
}
