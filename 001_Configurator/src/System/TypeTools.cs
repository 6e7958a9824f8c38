/*
 * Maps type codes to byte widths and converts values of those types between byte buffers and
 * strings. GetTypeCode turns a name into a code and GetTypeLength gives its width. GetStringValue
 * reads one value at a cursor and moves the cursor past it, and GetValuesBytesFromString writes
 * strings back in the same layouts. Dates are stored as four-byte unsigned seconds since
 * 1970-01-01.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Configurator.Enums;

namespace System
{
    public static class TypeTools
    {
        /// <summary>
        /// The name goes through GetTypeCode, so a name that is not a TypeCode member gives Empty
        /// and therefore 0.
        /// </summary>
        public static byte GetTypeLength(string typeName)
        {
            return GetTypeLength(GetTypeCode(typeName));
        }
        /// <summary>
        /// The widths match what GetStringValue reads and GetValuesBytesFromString writes; Char,
        /// Int64, UInt64, Decimal, String and other codes give 0.
        /// </summary>
        public static byte GetTypeLength(this TypeCode dataType)
        {
            switch (dataType)
            {
                case TypeCode.Boolean:
                    return 1;
                case TypeCode.Byte:
                    return 1;
                case TypeCode.SByte:
                    return 1;
                case TypeCode.Int16:
                    return 2;
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.Int32:
                    return 4;
                case TypeCode.UInt32:
                    return 4;
                case TypeCode.Single:
                    return 4;
                case TypeCode.Double:
                    return 8;
                case TypeCode.DateTime:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads one value at pos and advances pos past it. The caller must make sure enough bytes
        /// remain, because BitConverter throws otherwise. An unsupported code returns "---" and
        /// leaves pos unchanged.
        /// </summary>
        public static string GetStringValue(this byte[] data, TypeCode dataType, ref int pos)
        {
            string val = "---";
            switch (dataType)
            {
                case TypeCode.Boolean:
                    val = (data[pos++] != 0).ToString();
                    break;
                case TypeCode.Byte:
                    val = data[pos++].ToString();
                    break;
                case TypeCode.SByte:
                    val = ((sbyte)data[pos++]).ToString();
                    break;
                case TypeCode.Int16:
                    // BitConverter uses the machine's byte order, which is the same order
                    // GetValuesBytesFromString writes.
                    val = (BitConverter.ToInt16(data, pos)).ToString();
                    pos += 2;
                    break;
                case TypeCode.UInt16:
                    val = (BitConverter.ToUInt16(data, pos)).ToString();
                    pos += 2;
                    break;
                case TypeCode.Int32:
                    val = (BitConverter.ToInt32(data, pos)).ToString();
                    pos += 4;
                    break;
                case TypeCode.UInt32:
                    val = (BitConverter.ToUInt32(data, pos)).ToString();
                    pos += 4;
                    break;
                case TypeCode.Single:
                    val = (BitConverter.ToSingle(data, pos)).ToString();
                    pos += 4;
                    break;
                case TypeCode.Double:
                    val = (BitConverter.ToDouble(data, pos)).ToString();
                    pos += 8;
                    break;
                case TypeCode.DateTime:
                    // Example: the bytes 80 51 01 00 on a little-endian machine are 86400 seconds,
                    // which prints as 2 January 1970 in the current culture's format.
                    val = new DateTime(1970, 1, 1).AddSeconds(BitConverter.ToUInt32(data, pos)).ToString();
                    pos += 4;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Encodes each string in order and joins the bytes. A string that fails to parse is
        /// written as zero, and an unsupported type adds nothing. Example: Int16 with "1" and "x"
        /// gives 01 00 00 00 on a little-endian machine.
        /// </summary>
        public static byte[] GetValuesBytesFromString(TypeCode dataType, params string[] values)
        {
            List<byte> result = new List<byte>();
            foreach (string value in values)
            {
                switch (dataType)
                {
                    case TypeCode.Boolean:
                        bool b;
                        // bool.TryParse accepts only true or false in any letter case, so "1"
                        // becomes false.
                        if (!bool.TryParse(value, out b))
                            b = false;
                        result.Add((byte)(b ? 1 : 0));
                        break;
                    case TypeCode.Byte:
                        byte by;
                        if (!byte.TryParse(value, out by))
                            by = 0;
                        result.Add(by);
                        break;
                    case TypeCode.SByte:
                        sbyte sb;
                        if (!sbyte.TryParse(value, out sb))
                            sb = 0;
                        // The cast keeps the two's-complement bits, so "-1" is stored as FF, which
                        // the SByte reader turns back into -1.
                        result.Add((byte)sb);
                        break;
                    case TypeCode.Int16:
                        short sh;
                        if (!short.TryParse(value, out sh))
                            sh = 0;
                        result.AddRange((BitConverter.GetBytes(sh)));
                        break;
                    case TypeCode.UInt16:
                        ushort ush;
                        if (!ushort.TryParse(value, out ush))
                            ush = 0;
                        result.AddRange((BitConverter.GetBytes(ush)));
                        break;
                    case TypeCode.Int32:
                        int i;
                        if (!int.TryParse(value, out i))
                            i = 0;
                        result.AddRange((BitConverter.GetBytes(i)));
                        break;
                    case TypeCode.UInt32:
                        uint ui;
                        if (!uint.TryParse(value, out ui))
                            ui = 0;
                        result.AddRange((BitConverter.GetBytes(ui)));
                        break;
                    case TypeCode.Single:
                        float f;
                        if (!float.TryParse(value, out f))
                            f = 0;
                        result.AddRange((BitConverter.GetBytes(f)));
                        break;
                    case TypeCode.Double:
                        double d;
                        if (!double.TryParse(value, out d))
                            d = 0;
                        result.AddRange((BitConverter.GetBytes(d)));
                        break;
                    case TypeCode.DateTime:
                        DateTime dd = DateTime.MinValue;
                        // An empty or unparsable date is written as 0, which reads back as
                        // 1970-01-01.
                        if (string.IsNullOrEmpty(value) || !DateTime.TryParse(value, out dd))
                            result.AddRange((BitConverter.GetBytes((uint)0)));
                        else
                            result.AddRange((BitConverter.GetBytes((uint)(dd - new DateTime(1970, 1, 1)).TotalSeconds)));
                        break;
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// This Enum.TryParse overload is case-sensitive and also accepts numbers, so "Int32" and
        /// "9" both give Int32 while "int" gives Empty.
        /// </summary>
        public static TypeCode GetTypeCode(string typeName)
        {
            TypeCode type;
            if (Enum.TryParse<TypeCode>(typeName, out type))
                return type;
            else
                return TypeCode.Empty;
        }
    }
}
