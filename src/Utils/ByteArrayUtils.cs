/*
 * Converts byte arrays to uppercase hex strings through a precomputed table, and converts hex
 * strings back by parsing each two-character pair.
 */
using System.Globalization;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class ByteArrayUtils
    {
        private static readonly uint[] _lookup32 = CreateLookup32();

        private static uint[] CreateLookup32()
        {
            var result = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                string s = i.ToString("X2");
                // Packs both "X2" digits into one entry, the first in the low 16 bits and the
                // second in the high 16; for 171, "AB" stores 'A' + ('B' << 16).
                result[i] = ((uint)s[0]) + ((uint)s[1] << 16);
            }
            return result;
        }

        public static string ToHexString(this byte[] bytes)
        {
            var lookup32 = _lookup32;
            var result = new char[bytes.Length * 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // The low half fills the even slot and the shifted high half fills the odd slot.
                var val = lookup32[bytes[i]];
                result[2 * i] = (char)val;
                result[2 * i + 1] = (char)(val >> 16);
            }
            return new string(result);
        }

        public static byte[] ToByteArrayFromHexString(this string hex)
        {
            // Halving the length drops a trailing odd character; HexNumber accepts either case.
            byte[] arr = new byte[hex.Length >> 1];

            for (int i = arr.Length - 1; i >= 0; --i)
            {
                arr[i] = (byte)((byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber)));
            }

            return arr;
        }
    }
}
