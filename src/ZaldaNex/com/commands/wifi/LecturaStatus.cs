/*
 * Wifi command 256 that decodes a fixed status record into ten properties and re-encodes them in
 * the same order. Reading needs a payload of at least 14 bytes, since the last field is byte 13.
 */
using ZaldaNex.com.utils;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaStatus : BaseCommand
    {
        public const ushort COMANDO = 256;

        public ushort Hora { get; set; }

        public byte Dia { get; set; }

        public ushort Tension { get; set; }

        public byte EstadoDispenser { get; set; }

        public byte EstadoSensorAire { get; set; }

        public byte EstadoSensorSwitch { get; set; }

        public ushort ContadorDisparos { get; set; }

        public ushort ContadorDisparosNoRealizados { get; set; }

        public byte LecturaSwitch1 { get; set; }

        public byte Alimentacion { get; set; }


        public LecturaStatus()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Layout: Hora at 0-1, Dia at 2, Tension at 3-4, then one-byte states at 5, 6 and 7.
            // ContadorDisparos is at 8-9, ContadorDisparosNoRealizados at 10-11, LecturaSwitch1 at
            // 12 and Alimentacion at 13.
            Hora = Utils.ToUInt16(bytes, 0);
            Dia = bytes[2];
            Tension = Utils.ToUInt16(bytes, 3);
            EstadoDispenser = bytes[5];
            EstadoSensorAire = bytes[6];
            EstadoSensorSwitch = bytes[7];
            ContadorDisparos = Utils.ToUInt16(bytes, 8);
            ContadorDisparosNoRealizados = Utils.ToUInt16(bytes, 10);
            LecturaSwitch1 = bytes[12];
            Alimentacion = bytes[13];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesRet = new byte[0];

            // The first Utils.GetBytes replaces the empty array. Each later step appends exactly
            // one field so the output reproduces the offsets read above. When adding a field,
            // insert it in both methods at the same position.
            bytesRet = Utils.GetBytes(Hora);
            bytesRet = Utils.Combine(bytesRet, new byte[] { Dia });
            bytesRet = Utils.Combine(bytesRet, Utils.GetBytes(Tension));
            bytesRet = Utils.Combine(bytesRet, new byte[] { EstadoDispenser });
            bytesRet = Utils.Combine(bytesRet, new byte[] { EstadoSensorAire });
            bytesRet = Utils.Combine(bytesRet, new byte[] { EstadoSensorSwitch });
            bytesRet = Utils.Combine(bytesRet, Utils.GetBytes(ContadorDisparos));
            bytesRet = Utils.Combine(bytesRet, Utils.GetBytes(ContadorDisparosNoRealizados));
            bytesRet = Utils.Combine(bytesRet, new byte[] { LecturaSwitch1 });
            bytesRet = Utils.Combine(bytesRet, new byte[] { Alimentacion });

            return bytesRet;
        }
    }
}
