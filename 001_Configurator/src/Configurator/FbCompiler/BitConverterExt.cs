/*
 * Converts primitive values to byte arrays in a chosen byte order, whatever the host's own order
 * is. Each type has three extension methods: GetBytes with a flag, and GetBytesLE and GetBytesBE
 * fixed to little or big endian. All three take BitConverter's host-order bytes and pass them
 * through SwapTo, which reverses them only when the host order differs from the requested one.
 */
using System;
using System.Linq;

namespace Configurator.FbCompiler
{
    public static class BitConverterExt
    {
        /// <summary>
        /// Reverses exactly when the host order is not the requested one. On a little-endian host,
        /// ToBigEndian true makes the condition true and the array is reversed, while false leaves
        /// it as is; a big-endian host works the other way round. The reversed result is a new
        /// array built by LINQ, and the unswapped result is the input array itself.
        /// </summary>
        private static byte[] SwapTo(byte[] d, bool ToBigEndian)
        {
            if (BitConverter.IsLittleEndian == ToBigEndian)
            {
                return d.Reverse().ToArray();
            }
            else
                return d;
        }
        /// <summary>
        /// A bool yields a single byte, so byte order has no effect and all three bool methods
        /// return the same content.
        /// </summary>
        public static byte[] GetBytes(this bool b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this bool b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this bool b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        /// <summary>
        /// The byte is widened to short first, so the result is two bytes, not one: 0x05 gives 05
        /// 00 as little endian and 00 05 as big endian.
        /// </summary>
        public static byte[] GetBytes(this byte b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes((short)b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this byte b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes((short)b), false);
        }
        public static byte[] GetBytesBE(this byte b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes((short)b), true);
        }
        /// <summary>
        /// A char is encoded as its two-byte UTF-16 code unit: 'A' (0x0041) gives 41 00 little
        /// endian and 00 41 big endian.
        /// </summary>
        public static byte[] GetBytes(this char b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this char b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this char b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        /// <summary>
        /// The whole eight-byte IEEE 754 image is reversed as one unit, so in big-endian output the
        /// byte holding the sign bit comes first.
        /// </summary>
        public static byte[] GetBytes(this double b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this double b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this double b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        /// <summary>
        /// Four bytes, reordered the same way as double.
        /// </summary>
        public static byte[] GetBytes(this float b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this float b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this float b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        /// <summary>
        /// Example: 1 gives 01 00 00 00 from GetBytesLE and 00 00 00 01 from GetBytesBE; on a
        /// little-endian host only the BE form is reversed.
        /// </summary>
        public static byte[] GetBytes(this int b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this int b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this int b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        /// <summary>
        /// Eight bytes in two's complement, so -1 gives eight FF bytes in either order.
        /// </summary>
        public static byte[] GetBytes(this long b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this long b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this long b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        public static byte[] GetBytes(this short b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this short b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this short b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        /// <summary>
        /// Unsigned types give the same bytes as the signed type of equal width with the same bit
        /// pattern; uint 0x01020304 gives 04 03 02 01 little endian and 01 02 03 04 big endian.
        /// </summary>
        public static byte[] GetBytes(this uint b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this uint b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this uint b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        public static byte[] GetBytes(this ulong b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this ulong b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this ulong b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
        public static byte[] GetBytes(this ushort b, bool ToBigEndian)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), ToBigEndian);
        }
        public static byte[] GetBytesLE(this ushort b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), false);
        }
        public static byte[] GetBytesBE(this ushort b)
        {
            return BitConverterExt.SwapTo(BitConverter.GetBytes(b), true);
        }
    }
}
