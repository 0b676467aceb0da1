using System.Text;

namespace ZaldaNex.com.utils
{
    /// <summary>
    /// CRC-16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF, no reflection, no final XOR
    /// ("123456789" gives 0x29B1).
    /// </summary>
    public static class CRC16
    {
        public static ushort ComputeChecksum(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Checksum of the UTF-8 text; a null text counts as empty and gives 0xFFFF.
        /// </summary>
        public static ushort ComputeChecksum(string text)
        {
            return ComputeChecksum(Encoding.UTF8.GetBytes(text ?? ""));
        }
    }
}
