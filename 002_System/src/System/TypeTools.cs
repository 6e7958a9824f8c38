/*
 * Maps TypeCode values to fixed byte widths and converts between raw byte buffers and text for the
 * supported scalar types. GetStringValue decodes one value at a cursor and advances it by the same
 * width GetTypeLength reports, so callers can walk a buffer value by value; GetValueBytes goes the
 * other way, from text. Type names resolve to a TypeCode by enum name, and an unknown name falls
 * to Empty with width 0.
 */
namespace System
{
  public static class TypeTools
  {
    //---------------------------------------------------------------------------
    public static byte GetTypeLength(this string typeName)
    {
      return GetTypeLength(GetTypeCode(typeName));
    }
    //---------------------------------------------------------------------------
    public static byte GetTypeLength(this TypeCode dataType)
    {
      switch (dataType)
      {
        case TypeCode.Boolean: return 1;
        case TypeCode.Byte: return 1;
        case TypeCode.SByte: return 1;
        case TypeCode.Int16: return 2;
        case TypeCode.UInt16: return 2;
        case TypeCode.Int32: return 4;
        case TypeCode.UInt32: return 4;
        case TypeCode.Single: return 4;
        case TypeCode.Double: return 8;
        // DateTime is held as a 4-byte unsigned seconds count, matching how GetStringValue reads
        // it.
        case TypeCode.DateTime: return 4;

        default: return 0;
      }
    }
    //---------------------------------------------------------------------------
    public static string GetStringValue(this byte[] data, TypeCode dataType, ref int pos)
    {
      // An empty buffer gives an empty string and leaves pos unchanged.
      if (data.Length == 0)
        return string.Empty;

      // Unsupported types return this placeholder and leave pos where it was.
      string value = "---";
      switch (dataType)
      {
        case TypeCode.Boolean: value = (data[pos++] != 0).ToString(); break;
        case TypeCode.Byte: value = data[pos++].ToString(); break;
        case TypeCode.SByte: value = ((sbyte)data[pos++]).ToString(); break;

        // BitConverter reads in the machine's byte order, and pos moves on by the width just
        // decoded.
        case TypeCode.Int16: value = BitConverter.ToInt16(data, pos).ToString(); pos += 2; break;
        case TypeCode.UInt16: value = BitConverter.ToUInt16(data, pos).ToString(); pos += 2; break;

        case TypeCode.Int32:
          value = BitConverter.ToInt32(data, pos).ToString(); pos += 4; break;
        case TypeCode.UInt32: value = BitConverter.ToUInt32(data, pos).ToString(); pos += 4; break;

        case TypeCode.Single: value = BitConverter.ToSingle(data, pos).ToString(); pos += 4; break;
        case TypeCode.Double: value = BitConverter.ToDouble(data, pos).ToString(); pos += 8; break;
        // The unsigned seconds count is added to the fixed base date built here, and the result is
        // formatted with the current culture.
        case TypeCode.DateTime: value = new DateTime(1970, 1, 1).AddSeconds(BitConverter.ToUInt32(data, pos)).ToString(); pos += 4; break;
      }
      return value;
    }
    //---------------------------------------------------------------------------
    public static byte[] GetValueBytes(this string value, TypeCode type)
    {
      // Each parse uses the current culture, and the value is encoded in machine byte order,
      // giving as many bytes as GetTypeLength reports; a failed parse, DateTime or any other type
      // gives an empty array.
      switch (type)
      {
        case TypeCode.Boolean: bool valBool; if (bool.TryParse(value, out valBool)) return new byte[] { (byte)(valBool ? 1 : 0) }; break;
        case TypeCode.Byte: byte valByte; if (byte.TryParse(value, out valByte)) return new byte[] { valByte }; break;
        case TypeCode.SByte: sbyte valSByte; if (sbyte.TryParse(value, out valSByte)) return new byte[] { (byte)valSByte }; break;

        case TypeCode.Int16: short valInt16; if (short.TryParse(value, out valInt16)) return BitConverter.GetBytes(valInt16); break;
        case TypeCode.UInt16: ushort valUInt16; if (ushort.TryParse(value, out valUInt16)) return BitConverter.GetBytes(valUInt16); break;
        case TypeCode.Int32: int valInt32; if (int.TryParse(value, out valInt32)) return BitConverter.GetBytes(valInt32); break;
        case TypeCode.UInt32: uint valUInt32; if (uint.TryParse(value, out valUInt32)) return BitConverter.GetBytes(valUInt32); break;

        case TypeCode.Single: float valSingle; if (float.TryParse(value, out valSingle)) return BitConverter.GetBytes(valSingle); break;
        case TypeCode.Double: double valDouble; if (double.TryParse(value, out valDouble)) return BitConverter.GetBytes(valDouble); break;
      }
      return new byte[] { };
    }
    //---------------------------------------------------------------------------
    public static TypeCode GetTypeCode(string typeName)
    {
      TypeCode ret;
      // Enum.TryParse matches member names case-sensitively, so "int32" yields Empty.
      if (Enum.TryParse(typeName, out ret))
        return ret;
      return TypeCode.Empty;
    }
  }
}
