/*
 * Wifi command 33 whose entire payload is the SSID. Utils.GetString turns it into text on read and
 * Utils.GetBytes turns it back into bytes on write.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraAP_SSID : BaseCommand
    {
        public const ushort COMANDO = 33;

        public string SSID { get; set; }

        public EscrituraAP_SSID()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Unlike the password commands, a null result from Utils.GetString is kept as it is.
            SSID = Utils.GetString(bytes);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(SSID);
        }
    }
}
