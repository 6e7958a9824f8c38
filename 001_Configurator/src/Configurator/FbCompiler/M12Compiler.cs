/*
 * Builds one container file for the controller from a single scheme view model. The file holds
 * three sections: the FB32 compiler's binary configuration, a table of named network variables,
 * and the gzip-compressed JSON of the scheme. CompileScheme builds all three first, then derives
 * their positions from fixed header sizes. It writes the header, three section descriptors and the
 * sections in that order, and ends with a CRC16 over everything before it. CheckCompiled goes the
 * other way: it unpacks such a container and gives its binary section to the same FB32 compiler to
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Configurator.ImportExport;
using Configurator.Model.M12;
using Renlenor.Controls.SchemeEditor;
using Newtonsoft.Json;

namespace Configurator.FbCompiler
{
    public class M12Compiler : IFBCompiler
    {
        private readonly Fb32SchemeVM _cvm;
        private readonly FB32Compiler _cfb32;

        public M12Compiler(Fb32SchemeVM cvm)
        {
            _cvm = cvm;
            // The wrapped FB32 compiler works on the same scheme; it produces the binary section
            // and also does the checking for CheckCompiled.
            _cfb32 = new FB32Compiler(cvm, false);
        }

        public Boolean CheckCompiled(byte[] bytes, out String err)
        {
            // Returns false when the loader yields no container, or one without a binary section;
            // err then carries whatever the loader set.
            var m12 = Importer.LoadM12SchemeBin(bytes, out err);
            if (m12 == null || m12.CfgBin == null)
                return false;

            return _cfb32.CheckCompiled(m12.CfgBin, out err);
        }

        public byte[] CompileScheme(out String sLog, out String sErrors, out IEnumerable<LegMapRecord> MemoryMap)
        {
            var bytes = new List<byte>();

            var legacyID = 1;
            var length = 4;
            var reserved = 4;
            var crc32 = 4;
            var useName = 16;
            var lastCommit = 16;
            var versionFile = (Byte)3; //число секций

            // Header size before the first section is 4 + 4 + 1 + 16*3 + 4 + 16 = 77 bytes, so the
            // binary section starts at offset 77.
            var OffsetFileHeaderData = length + reserved + legacyID + lastCommit * versionFile + crc32 + useName;

            var align = (UInt32)2;
            var fill32 = (UInt32)0;


            // All three sections are built before anything is written, because their lengths fix
            // the section positions and the total length in the header.
            var binary = CreateBinaryData(_cvm, out sLog, out sErrors, out MemoryMap);
            var nvlook = CreateNetVarsData(_cvm);
            var scheme = CreateSchemeData(_cvm);

            var SchemeConfig = new SectionHeaderDescriptionVer0
                {
                    Position = OffsetFileHeaderData,
                    SectionLength = binary.Length,
                    SectionType = ESectionType.BinaryConfiguration
                };

            // Sections follow one another with no gaps: with sections of 100, 20 and 50 bytes the
            // positions are 77, 177 and 197.
            var Nvlook = new SectionHeaderDescriptionVer0
            {
                Position = OffsetFileHeaderData + SchemeConfig.SectionLength,
                SectionLength = nvlook.Length,
                SectionType = ESectionType.NetworkVariables
            };

            var VisualScheme = new SectionHeaderDescriptionVer0
            {
                Position = Nvlook.Position + Nvlook.SectionLength,
                SectionLength = scheme.Length,
                SectionType = ESectionType.VisualScheme
            };

            // The declared total is the header offset plus all section lengths plus align; for the
            // example above that is 77 + 170 + 2 = 249.
            var calc_length = (UInt32)(OffsetFileHeaderData + SchemeConfig.SectionLength + Nvlook.SectionLength + VisualScheme.SectionLength + align);

            bytes.AddRange(calc_length.GetBytesLE()); //длина
            bytes.AddRange(fill32.GetBytesLE()); //резерв 4 байта
            // The timestamp is the whole seconds between the local current time and 1970-01-01,
            // truncated to UInt32.
            bytes.AddRange(((UInt32)((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds)).GetBytesLE()); //дата
            bytes.AddRange(StringTools.GetStringBytes(_cvm.LastWriteUser, 16)); //пользователь
            bytes.Add(versionFile); //версия файла

            bytes.AddRange(SchemeConfig.GetBytes());
            bytes.AddRange(Nvlook.GetBytes());
            bytes.AddRange(VisualScheme.GetBytes());

            bytes.AddRange(binary); //скомпилированная схема
            bytes.AddRange(nvlook); //именные сетевые переменные + CRC
            bytes.AddRange(scheme); //схема (gzip JSON) + CRC

            // The final CRC16 covers every byte written so far, header and sections included, and
            // is appended last.
            bytes.AddRange(bytes.ToArray().CalcCRC16(bytes.Count).GetBytesLE());

            return bytes.ToArray();
        }

        private byte[] CreateBinaryData(Fb32SchemeVM schema, out String sLog, out String sErrors, out IEnumerable<LegMapRecord> MemoryMap)
        {
            return _cfb32.CompileScheme(out sLog, out sErrors, out MemoryMap);
        }

        private byte[] CreateSchemeData(Fb32SchemeVM schema)
        {
            // The scheme DTO is serialised to JSON, encoded with the system default code page and
            // gzip-compressed.
            var block = Compress(Encoding.Default.GetBytes(JsonConvert.SerializeObject(schema.GetDTO())));
            // The two extra bytes hold the little-endian CRC16 of the compressed block, written
            // right after it.
            var resp = new byte[block.Length + 2];
            block.CopyTo(resp, 0);
            BitConverterExt.GetBytesLE(block.CalcCRC16(block.Length)).CopyTo(resp, block.Length);
            return resp;
        }

        private byte[] CreateNetVarsData(Fb32SchemeVM schema)
        {
            var bytes = new List<byte>();
            ushort i = 0;

            // Only connection points with a preferred address and a non-blank human name are
            // written, ordered by address. The counter i numbers them 0, 1, 2 in that sorted
            // order, so the index follows the position, not the address value.
            foreach (var net in schema.AllConnectionPoints
                .Where(cp => cp.PreferredAddressValue.HasValue && !String.IsNullOrWhiteSpace(cp.HumanName))
                .OrderBy(cp => cp.PreferredAddressValue.Value))
                bytes.AddRange(new NetworkVariableVer0(net, i++).GetBytes());

            // With no matching points the section is just the CRC of an empty buffer.
            bytes.AddRange(bytes.ToArray().CalcCRC16(bytes.Count).GetBytesLE());

            return bytes.ToArray();
        }

        public static Byte[] Compress(Byte[] raw)
        {
            using (var memory = new MemoryStream())
            {
                // leaveOpen is true so the memory stream outlives the gzip stream; disposing the
                // gzip stream flushes the compressed tail, so ToArray has to come after this using
                // block.
                using (GZipStream gz = new GZipStream(memory, CompressionMode.Compress, true))
                    gz.Write(raw, 0, raw.Length);
                return memory.ToArray();
            }
        }

        public static Byte[] Decompress(Byte[] gzip)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
            {
                const int size = 4096;
                var buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int lastIndex;
                    do
                    {
                        // Reads 4096-byte chunks until Read returns 0 at the end of the
                        // decompressed data.
                        lastIndex = gz.Read(buffer, 0, size);
                        if (lastIndex > 0)
                            memory.Write(buffer, 0, lastIndex);
                    } while (lastIndex > 0);
                    return memory.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// One entry of the memory map returned by CompileScheme: a leg object, its memory page, and
    /// its start and size as 16-bit values.
    /// </summary>
    public class LegMapRecord
    {
        public Object Leg { get; private set; }
        public MemoryPage Page { get; private set; }
        public UInt16 Start { get; private set; }
        public UInt16 Size { get; private set; }

        public LegMapRecord(Object leg, MemoryPage page, UInt16 start, UInt16 size)
        {
            Leg = leg;
            Page = page;
            Start = start;
            Size = size;
        }
    }
}
