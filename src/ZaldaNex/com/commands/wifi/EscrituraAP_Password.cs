/*
 * Wifi command 34 whose whole payload is a password string. Utils.GetString decodes it on read and
 * Utils.GetBytes encodes it on write.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraAP_Password : BaseCommand
    {
        public const ushort COMANDO = 34;

        public string Password { get; set; }

        public EscrituraAP_Password()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Password = Utils.GetString(bytes);
            // A null decode result is replaced with an empty string, so Password is non-null after
            // any read.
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
