/*
 * Wifi command 264 carrying a table of 12 ushort hours, two bytes each. Reading fills Horas from
 * consecutive offsets, and writing emits twelve entries padded with 0xffff.
 */
using ZaldaNex.com.utils;
using System;

namespace ZaldaNex.com.commands.wifi
{
    public class LecturaTablaConexion : BaseCommand
    {
        public const ushort COMANDO = 264;

        public ushort[] Horas { get; set; }

        public LecturaTablaConexion()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;

            Horas = new ushort[12];

            for (int i = 0; i < 12; i++)
            {
                // Offsets past the payload leave the entry at 0. An 8-byte payload fills Horas[0]
                // to Horas[3] and leaves the remaining eight at 0.
                if ((i * 2) < bytes.Length)
                {
                    Horas[i] = Utils.ToUInt16(bytes, (i * 2));
                }
            }
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[0];

            // A null Horas produces an empty payload instead of a padded table.
            if (Horas != null)
            {
                for (int i = 0; i < 12; i++)
                {
                    // With a 5-entry Horas, slots 5 to 11 are written as 0xffff.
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
