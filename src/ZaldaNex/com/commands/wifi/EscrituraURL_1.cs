/*
 * Wifi command 38 that pairs a URL string with a ushort port. The layout is the URL bytes, one
 * zero byte, then the port bytes.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraURL_1 : BaseCommand
    {
        public const ushort COMANDO = 38;

        public string URL { get; set; }

        public ushort Port { get; set; }

        public EscrituraURL_1()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // The first zero byte splits the payload. For a zero at index 3, URL comes from
            // Utils.SubArray(bytes, 0, 3) and Port from offset 4. With no zero byte, URL and Port
            // keep their previous values.
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == 0)
                {
                    URL = Utils.GetString(Utils.SubArray(bytes, 0, i));
                    Port = Utils.ToUInt16(bytes, i + 1);
                    break;
                }
            }

        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = null;

            bytesR = Utils.GetBytes(URL);
            // new byte[1] is a single zero byte, the separator the reader searches for.
            bytesR = Utils.Combine(bytesR, new byte[1]);
            bytesR = Utils.Combine(bytesR, Utils.GetBytes(Port));

            return bytesR;
        }
    }
}
