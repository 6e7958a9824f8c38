/*
 * Converts between strings and bytes with Encoding.Default: it reads text that ends at a zero byte
 * or a byte limit, and writes text into a fixed-size, zero-padded block.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace System
{
    public static class StringTools
    {
        public static string GetBytesString(this byte[] bytes, int offset = 0, int maxlen = Int32.MaxValue)
        {
            // maxlen counts bytes after offset, and reading stops at the first zero byte.
            return Encoding.Default.GetString(bytes.Skip(offset).TakeWhile((x, i) => x != 0 && i < maxlen).ToArray());
        }

        public static string GetBytesVarString(this byte[] bytes, int offset = 0, int maxlen = Int32.MaxValue)
        {
            // Zero bytes stay in the text; only offset and maxlen limit it.
            return Encoding.Default.GetString(bytes.Skip(offset).TakeWhile((x, i) => i < maxlen).ToArray());
        }

        public static byte[] GetStringBytes(this string str, int fixedSize)
        {
            List<byte> bytes = new List<byte>();
            if (!string.IsNullOrEmpty(str))
                bytes.AddRange(Encoding.Default.GetBytes(str));
            // Cuts at a byte count, not a character boundary. Shorter text is padded with zeros:
            // "abc" with size 5 gives 61 62 63 00 00.
            if (bytes.Count > fixedSize)
                return bytes.Take(fixedSize).ToArray();
            for (int i = bytes.Count; i < fixedSize; i++)
                bytes.Add(0);
            return bytes.ToArray();
        }
    }
}
