/*
 * Wifi command 257 holding a ushort hour at payload offset 0 and a day byte at offset 2. Both are
 * decoded on read and written back in the same order.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraDiaHora : BaseCommand
    {
        public const ushort COMANDO = 257;

        public ushort Hora { get; set; }

        public byte Dia { get; set; }

        public EscrituraDiaHora()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Hora = Utils.ToUInt16(bytes, 0);
            Dia = bytes[2];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesRet = new byte[0];

            // Hora is encoded first and replaces the empty array. Dia is then appended so it lands
            // at offset 2 for the reader.
            bytesRet = Utils.GetBytes(Hora);
            bytesRet = Utils.Combine(bytesRet, new byte[] { Dia });

            return bytesRet;
        }
    }
}
