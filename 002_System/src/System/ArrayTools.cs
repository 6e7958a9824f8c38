/*
 * Byte-array and list extensions: hex dumping, decoding a run of typed values to text, a 16-bit
 * checksum and filtered removal. ToStringArray relies on TypeTools for each value's width and
 * text, so the two must agree.
 */
using System.Collections.Generic;

namespace System
{
  public static class ArrayTools
  {
    //---------------------------------------------------------------------------
    public static string ToHexString(this byte[] array)
    {
      if (array == null)
        return string.Empty;

      // Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives "0A FF "
      // with a trailing space.
      var ret = new Text.StringBuilder();
      for (int i = 0; i < array.Length; i++)
        ret.AppendFormat("{0:X2} ", array[i]);

      return ret.ToString();
    }
    //---------------------------------------------------------------------------
    public static string ToStringArray(this byte[] array, TypeCode dataType, int arraySize, int offset = 0)
    {
      int i = offset;
      int dataSize = TypeTools.GetTypeLength(dataType.ToString());

      int cnt = 0;
      var retAr = new List<string>();
      // Stops after arraySize values or when the next value would pass the end: 6 bytes of Int16
      // from offset 0 give values at 0, 2 and 4.
      while ((i + dataSize) <= array.Length && cnt < arraySize)
      {
        retAr.Add(TypeTools.GetStringValue(array, dataType, ref i));
        cnt++;
      }
      return string.Join(" ", retAr);
    }
    //---------------------------------------------------------------------------
    public static UInt16 CalcCRC16(this byte[] arr)
    {
      // Starts at zero, then byte-swaps and XOR-shifts once per byte; an empty array gives 0.
      UInt16 crc = 0x0000;
      for (int i = 0; i < arr.Length; i++)
      {
        crc = (UInt16)((crc >> 8) | (crc << 8));
        crc = (UInt16)(crc ^ arr[i]);
        crc = (UInt16)(crc ^ ((crc & 0xff) >> 4));
        crc = (UInt16)(crc ^ (crc << 8 << 4));
        crc = (UInt16)(crc ^ ((crc & 0xff) << 4 << 1));
      }
      return crc;
    }
    //---------------------------------------------------------------------------
    public static List<T> RemoveAndGet<T>(this List<T> source, Predicate<T> predicate)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      var removed = new List<T>();
      int i = 0;
      while (i < source.Count)
      {
        T item = source[i];
        if (predicate(item))
        {
          removed.Add(item);
          // RemoveAt shifts the next item into slot i, so i advances only when nothing was
          // removed; removed items keep their original order.
          source.RemoveAt(i);
        }
        else
          i++;
      }
      return removed;
    }
    //---------------------------------------------------------------------------
  }
}
