/*
 * Wifi command 67 whose entire payload is the SSID string. It is converted with Utils.GetString on
 * read and Utils.GetBytes on write.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaSTA_SSID : BaseCommand
    {
        public const ushort COMANDO = 67;

        public string SSID { get; set; }

        public LecturaSTA_SSID()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // A null result is stored as it is.
            SSID = Utils.GetString(bytes);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(SSID);
        }
    }
}
