/*
 * Checks Utils' conversions between integers and byte arrays, the CRC16 check value, and a
 * shot-table command written to bytes and read back. The assembly attribute below switches off
 * parallel runs for every test class in this assembly.
 */
using System.Text;
using Xunit;
using ZaldaNex.com.utils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZaldaNex.Tests
{
    /// <summary>
    /// Byte orders and CRC.
    /// </summary>
    public class CodecTests
    {
        [Fact]
        public void Utils_byte_orders_round_trip()
        {
            // GetBytes puts the most significant byte first.
            Assert.Equal(new byte[] { 0x12, 0x34 }, Utils.GetBytes((ushort)0x1234));
            Assert.Equal(0x1234, Utils.ToUInt16(Utils.GetBytes((ushort)0x1234), 0));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Utils.GetBytes(0x01020304u));
            Assert.Equal(0x01020304u, Utils.ToUInt32(Utils.GetBytes(0x01020304u), 0, false));
            // With true and offset 1, the four bytes 4, 3, 2, 1 are read in reverse order, giving
            // 0x01020304; the leading 9 is skipped.
            Assert.Equal(0x01020304u, Utils.ToUInt32(new byte[] { 9, 4, 3, 2, 1 }, 1, true));
        }

        [Fact]
        public void Utils_ToUInt16_past_the_end_throws()
        {
            // Offset 2 of a three-byte array would need index 3 for the second byte.
            Assert.Throws<IndexOutOfRangeException>(() => Utils.ToUInt16(new byte[] { 1, 2, 3 }, 2));
        }

        [Fact]
        public void CRC16_gives_the_CCITT_FALSE_check_value()
        {
            // "123456789" is the standard check input for CRC algorithms.
            Assert.Equal(0x29B1, CRC16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void A_written_shot_table_reads_back_with_its_day_slot_and_entries()
        {
            // A table with a single entry, 1800, is written for day 3 and slot 2.
            byte[] frame = new ZaldaNex.com.commands.bluetooth.EscribirTablaDisparosCommand { Dia = 3, Tramo = 2, Tabla = new ushort[] { 1800 } }.WriteBytes();
            ZaldaNex.com.commands.bluetooth.EscribirTablaDisparosCommand read = new ZaldaNex.com.commands.bluetooth.EscribirTablaDisparosCommand();
            read.ReadBytes(frame);
            // The table read back has two entries, the written 1800 followed by 0xFFFF; the object
            // arrays let one assertion compare day, slot and table element by element.
            Assert.Equal(new object[] { (byte)3, (byte)2, new ushort[] { 1800, 0xFFFF } }, new object[] { read.Dia, read.Tramo, read.Tabla });
        }
    }
}
