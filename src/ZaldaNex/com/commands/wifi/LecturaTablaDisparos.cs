/*
 * Wifi command 268 carrying a day byte, a segment byte and 84 ushort hours. The table is decoded
 * only from a full-size payload, and writing emits the two header bytes followed by the table.
 */
using ZaldaNex.com.utils;
using System;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaTablaDisparos : BaseCommand
    {
        public const ushort COMANDO = 268;

        public byte Dia { get; set; }

        public byte Segmento { get; set; }

        public ushort[] Horas { get; set; }

        public LecturaTablaDisparos()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Dia = bytes[0];
            Segmento = bytes[1];
            Horas = new ushort[84];
            // 170 bytes is the 2-byte header plus 84 two-byte entries. Any other length keeps
            // every Horas entry at 0, while Dia and Segmento are still read from bytes 0 and 1.
            if (bytes.Length == 170)
            {
                for (int i = 0; i < 84; i++)
                {
                    if ((i * 2) < bytes.Length)
                    {
                        // Entry i starts at offset 2*i + 2, so Horas[1] is read from bytes 4 and
                        // 5.
                        Horas[i] = Utils.ToUInt16(bytes, (i * 2) + 2);
                    }
                }
            }
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[0];

            bytesR = Utils.Combine(bytesR, new byte[] { Dia });
            bytesR = Utils.Combine(bytesR, new byte[] { Segmento });

            // A null Horas leaves only the two header bytes. Otherwise the table is padded with
            // 0xffff up to 84 entries.
            if (Horas != null)
            {
                for (int i = 0; i < 84; i++)
                {
                    if (i < Horas.Length)
                    {
                        bytesR = Utils.Combine(bytesR, Utils.GetBytes(Horas[i]));
                    }
                    else
                    {
                        bytesR = Utils.Combine(bytesR, Utils.GetBytes(Convert.ToUInt16(0xffff)));
                    }
                }
            }
            return bytesR;
        }
    }
}
