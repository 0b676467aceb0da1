/*
 * Wifi command 265 carrying one ushort time value. It is read from offset 0 and encoded with
 * Utils.GetBytes, and the constructor enables AllowPreRecorded.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraTiempoSalidaOn : BaseCommand
    {
        public const ushort COMANDO = 265;

        public ushort Tiempo { get; set; }

        public EscrituraTiempoSalidaOn()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Tiempo = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            // The payload is just the encoded ushort, matching the single read at offset 0.
            return Utils.GetBytes(Tiempo);
        }
    }
}
