/*
 * Wifi command 65 whose entire payload is the SSID text. It is decoded by Utils.GetString and
 * encoded by Utils.GetBytes.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaAP_SSID : BaseCommand
    {
        public const ushort COMANDO = 65;

        public string SSID { get; set; }

        public LecturaAP_SSID()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // No null substitution here, unlike the password commands.
            SSID = Utils.GetString(bytes);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(SSID);
        }
    }
}
