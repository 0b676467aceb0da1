/*
 * Wifi command 41 holding a ushort client id, a product byte and a uint serial number placed back
 * to back. Reading decodes them from fixed offsets, and writing appends them in the same order
 * through a list.
 */
using ZaldaNex.com.utils;
using System.Collections.Generic;
using System.Linq;


namespace ZaldaNex.com.commands.wifi
{
    public class EscrituraNumeroSerie : BaseCommand
    {
        public const ushort COMANDO = 41;

        public ushort IdentificacionClienteChange { get; set; }

        public byte IdentificacionProductoChange { get; set; }

        public uint NumeroSerieChange { get; set; }

        public EscrituraNumeroSerie()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            IdentificacionClienteChange = Utils.ToUInt16(bytes, 0);
            IdentificacionProductoChange = bytes[2];
            // The serial number starts at offset 3, right after the two-byte client id and the
            // product byte. The read side passes an extra false argument to Utils.ToUInt32, while
            // the write side uses plain Utils.GetBytes, so change both together.
            NumeroSerieChange = Utils.ToUInt32(bytes, 3, false);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Utils.GetBytes(IdentificacionClienteChange));
            bytes.Add(IdentificacionProductoChange);
            bytes.AddRange(Utils.GetBytes(NumeroSerieChange));


            return bytes.ToArray();
        }
    }
}
