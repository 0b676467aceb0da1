/*
 * Wifi command 72 whose whole payload is a version string. It is turned into text by
 * Utils.GetString on read and back into bytes by Utils.GetBytes on write.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaVersion : BaseCommand
    {
        public const ushort COMANDO = 72;

        public string Version { get; set; }

        public LecturaVersion()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Version = Utils.GetString(bytes);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(Version);
        }
    }
}
