/*
 * Wifi command 69 whose entire payload is a URL string. Unlike command 37, it has no zero
 * separator or port, and the text goes through Utils.GetString on read and Utils.GetBytes on
 * write.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaURL_Dinamico : BaseCommand
    {
        public const ushort COMANDO = 69;

        public string URL { get; set; }

        public LecturaURL_Dinamico()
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
