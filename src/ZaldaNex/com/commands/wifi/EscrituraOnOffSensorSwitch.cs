/*
 * Wifi command 260 carrying one state byte, EstadoSensorSwitch. It is taken from payload byte 0 on
 * read and emitted as a single byte on write, and AllowPreRecorded is enabled in the constructor.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraOnOffSensorSwitch : BaseCommand
    {
        public const ushort COMANDO = 260;

        public byte EstadoSensorSwitch { get; set; }

        public EscrituraOnOffSensorSwitch()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            EstadoSensorSwitch = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[0];

            // Appending to an empty array yields a one-byte payload holding the state.
            bytesR = Utils.Combine(bytesR, new byte[] { EstadoSensorSwitch });


            return bytesR;
        }
    }
}
