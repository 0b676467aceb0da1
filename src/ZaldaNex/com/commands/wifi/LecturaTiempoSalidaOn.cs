/*
 * Wifi command 266 holding one ushort time value. It is decoded from offset 0 with Utils.ToUInt16
 * and encoded with Utils.GetBytes.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaTiempoSalidaOn : BaseCommand
    {
        public const ushort COMANDO = 266;

        public ushort Tiempo { get; set; }

        public LecturaTiempoSalidaOn()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Tiempo = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            // The payload is just the encoded ushort, which matches the read offset 0.
            return Utils.GetBytes(Tiempo);
        }
    }
}
