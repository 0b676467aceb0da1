/*
 * Wifi command 66 whose whole payload is a password string. It is decoded with Utils.GetString and
 * encoded with Utils.GetBytes.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaAP_Password : BaseCommand
    {
        public const ushort COMANDO = 66;

        public string Password { get; set; }

        public LecturaAP_Password()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Password = Utils.GetString(bytes);
            // A null decode result becomes an empty string, so Password is non-null after a read.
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
