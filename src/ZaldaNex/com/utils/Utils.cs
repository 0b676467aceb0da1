using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ZaldaNex.com.utils
{
    /// <summary>
    /// Byte and text helpers for the Wi-Fi and Bluetooth frames. Numbers in frames are big-endian
    /// (GetBytes, ToUInt16, ToUInt32 with false); ToUInt32 with true reads little-endian, the order
    /// of the BLE advertisement data. Text is UTF-8. Reads past the end of an array throw.
    /// </summary>
    public static class Utils
    {
        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            return (ushort)((value[startIndex] << 8) | value[startIndex + 1]);
        }

        public static uint ToUInt32(byte[] value, int startIndex, bool littleEndian)
        {
            if (littleEndian)
            {
                return (uint)(value[startIndex] | (value[startIndex + 1] << 8) | (value[startIndex + 2] << 16) | (value[startIndex + 3] << 24));
            }
            return (uint)((value[startIndex] << 24) | (value[startIndex + 1] << 16) | (value[startIndex + 2] << 8) | value[startIndex + 3]);
        }

        public static byte[] GetBytes(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] GetBytes(uint value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static byte[] GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static string GetString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Copies the text into target at offset, cut to the room left; the rest is unchanged.
        /// </summary>
        public static void SetString(byte[] target, string value, int offset)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Array.Copy(bytes, 0, target, offset, Math.Min(bytes.Length, target.Length - offset));
        }

        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] bytes = new byte[first.Length + second.Length];
            Array.Copy(first, bytes, first.Length);
            Array.Copy(second, 0, bytes, first.Length, second.Length);
            return bytes;
        }

        public static byte[] SubArray(byte[] data, int index, int length)
        {
            byte[] bytes = new byte[length];
            Array.Copy(data, index, bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// Two hex digits per byte: "00000008" gives 00 00 00 08.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Device weekday: Monday 1 ... Sunday 7.
        /// </summary>
        public static int GetDay(DateTime local)
        {
            return local.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)local.DayOfWeek;
        }

        /// <summary>
        /// Seconds since local midnight.
        /// </summary>
        public static int GetSeconds(DateTime local)
        {
            return (int)local.TimeOfDay.TotalSeconds;
        }

        /// <summary>
        /// "" for a missing key or a null value.
        /// </summary>
        public static string GetVal(IDictionary<string, string> data, string key)
        {
            string value;
            return data.TryGetValue(key, out value) && value != null ? value : "";
        }
    }
}
