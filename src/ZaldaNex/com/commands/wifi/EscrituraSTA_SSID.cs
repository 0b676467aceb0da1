/*
 * Wifi command 35 whose whole payload is the SSID string. It is decoded with Utils.GetString and
 * encoded with Utils.GetBytes.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraSTA_SSID : BaseCommand
    {
        public const ushort COMANDO = 35;

        public string SSID { get; set; }

        public EscrituraSTA_SSID()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // A null result is stored as it is, with no empty-string substitution.
            SSID = Utils.GetString(bytes);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(SSID);
        }
    }
}
