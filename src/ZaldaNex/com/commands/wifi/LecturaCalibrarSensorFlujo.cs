/*
 * Wifi command 262 with a single Calibrar byte, read from payload byte 0 and written as one byte.
 * Unlike command 261, its constructor leaves AllowPreRecorded untouched.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaCalibrarSensorFlujo : BaseCommand
    {
        public const ushort COMANDO = 262;

        public byte Calibrar { get; set; }

        public LecturaCalibrarSensorFlujo()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Calibrar = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesRet = new byte[0];

            // Appending to an empty array produces exactly one byte.
            bytesRet = Utils.Combine(bytesRet, new byte[] { Calibrar });

            return bytesRet;
        }
    }
}
