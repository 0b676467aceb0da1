/*
 * Wifi command 263 carrying a table of 12 ushort hours at two bytes per entry, and
 * AllowPreRecorded is enabled. Reading fills Horas from consecutive offsets, and writing always
 * emits twelve entries.
 */
using ZaldaNex.com.utils;
using System;

namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraTablaConexion : BaseCommand
    {
        public const ushort COMANDO = 263;

        public ushort[] Horas { get; set; }

        public EscrituraTablaConexion()
        {
            Comando = COMANDO;
            AllowPreRecorded = true;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;

            Horas = new ushort[12];

            for (int i = 0; i < 12; i++)
            {
                // Entries whose offset lies past the payload stay 0. For a 6-byte payload only
                // Horas[0] to Horas[2] are filled and the other nine remain 0.
                if ((i * 2) < bytes.Length)
                {
                    Horas[i] = Utils.ToUInt16(bytes, (i * 2));
                }
            }
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytesR = new byte[0];

            for (int i = 0; i < 12; i++)
            {
                // Missing entries are padded with 0xffff. With a 3-entry Horas, slots 3 to 11 are
                // written as 0xffff.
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
