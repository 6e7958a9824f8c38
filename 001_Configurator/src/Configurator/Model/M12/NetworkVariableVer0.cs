/*
 * Converts an M12 network variable between its object form and its byte record in the
 * NetworkVariables section. One constructor builds a variable from a ConnectionPointVM and encodes
 * its default value into ArraySize elements. GetBytes writes the record, and both FromBytes
 * overloads read records back through Parse, which walks the layout with a length check before
 * each field. ElementSize gives writer and reader the same element size, so they agree on the
 * length of the default value. AddressInConfig is set only by that constructor and never goes into
 * the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Configurator.Enums;
using Configurator.FbCompiler;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.Model.M12
{
    /// <summary>
    /// Сетевая переменная M12: запись секции NetworkVariables и описание, которое отдаёт контроллер (ReadNvInfo).
    /// Запись (LE): [u16 индекс][u8 тип данных &lt;&lt; 5][u16 тип значения][u8 длина][полное имя][u8 длина][внутреннее имя]
    /// [u16 длина массива][значение по умолчанию: размер типа × длина массива][u8 флаги состояния]
    /// </summary>
    public class NetworkVariableVer0
    {
        /// <summary>
        /// Both limits count bytes after encoding, and they are applied only when GetBytes
        /// truncates the names.
        /// </summary>
        public const int IntNameMaxSize = 5;
        public const int FullNameMaxSize = 30;

        public ushort Index;
        /// <summary>
        /// Длина не больше 5
        /// </summary>
        public string IntName;
        /// <summary>
        /// Длина не больше 30
        /// </summary>
        public string FullName;
        /// <summary>
        /// The data type is stored in the top three bits of one record byte, so only values 0 to 7
        /// survive a round trip.
        /// </summary>
        public DataType DataType;
        public EValueType ValueType;
        public ushort ArraySize;
        /// <summary>
        /// Значение по умолчанию, как в записи
        /// </summary>
        public byte[] DefaultValue;
        /// <summary>
        /// Бит 0 = 0 — системная переменная
        /// </summary>
        public byte StateFlags;
        /// <summary>
        /// Адрес переменной в конфигурации (в байтах). В записи не передаётся.
        /// </summary>
        public ushort AddressInConfig;

        public NetworkVariableVer0()
        {
        }

        /// <summary>
        /// Сетевая переменная для выхода (переменной) ФБ с предпочтительным адресом и именем
        /// </summary>
        public NetworkVariableVer0(ConnectionPointVM net, ushort index)
        {
            Index = index;
            IntName = net.Name;
            FullName = net.HumanName;
            DataType = net.DataType;
            ValueType = EValueType.REGULAR;
            ArraySize = net.ArraySize;
            StateFlags = net.GetFlags();
            // Idx takes precedence over the preferred address, and with neither set the address is
            // 0.
            AddressInConfig = net.Idx ?? net.PreferredAddressValue ?? 0;

            // The buffer holds exactly ArraySize elements of the type's size, which is the length
            // Parse expects; e.g. a default of 1 2 for a four-element UINT_16 array gives 1, 2, 0,
            // 0.
            var values = new byte[ElementSize(DataType) * ArraySize];
            var pos = 0;
            // A missing default is treated as an empty value, so every element gets its type's
            // default.
            var dv = net.DefaultValue ?? Variant.EmptyValue();
            // Each element is written at pos, which then advances past it; a data type without a
            // case here leaves all bytes zero.
            switch (DataType)
            {
                case DataType.BIT:
                    foreach (var v in dv.ToArray<bool>(ArraySize)) values.Push(v, ref pos, false);
                    break;
                case DataType.UINT_08:
                    foreach (var v in dv.ToArray<byte>(ArraySize)) values.Push(v, ref pos, false);
                    break;
                case DataType.UINT_16:
                    foreach (var v in dv.ToArray<ushort>(ArraySize)) values.Push(v, ref pos, false);
                    break;
                case DataType.UINT_32:
                    foreach (var v in dv.ToArray<uint>(ArraySize)) values.Push(v, ref pos, false);
                    break;
                case DataType.FLOAT:
                    foreach (var v in dv.ToArray<float>(ArraySize)) values.Push(v, ref pos, false);
                    break;
                case DataType.TIME:
                    foreach (var v in dv.ToArray<DateTime>(ArraySize)) values.Push(v, ref pos, false);
                    break;
            }
            DefaultValue = values;
        }

        public byte[] GetBytes()
        {
            // Names are encoded with Encoding.Default and cut to the byte limit, and each length
            // byte counts the bytes after that cut.
            var fullName = NameBytes(FullName, FullNameMaxSize);
            var intName = NameBytes(IntName, IntNameMaxSize);
            var res = new List<byte>();
            res.AddRange(Index.GetBytesLE());
            // The data type goes into the upper three bits of the byte, and the lower five bits
            // stay zero.
            res.Add((byte)((int)DataType << 5));
            res.AddRange(((ushort)ValueType).GetBytesLE());
            res.Add((byte)fullName.Length);
            res.AddRange(fullName);
            res.Add((byte)intName.Length);
            res.AddRange(intName);
            res.AddRange(ArraySize.GetBytesLE());
            res.AddRange(DefaultValue);
            res.Add(StateFlags);
            return res.ToArray();
        }

        /// <summary>
        /// Запись номер id из секции записей, идущих подряд; offset — позиция за ней
        /// </summary>
        public static NetworkVariableVer0 FromBytes(byte[] section, ushort id, out int offset)
        {
            // Records lie back to back, so record id is reached by parsing records 0 through id,
            // with each record's end becoming the next offset; e.g. id 2 parses three records.
            NetworkVariableVer0 result = null;
            offset = 0;
            // The loop also stops once offset reaches the section end; a truncated record sets
            // offset to that end and makes the result null.
            for (var i = 0; i <= id && offset < section.Length; i++)
                result = Parse(section, offset, out offset);
            return result;
        }

        public static NetworkVariableVer0 FromBytes(byte[] bytes, int offset = 0)
        {
            int end;
            return Parse(bytes, offset, out end);
        }

        /// <summary>
        /// Разбор записи с позиции offset; null и end = bytes.Length, если запись обрезана
        /// </summary>
        private static NetworkVariableVer0 Parse(byte[] bytes, int offset, out int end)
        {
            // end starts at the array length, so any early null return also ends a caller's scan.
            end = bytes.Length;
            // Skips the index (2 bytes), the data-type byte and the value type (2 bytes) to reach
            // the full-name length byte; each later check makes sure the next length field lies
            // inside the array.
            var pos = offset + 5;
            if (pos + 1 > bytes.Length) return null;
            // E.g. at offset 0, with a 3-byte full name and a 2-byte internal name, the full name
            // sits at 6 to 8 and the internal name's length at 9. The internal name sits at 10 to
            // 11, the array size at 12 to 13 and the values from 14. With 2-byte elements and an
            // array size of 3, the flags byte is at 20 and end is 21.
            var fullNamePos = pos + 1;
            pos = fullNamePos + bytes[pos];
            if (pos + 1 > bytes.Length) return null;
            var intNamePos = pos + 1;
            pos = intNamePos + bytes[pos];
            if (pos + 2 > bytes.Length) return null;
            // The data type is needed here because its element size locates the flags byte after
            // the default value.
            var dataType = (DataType)(bytes[offset + 2] >> 5);
            var arraySize = BitConverter.ToUInt16(bytes, pos);
            var valuesPos = pos + 2;
            pos = valuesPos + ElementSize(dataType) * arraySize;
            if (pos + 1 > bytes.Length) return null;
            end = pos + 1;
            return new NetworkVariableVer0
            {
                Index = BitConverter.ToUInt16(bytes, offset),
                DataType = dataType,
                ValueType = (EValueType)BitConverter.ToUInt16(bytes, offset + 3),
                FullName = bytes.GetBytesVarString(fullNamePos, bytes[fullNamePos - 1]),
                IntName = bytes.GetBytesVarString(intNamePos, bytes[intNamePos - 1]),
                ArraySize = arraySize,
                DefaultValue = bytes.Skip(valuesPos).Take(pos - valuesPos).ToArray(),
                StateFlags = bytes[pos]
            };
        }

        private static int ElementSize(DataType dataType)
        {
            // Returns the size of a single element, taken from a one-element FBValueType.
            return new FBValueType { DataType = dataType, ArrayLen = 1 }.DataSize;
        }

        private static byte[] NameBytes(string name, int maxSize)
        {
            // A null name is written as empty, and the cut counts bytes, not characters.
            return Encoding.Default.GetBytes(name ?? string.Empty).Take(maxSize).ToArray();
        }
    }
}
