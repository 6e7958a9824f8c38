/*
 * Decodes one network-variable record from a byte buffer into a NetworkVariableVer0, or returns
 * null when the buffer is too short. FromBytes walks a running position through the fields: index,
 * data type, value type, two length-prefixed names, array length, default values and a trailing
 * state-flag byte. GetTypeCode maps the data type to a TypeCode, which sets the width of each
 * default-value element and is passed to the array formatter.
 */
using System;
using System.Diagnostics;
using MinoVel.Entities;

namespace Configurator.Model.M12
{
   public class NetworkVariableVer0
   {
        /// <summary>
        /// Byte widths of the fixed-size fields, used to advance the read position.
        /// </summary>
        public const int IndexSize = 2;
        public const int IntNameMaxSize = 5;
        public const int FullNameMaxSize = 30;
        public const int DataTypeSize = 1;
        public const int ArrayLengthSize = 2;
        public const int StringLengthSize = 1;
        public const int ValueTypeSize = 2;

      public ushort Index;
      /// <summary>
      /// Длина не больше 5
      /// </summary>      
      public string IntName;
      /// <summary>
      /// Длина не больше 30
      /// </summary>
      public string FullName;

      public EDataType DataType;      
      public EValueType ValueType;
      public ushort ArraySize;
      public string DefaultValue;
      public byte StateFlags;      
      
      /// <summary>
      /// Field positions for offset 0, a 4-byte full name and a 3-byte internal name: index 0–1,
      /// data type 2, value type 3–4, full-name length 5, name 6–9, internal-name length 10, name
      /// 11–13, array length 14–15, default values from 16.
      /// </summary>
      public static NetworkVariableVer0 FromBytes(byte[] bytes, int offset = 0)
      {
         var pos = offset;
         pos += IndexSize;
         var dataTypePos = pos;
         pos += DataTypeSize;
         var valueTypePos = pos;
         pos += ValueTypeSize;
         var fullNameStrLenPos = pos;
         // Each of these checks returns null before a length byte or later field would be read
         // past the end of the buffer.
         if (fullNameStrLenPos + 1 > bytes.Length) return null;
         pos += StringLengthSize;
         var fullNameStrPos = pos;
         pos += bytes[fullNameStrLenPos];
         var intNameStrLenPos = pos;
         if (intNameStrLenPos + 1 > bytes.Length) return null;
         pos += StringLengthSize;
         var intNameStrPos = pos;
         pos += bytes[intNameStrLenPos];
         var arrayLengthPos = pos;
         pos += ArrayLengthSize;
         if (pos + 1 > bytes.Length) return null;
         // Only the top three bits of this byte carry the data type.
         var dataType = (EDataType)(bytes[dataTypePos] >> 5);
         var arrayLength = BitConverter.ToUInt16(bytes, arrayLengthPos);
         var typeLength = TypeTools.GetTypeLength(GetTypeCode(dataType).ToString());
         // The flags byte follows all default-value elements; with typeLength 2 and arrayLength 3,
         // starting at 16, it sits at 22.
         var stateFlagsPos = pos + typeLength * arrayLength;
         if (stateFlagsPos + 1 > bytes.Length) return null;
         // Prints the same decoded values that the returned object receives.
         Debug.Print(@"{0}: {1} ({2}): {3}:{4} = {5}", BitConverter.ToUInt16(bytes, offset),
            StringTools.GetBytesVarString(bytes, fullNameStrPos, bytes[fullNameStrLenPos]),
            StringTools.GetBytesVarString(bytes, intNameStrPos, bytes[intNameStrLenPos]),
            dataType, arrayLength,
            ArrayTools.ToStringArray(bytes, GetTypeCode(dataType), arrayLength, pos));
         return new NetworkVariableVer0(){
            Index = BitConverter.ToUInt16(bytes, offset),
            DataType = dataType,
            ValueType = (EValueType)BitConverter.ToUInt16(bytes, valueTypePos),             
            FullName = StringTools.GetBytesVarString(bytes, fullNameStrPos, bytes[fullNameStrLenPos]),
            IntName = StringTools.GetBytesVarString(bytes, intNameStrPos, bytes[intNameStrLenPos]),
            ArraySize = arrayLength,
            DefaultValue = ArrayTools.ToStringArray(bytes, GetTypeCode(dataType), arrayLength, pos),
            StateFlags = bytes[stateFlagsPos]            
         };
      }

      /// <summary>
      /// Any data type not listed gives TypeCode.Empty.
      /// </summary>
      private static TypeCode GetTypeCode(EDataType dataType)
      {
         switch (dataType)
         {
            case EDataType.Boolean:
               return TypeCode.Boolean;
            case EDataType.Byte:
               return TypeCode.Byte;
            case EDataType.Word:
               return TypeCode.UInt16;
            case EDataType.DWord:
               return TypeCode.UInt32;
            case EDataType.Float:
               return TypeCode.Single;
            case EDataType.DateTime:
               return TypeCode.DateTime;
            default:
               return TypeCode.Empty;
         }
      }

      /// <summary>
      /// Gives the TypeCode name, for example "UInt16" for Word.
      /// </summary>
      public string GetTypeCodeString()
      {
         return GetTypeCode(DataType).ToString();
      }

   }
}
