/*
 * Writes and reads the 16-byte header that describes one section of an M12 file.
 */
using System;
using System.Linq;
using Configurator.FbCompiler;

namespace Configurator.Model.M12
{
    /// <summary>
    /// Заголовок секции файла M12 (16 байт, LE): [u32 позиция от начала файла][u32 длина][u32 тип секции][u32 резерв = 0]
    /// </summary>
    public class SectionHeaderDescriptionVer0
    {
        public int Position { get; set; }
        public int SectionLength { get; set; }
        public ESectionType SectionType { get; set; }

        public byte[] GetBytes()
        {
            // BitConverter writes in the machine's byte order, which is little-endian on x86 and
            // x64, and the last four bytes are the zero reserved field.
            return BitConverter.GetBytes(Position)
                .Concat(BitConverter.GetBytes(SectionLength))
                .Concat(BitConverter.GetBytes((int)SectionType))
                .Concat(new byte[4])
                .ToArray();
        }

        public static SectionHeaderDescriptionVer0 FromBytes(byte[] bytes, int offset)
        {
            // Reads 12 bytes from offset; the reserved field is neither read nor checked, and
            // BitConverter throws if fewer than four bytes remain for a field.
            return new SectionHeaderDescriptionVer0
            {
                Position = BitConverter.ToInt32(bytes, offset),
                SectionLength = BitConverter.ToInt32(bytes, offset + 4),
                SectionType = (ESectionType)BitConverter.ToInt32(bytes, offset + 8)
            };
        }
    }
}
