/*
 * Wifi command 68 whose whole payload is a password string. It is decoded by Utils.GetString and
 * encoded by Utils.GetBytes.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaSTA_Password : BaseCommand
    {
        public const ushort COMANDO = 68;

        public string Password { get; set; }

        public LecturaSTA_Password()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Password = Utils.GetString(bytes);
            // Null from the decoder is replaced by an empty string, so Password is non-null after
            // a read.
            if (Password == null)
            {
                Password = "";
            }
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(Password);
        }
    }
}
