/*
 * Bluetooth command 8448 that packs a day byte and a ushort hour. Dia sits at payload byte 0 and
 * Hora is read from offset 1, and writing rebuilds the same order.
 */
using ZaldaNex.com.utils;


namespace ZaldaNex.com.commands.bluetooth
{
    public class ActualizarDiaHoraCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 8448;

        public byte Dia { get; internal set; }

        public ushort Hora { get; internal set; }


        public ActualizarDiaHoraCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            Dia = bytes[0];
            // Hora starts right after Dia, which is the reverse of the wifi EscrituraDiaHora
            // layout, where the hour comes first.
            Hora = Utils.ToUInt16(bytes, 1);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] bytes = new byte[1];

            bytes[0] = Dia;
            // Puts Dia ahead of the encoded Hora so the output matches the offsets read above.
            bytes = Utils.Combine(bytes, Utils.GetBytes(Hora));

            return bytes;
        }
    }
}
