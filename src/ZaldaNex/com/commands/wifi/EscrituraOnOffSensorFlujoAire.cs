/*
 * Wifi command 259 with a single state byte, EstadoSensorAire. It is read from payload byte 0 and
 * written back as one byte, and the constructor turns on AllowPreRecorded.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraOnOffSensorFlujoAire : BaseCommand
    {
        public const ushort COMANDO = 259;

        public byte EstadoSensorAire { get; set; }

        public EscrituraOnOffSensorFlujoAire()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            EstadoSensorAire = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[0];

            // Combining with an empty array gives exactly one byte, the state value.
            bytesR = Utils.Combine(bytesR, new byte[] { EstadoSensorAire });

            return bytesR;
        }
    }
}
