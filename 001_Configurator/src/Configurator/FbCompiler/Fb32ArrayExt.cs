/*
 * Writes bool, byte, ushort, uint, float, DateTime and byte-array values into a preallocated
 * buffer at a cursor passed by ref. Each write checks bounds first and then advances the cursor,
 * so successive calls lay values end to end. Multi-byte numbers are converted by BitConverterExt
 * using the caller's endianness flag, and a CRC16 checksum over a prefix of the buffer is also
 * provided.
 */
using System;
using System.Linq;

namespace Configurator.FbCompiler
{
    public static class Fb32ArrayExt
    {
        private static void CheckRanges(byte[] arr, int pos, int datalen)
        {
            if (pos + datalen > arr.Length)
                throw new ArgumentOutOfRangeException(string.Format("Unable to push {0} bytes to array of length {1} at position {2}", datalen, arr.Length, pos));
        }
        /// <summary>
        /// Bounds are checked before pack runs, so a failing write throws without touching the
        /// array or moving pos; e.g. length 8, pos 6, datalen 4 gives 10 &gt; 8 and throws.
        /// </summary>
        private static void Push(byte[] arr, int datalen, Action<int> pack, ref int pos)
        {
            CheckRanges(arr, pos, datalen);
            pack(pos);
            pos += datalen;
        }
        /// <summary>
        /// toBigEndian is ignored here and in the byte overload, since a single byte has no byte
        /// order.
        /// </summary>
        public static void Push(this byte[] arr, bool d, ref int pos, bool toBigEndian)
        {
            Push(arr, 1, p =>
            {
                arr[p] = (d) ? ((byte)1) : ((byte)0);
            }, ref pos);
        }
        public static void Push(this byte[] arr, byte d, ref int pos, bool toBigEndian)
        {
            Push(arr, 1, p =>
            {
                arr[p] = d;
            }, ref pos);
        }
        public static void Push(this byte[] arr, ushort d, ref int pos, bool toBigEndian)
        {
            Push(arr, BitConverterExt.GetBytes(d, toBigEndian), ref pos);
        }
        public static void Push(this byte[] arr, uint d, ref int pos, bool toBigEndian)
        {
            Push(arr, BitConverterExt.GetBytes(d, toBigEndian), ref pos);
        }
        public static void Push(this byte[] arr, DateTime d, ref int pos, bool toBigEndian)
        {
            // DateTime.MinValue is written as 0 rather than converted.
            Push(arr, (d == DateTime.MinValue) ? 0 : d.ToUnixTime(), ref pos, toBigEndian);
        }
        public static void Push(this byte[] arr, byte[] d, ref int pos)
        {
            CheckRanges(arr, pos, d.Length);
            d.CopyTo(arr, pos);
            pos += d.Length;
        }
        public static void Push(this byte[] arr, float d, ref int pos, bool toBigEndian)
        {
            Push(arr, BitConverterExt.GetBytes(d, toBigEndian), ref pos);
        }
        /// <summary>
        /// Chunks are checked one at a time, so an overflow midway leaves the earlier chunks
        /// written and pos already past them.
        /// </summary>
        public static void Push(this byte[] arr, System.Collections.Generic.IEnumerable<byte[]> d, ref int pos)
        {
            foreach (var x in d)
            {
                arr.Push(x, ref pos);
            }
        }
        /// <summary>
        /// Covers only the first min(arr.Length, len) bytes, starting from 0, and folds each byte
        /// into the 16-bit value with swap, xor and shift steps.
        /// </summary>
        public static UInt16 CalcCRC16(this byte[] arr, int len)
        {
            UInt16 CRC = 0;  //Initial value
            for (int i = 0; i < Math.Min(arr.Length, len); i++)
            {
                {
                    CRC = (UInt16)((byte)(CRC >> 8) | (CRC << 8));
                    CRC ^= arr[i];
                    CRC ^= (UInt16)((byte)(CRC & 0xff) >> 4);
                    CRC ^= (UInt16)(CRC << 8 << 4);
                    CRC ^= (UInt16)((CRC & 0xff) << 4 << 1);
                }
            }
            return CRC;
        }
    }

}
