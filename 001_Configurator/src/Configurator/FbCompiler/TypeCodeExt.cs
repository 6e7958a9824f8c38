/*
 * Maps .NET TypeCode values to the program's DataType enum and back, covering bool, floating
 * point, DateTime and unsigned 8-, 16- and 32-bit integers; any other value maps to
 * DataType.Unhandled or TypeCode.Empty.
 */
using System;
using Configurator.Enums;

namespace Configurator.FbCompiler
{
    public static class TypeCodeExt
    {
        public static DataType ToDataType(this TypeCode tc)
        {
            switch (tc)
            {
                case TypeCode.Boolean:
                    return DataType.BIT;

                // Single and Double both become FLOAT, but ToTypeCode turns FLOAT back into
                // Single, so a Double round-trips as Single.
                case TypeCode.Single:
                case TypeCode.Double:
                    return DataType.FLOAT;

                case TypeCode.DateTime:
                    return Enums.DataType.TIME;

                case TypeCode.Byte:
                    return DataType.UINT_08;

                case TypeCode.UInt16:
                    return DataType.UINT_16;

                case TypeCode.UInt32:
                    return DataType.UINT_32;

                // Signed integers, strings, decimal and every other unlisted code have no DataType
                // here.
                default:
                    return DataType.Unhandled;
            }
        }
        public static TypeCode ToTypeCode(this DataType dt)
        {
            switch (dt)
            {
                case DataType.BIT:
                    return TypeCode.Boolean;

                case DataType.FLOAT:
                    return TypeCode.Single;

                case DataType.TIME:
                    return TypeCode.DateTime;

                case DataType.UINT_16:
                    return TypeCode.UInt16;

                case DataType.UINT_32:
                    return TypeCode.UInt32;

                case DataType.UINT_08:
                    return TypeCode.Byte;

                // Unhandled and any other unlisted DataType give Empty.
                default:
                    return TypeCode.Empty;
            }
        }
    }
}
