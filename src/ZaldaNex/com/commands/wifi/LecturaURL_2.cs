/*
 * Wifi command 71 whose whole payload is a URL string. Unlike command 39, it carries no separator
 * or port, and it is decoded by Utils.GetString and encoded by Utils.GetBytes.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaURL_2 : BaseCommand
    {
        public const ushort COMANDO = 71;

        public string URL { get; set; }

        public LecturaURL_2()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            URL = Utils.GetString(bytes);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(URL);
        }
    }
}
