/*
 * Extension methods on byte arrays: a spaced hex dump, a readout of typed values joined by spaces,
 * and a 16-bit checksum.
 */
using System.Linq;
using Configurator.ImportExport;
using System.Collections.Generic;
using System.Text;

namespace System
{
    public static class ArrayTools
    {
        /// <summary>
        /// A null array gives an empty string. Each byte becomes two uppercase hex digits and a
        /// space, so {0x0A, 0xFF} gives "0A FF " with a trailing space.
        /// </summary>
        public static string ToHexString(this byte[] array)
        {
            if (array == null)
                return String.Empty;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
                sb.AppendFormat("{0:X2} ", array[i]);
            return sb.ToString();
        }

        /// <summary>
        /// Stops at arraySize values or when the next value would run past the end. An unsupported
        /// type has width 0, so it yields arraySize copies of "---".
        /// </summary>
        public static string ToStringArray(this byte[] array, TypeCode dataType, int arraySize, int offset = 0)
        {
            int startoffset = offset;
            int dataLen = TypeTools.GetTypeLength(dataType.ToString());
            int i = 0;
            List<string> res = new List<string>();
            while (startoffset + dataLen <= array.Length && i < arraySize)
            {
                res.Add(TypeTools.GetStringValue(array, dataType, ref startoffset));
                i++;
            }
            return String.Join(" ", res);
        }

        public static ushort CalcCRC16(this byte[] arr)
        {
            // Starts from 0, so an empty array returns 0.
            ushort crc = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                crc = (ushort)((byte)(crc >> 8) | (crc << 8));
                crc ^= arr[i];
                crc ^= (ushort)((byte)(crc & 0xFF) >> 4);
                crc ^= (ushort)((crc << 8) << 4);
                crc ^= (ushort)(((crc & 0xFF) << 4) << 1);
            }
            return crc;
        }
    }
}
