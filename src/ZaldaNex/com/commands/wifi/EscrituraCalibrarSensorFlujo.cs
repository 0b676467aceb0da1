/*
 * Wifi command 261 with a one-byte payload, Calibrar, read from byte 0 and written as a single
 * byte. The constructor also enables the inherited AllowPreRecorded flag.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraCalibrarSensorFlujo : BaseCommand
    {
        public const ushort COMANDO = 261;

        public byte Calibrar { get; set; }

        public EscrituraCalibrarSensorFlujo()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Calibrar = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesRet = new byte[0];

            // Appending to an empty array leaves exactly one byte, the Calibrar value.
            bytesRet = Utils.Combine(bytesRet, new byte[] { Calibrar });

            return bytesRet;
        }
    }
}
