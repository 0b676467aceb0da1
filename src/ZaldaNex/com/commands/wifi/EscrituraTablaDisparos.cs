/*
 * Wifi command 267 carrying a day byte, a segment byte and a table of 84 ushort hours, with
 * AllowPreRecorded enabled. Reading decodes the table only from a full-size payload. Writing
 * always emits the two header bytes followed by 84 entries.
 */
using ZaldaNex.com.utils;
using System;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraTablaDisparos : BaseCommand
    {
        public const ushort COMANDO = 267;

        public byte Dia { get; set; }

        public byte Segmento { get; set; }

        public ushort[] Horas { get; set; }

        public EscrituraTablaDisparos()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Dia = bytes[0];
            Segmento = bytes[1];
            Horas = new ushort[84];
            // 170 is 2 header bytes plus 84 entries of 2 bytes each. Any other length leaves every
            // Horas entry at 0, though Dia and Segmento are still read.
            if (bytes.Length == 170)
            {
                for (int i = 0; i < 84; i++)
                {
                    if ((i * 2) < bytes.Length)
                    {
                        // Entry i sits at offset 2*i + 2, so Horas[0] comes from bytes 2 and 3 and
                        // Horas[83] from bytes 168 and 169.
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

            for (int i = 0; i < 84; i++)
            {

                // Entries beyond Horas.Length are written as 0xffff, so the table always has 84
                // slots.
                if (i < Horas.Length)
                {
                    bytesR = Utils.Combine(bytesR, Utils.GetBytes(Horas[i]));
                }
                else
                {
                    bytesR = Utils.Combine(bytesR, Utils.GetBytes(Convert.ToUInt16(0xffff)));
                }
            }
            return bytesR;
        }
    }
}
