/*
 * Compiles an Fb32SchemeVM scheme into a binary configuration, and checks a binary against a
 * scheme. CompileScheme resets the shared error buffer, log buffer and memory manager, then builds
 * four memory pages. CollectAllFbsFields gives every leg of every FB an address and makes each
 * input share the address of the output it is linked to. PackAllIoModuleFbs and PackAllRuntimeFbs
 * then pack the FBs into blocks, and the result is framed with a total size and a CRC16.
 * CheckCompiled walks such a binary section by section, comparing FB types and leg counts with the
 * scheme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Configurator;
using Configurator.Enums;
using Configurator.FbCompiler;
using Configurator.ImportExport;
using Configurator.Model;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Компилятор для класса Fb32SchemeVM
    /// </summary>
    public class FB32Compiler : Configurator.FbCompiler.IFBCompiler
    {
        #region VersionConstants
        /// <summary>
        /// The four pages are laid out back to back. MIVOTORRam is 0..511. RamHeap starts at 512
        /// and takes 6016*4 = 24064 cells. StoredMIVOTOR starts at 512+24064 = 24576 and is 512
        /// long. Other starts at 25088 and is 7680 long.
        /// </summary>
        const int MIVOTORRamSize = 512;
        const int RamHeapSize = 6016*4;//max 64Kb
        const int StoredMIVOTORRamSize = 512;
        const int StoredOtherSize = 7680;
        #endregion

        /// <summary>
        /// Byte order used for every multi-byte Push and by Word. This makes the packer and the
        /// checker read words the same way.
        /// </summary>
        bool _useBigEndian;

        /// <summary>
        /// Keeps the scheme that the parameterless CompileScheme and the two-argument CheckCompiled
        /// work on.
        /// </summary>
        public FB32Compiler(Fb32SchemeVM cvm, bool useBigEndian = true)
        {
            _cvm = cvm;
            _useBigEndian = useBigEndian;
        }

        #region Members

        /// <summary>
        /// Scheme bound by the constructor. The public wrappers pass it to the private overloads.
        /// </summary>
        private Fb32SchemeVM _cvm;

        /// <summary>
        /// CompileScheme сбрасывает в пустую строку (непустая строка указывает на ошибку компиляции)
        /// </summary>
        private StringBuilder sbErr = new StringBuilder();

        /// <summary>
        /// CompileScheme сбрасывает в пустую строку
        /// </summary>
        private StringBuilder sbLog = new StringBuilder();

        /// <summary>
        /// прочие хранилища
        /// </summary>
        private MemoryManager _mmgr = new MemoryManager();
        /// <summary>
        /// Page that CompileScheme creates for each run as RamHeap. AllocateLeg places legs here
        /// that have no preferred address and are not stored, so it must exist before any
        /// allocation.
        /// </summary>
        private MemoryPage heap;
        /// <summary>
        /// "Other" page from the same CompileScheme run. It receives stored legs that have no
        /// preferred address.
        /// </summary>
        private MemoryPage storedHeap;

        #endregion

        /// <summary>
        /// компиляция схемы
        /// </summary>
        public byte[] CompileScheme(out string sLog, out string sErrors, out IEnumerable<LegMapRecord> MemoryMap)
        {
            // Uses the scheme's own ExecuteFrequency as the frequency byte written into the
            // runtime block.
            return CompileScheme(_cvm, _cvm.ExecuteFrequency, out sLog, out sErrors, out MemoryMap);
        }

        /// <summary>
        /// Проверяет правильность компиляции
        /// </summary>
        /// <param name="bytes">бинарный код</param>
        /// <returns>флаг ошибки</returns>
        public bool CheckCompiled(byte[] bytes, out string err)
        {
            // Checks a binary against the bound scheme. It returns true only when the FB sequences
            // match and no mismatch text was collected.
            return CheckCompiled(_cvm, bytes, out err);
        }

        #region Helper methods

        #region Logs

        /// <summary>
        /// Журнал компиляции
        /// </summary>
        protected void Log(string s)
        {
        }

        /// <summary>
        /// Formats with string.Format, so literal braces in s must be doubled.
        /// </summary>
        protected void Log(string s, params object[] p)
        {
            Log(string.Format(s, p));
        }

        /// <summary>
        /// Вывод ошибки в лог
        /// </summary>
        protected void LogError(string s, SchemeItemVM fb)
        {
            // ToStringNullSafe lets fb be null; PackLeg passes null when a leg has no address.
            var sf = fb.ToStringNullSafe() + " - ОШИБКА: " + s;

            Log(sf);

            // Any line added to sbErr makes CompileScheme return an empty array instead of a
            // configuration.
            sbErr.AppendLine(sf);
            // The error is also attached to the FB itself when one is given.
            fb?.LogError(s);//#36947
        }

        /// <summary>
        /// Вывод ошибки в лог
        /// </summary>
        protected void LogError(string s, SchemeItemVM fb, params object[] p)
        {
            // The message is formatted first, then attributed to fb.
            LogError(string.Format(s, p), fb);
        }

        /// <summary>
        /// Формат строки для лога
        /// </summary>
        protected string FormatLeg(ConnectionPointVM e)
        {
            // Builds text such as "#16 A.X (InputVM)" for a leg with Idx 16, name X and parent FB
            // A. The "#16 " prefix is dropped while Idx is unset.
            return string.Format("{0}{1}",
                e.Idx.HasValue ? string.Format("#{0} ", e.Idx.Value) : "",
                string.Format("{2}.{0} ({1})", e.Name, e.GetType().Name, e.FB.Name)
            );
        }

        #endregion

        #region CalcMemSize

        /// <summary>
        /// Рекурсивное выделение переменных ФБ в памяти
        /// </summary>
        protected void CollectSingleFbFields(SchemeItemVM fb, List<Tuple<SchemeItemVM, ConnectionPointVM>> r)
        {
            // Collects one FB's legs. Outputs and variables are placed only if they have no Idx
            // yet, so legs already placed by preferred address are not allocated twice.
            Log("Собираем переменные для {0}: {1}", fb.Name, fb.Order);
            foreach (ConnectionPointVM leg in fb.Outputs.Where(l => !l.Idx.HasValue))
            {
                AllocateLeg(fb, leg, r);
            }
            foreach (var leg in fb.Variables.Where(l => !l.Idx.HasValue))
            {
                AllocateLeg(fb, leg, r);
            }

            // Inputs get no memory of their own. They are only recorded here, and
            // CalculateDataArray later copies their address from the linked output.
            foreach (var leg in fb.Inputs.Where(l => !l.Idx.HasValue))
                r.Add(new Tuple<SchemeItemVM, ConnectionPointVM>(fb, leg));
        }

        /// <summary>
        /// Построение таблицы межмодульного ввода-вывода
        /// </summary>
        protected void CalculateDataArray(List<Tuple<SchemeItemVM, ConnectionPointVM>> r)
        {
            Log("Размещение переменных в памяти…");

            // The memory manager reports problems through this callback as a message plus two
            // records. The first record's FB takes the error, and the two legs serve as format
            // arguments for the message.
            _mmgr.Validate((s, o1, o2) => {
                var t1 = o1 as Tuple<SchemeItemVM, ConnectionPointVM>;
                var t2 = o2 as Tuple<SchemeItemVM, ConnectionPointVM>;

                LogError(s, t1 == null ? null : t1.Item1, t1 == null ? null : t1.Item2, t2 == null ? null : t2.Item2);
            });

            // раздаём адреса входам (связка вход-выход есть только на данный момент)
            Log("Привязка входов…");
            // At this point each input knows only its LinkOutput. The address is found by locating
            // that output's record among the collected legs.
            foreach (var dest in r.Where(l => l.Item2.RegisterType == RegType.Input))
            {
                Log("приёмник {0}", FormatLeg(dest.Item2));

                // SingleOrDefault throws if the same output leg was recorded more than once.
                var source = r.SingleOrDefault(p => p.Item2 == dest.Item2.LinkOutput);

                Log("Найден источник {0}", FormatLeg(source.Item2));

                // Data type and array size must both match. A mismatch is logged but the address
                // is still copied, so checking goes on and the compile fails only at the end.
                if (source.Item2.DataType != dest.Item2.DataType || source.Item2.ArraySize != dest.Item2.ArraySize)
                {
                    LogError("Не совпадают типы данных: источник {2} {0}, приёмник {3} {1}", dest.Item1, source.Item2.ValueType, dest.Item2.ValueType, FormatLeg(source.Item2), FormatLeg(dest.Item2));
                }

                // The input now refers to the same memory cell as its source output, so PackLeg
                // writes the output's address for it.
                dest.Item2.Idx = source.Item2.Idx;
            }
        }

        #endregion

        /// <summary>
        /// запись межмодульного обмена
        /// </summary>
        protected IEnumerable<Tuple<SchemeItemVM, ConnectionPointVM>> CollectAllFbsFields(Fb32SchemeVM scheme)
        {
            Log("Сборка переменных…");

            var r = new List<Tuple<SchemeItemVM, ConnectionPointVM>>();

            // All non-runtime FBs come first, then runtime FBs, each group sorted by Order. This
            // order decides which heap addresses legs receive. The query is lazy and is enumerated
            // again below.
            var fbs = scheme.FBs.Where(f => !f.IsRuntime).OrderBy(f => f.Order).Concat(scheme.FBs.Where(f => f.IsRuntime).OrderBy(f => f.Order));

            var legs = fbs.SelectMany(f => f.Outputs.Concat(f.Variables).Concat(f.Inputs));
            // Legs with a preferred address are placed before everything else, so their fixed
            // positions are reserved before sequential heap allocation fills the pages.
            foreach (var leg in legs.Where(l => l.PreferredAddressValue.HasValue))
            {
                AllocateLeg(leg.FB as SchemeItemVM, leg, r);
            }

            foreach (var fb in fbs)
            {
                CollectSingleFbFields(fb, r);
            }

            // Must run after every output and variable has an Idx, because inputs copy those
            // addresses.
            CalculateDataArray(r);

            return r;
        }

        /// <summary>
        /// Выделение памяти под ногу ФБ
        /// </summary>
        private void AllocateLeg(SchemeItemVM fb, ConnectionPointVM leg, List<Tuple<SchemeItemVM, ConnectionPointVM>> r)
        {
            // A leg whose FB is not a SchemeItemVM reaches here as null, which aborts the whole
            // compile with an exception.
            if (fb == null)
                throw new OperationCanceledException(string.Format("Внезапно у ноги {0} родитель оказался педе^W шаблоном", FormatLeg(leg)));

            // The record is added to the list before it gets memory. The same tuple is also handed
            // to the page, so map entries and validation messages can point back to this leg.
            var record = new Tuple<SchemeItemVM, ConnectionPointVM>(fb, leg);
            r.Add(record);

            // Without a preferred address the page picks the start itself (null start): stored
            // legs go to the "Other" page and all others to RamHeap. With one, the memory manager
            // places the leg on the named page at the given value.
            if (string.IsNullOrEmpty(leg.PreferredAddress))
            {
                if (leg.IsStored)
                    leg.Idx = storedHeap.AddRegion(null, leg.DataSize, record).Start;
                else
                    leg.Idx = heap.AddRegion(null, leg.DataSize, record).Start;
            }
            else
            {
                leg.Idx = _mmgr.AddRegion(leg.PreferredAddressPage, leg.PreferredAddressValue, leg.DataSize, record).Start;
            }
        }

        /// <summary>
        /// Упаковка в байтовый буфер ввода-вывода
        /// </summary>
        /// <param name="fbs">Коллекция ФБ</param>
        /// <param name="freq">частота фб</param>
        /// <param name="vars">размещение введённых-выведенных ног</param>
        protected byte[] PackAllRuntimeFbs(IEnumerable<SchemeItemVM> fbs, byte freq, IEnumerable<Tuple<SchemeItemVM, ConnectionPointVM>> vars)
        {
            Log("Компиляция исполняемых ФБ…");

            // The Select is lazy, so each FB block is built when Sum enumerates it and again when
            // Push copies it.
            var buffs = fbs.Select(c => PackSingleFb(c, vars));

            ushort ExchSize = (ushort)buffs.Sum(c => c.Length);

            Log("Длина блока исполняемых ФБ: {0} байт", ExchSize);

            // Runtime block layout is [block length:2][frequency:1][FB blocks]. For example, FB
            // blocks of 10 and 14 bytes give ExchSize 24 and a 27-byte result.
            var res = new byte[sizeof(ushort) + ExchSize + 1];
            {
                int i = 0;
                res.Push(ExchSize, ref i, _useBigEndian);
                res.Push(freq, ref i, _useBigEndian);
                res.Push(buffs, ref i);
            }

            return res;
        }

        protected byte[] PackLeg(Tuple<SchemeItemVM, ConnectionPointVM> leg_)
        {
            var leg = leg_.Item2;
            Log("Запаковка ноги {0}", FormatLeg(leg));

            // One byte for the leg header plus the leg's PacketDataSize payload.
            var res = new byte[leg.PacketDataSize + 1];
            int idx = 0;

            // Header byte. CheckCompiled decodes it as: bits 0–1 leg kind, bit 2 array flag, bits
            // 5–7 data type.
            res.Push((byte)leg.ValueType, ref idx, _useBigEndian);

            if (leg.IsArray)
            {
                Log("Массив [{0}]...", leg.ArraySize);

                // Arrays carry their element count right after the header. The checker reads it as
                // a two-byte word.
                res.Push(leg.ArraySize, ref idx, _useBigEndian);
                if (leg.RegisterType == RegType.Const)
                {
                    Log("CONST");
                    switch (leg.DataType)
                    {
                        case DataType.BIT:
                            // Constant arrays are written inline, element by element, from the
                            // default value converted to ArraySize items of the leg's type.
                            foreach (var v in leg.DefaultValue.ToArray<bool>(leg.ArraySize))
                            {
                                res.Push(v, ref idx, _useBigEndian);
                            }
                            break;
                        case DataType.FLOAT:
                            foreach (var v in leg.DefaultValue.ToArray<float>(leg.ArraySize))
                            {
                                res.Push(v, ref idx, _useBigEndian);
                            }
                            break;
                        case DataType.TIME:
                            foreach (var v in leg.DefaultValue.ToArray<DateTime>(leg.ArraySize))
                            {
                                res.Push(v, ref idx, _useBigEndian);
                            }
                            break;
                        case DataType.UINT_16:
                            foreach (var v in leg.DefaultValue.ToArray<UInt16>(leg.ArraySize))
                            {
                                res.Push(v, ref idx, _useBigEndian);
                            }
                            break;
                        case DataType.UINT_32:
                            foreach (var v in leg.DefaultValue.ToArray<UInt32>(leg.ArraySize))
                            {
                                res.Push(v, ref idx, _useBigEndian);
                            }
                            break;
                        case DataType.UINT_08:
                            foreach (var v in leg.DefaultValue.ToArray<byte>(leg.ArraySize))
                            {
                                res.Push(v, ref idx, _useBigEndian);
                            }
                            break;
                        default:
                            throw new ArgumentException();
                    }
                }
                else
                {
                    // A non-constant array is written as its memory address only.
                    if (leg.Idx.HasValue)
                    {
                        Log("VAR at #{0}", leg.Idx);
                        res.Push(leg.Idx.Value, ref idx, _useBigEndian);
                    }
                    else
                    {
                        // An unplaced leg leaves zeros in the buffer. The error alone stops the
                        // compile.
                        LogError("Нога {0} не размещена в памяти", null, FormatLeg(leg));
                    }
                }
            }
            else
            {
                Log("Единичный элемент");

                if (leg.RegisterType == RegType.Const)
                {
                    Log("CONST");
                    switch (leg.DataType)
                    {
                        case DataType.BIT:
                            // Range checks only log. The value is still pushed, narrowed by the
                            // cast: UINT_08 default 300 logs an error and writes 44 (300 mod 256).
                            // The whole configuration is then discarded because sbErr is not
                            // empty.
                            if (leg.DefaultValue.AsInt > 1 || leg.DefaultValue.AsInt < 0)
                            {
                                LogError("Значение по умолчанию ({0}) не влазит в тип BIT", leg_.Item1, leg.DefaultValue.AsString);
                            }
                            res.Push(leg.DefaultValue.AsBool, ref idx, _useBigEndian);
                            break;
                        case DataType.FLOAT:
                            if (leg.DefaultValue.AsDouble < -float.MaxValue || leg.DefaultValue.AsDouble > float.MaxValue)
                            {
                                LogError("Значение по умолчанию ({0}) не влазит в тип FLOAT", leg_.Item1, leg.DefaultValue.AsString);
                            }
                            res.Push((float)leg.DefaultValue.AsDouble, ref idx, _useBigEndian);
                            break;
                        case DataType.TIME:
                            // A null or empty default gives DateTime.MinValue. A failed parse logs
                            // an error and also leaves MinValue, which TryParse assigns on
                            // failure.
                            DateTime t = DateTime.MinValue;
                            if (leg.DefaultValue != null && !string.IsNullOrEmpty(leg.DefaultValue.AsString))
                            {
                                if(!DateTime.TryParse(leg.DefaultValue.AsString, out t))
                                {
                                    LogError("Неправильный формат времени ({0})", leg_.Item1, leg.DefaultValue.AsString);
                                }
                            }
                            res.Push(t, ref idx, _useBigEndian);
                            break;
                        case DataType.UINT_16:
                            if (leg.DefaultValue.AsInt < 0 || leg.DefaultValue.AsUInt > UInt16.MaxValue)
                            {
                                LogError("Значение по умолчанию ({0}) не влазит в тип UINT_16", leg_.Item1, leg.DefaultValue.AsString);
                            }
                            res.Push((ushort)leg.DefaultValue.AsUInt, ref idx, _useBigEndian);
                            break;
                        case DataType.UINT_32:
                            // Only negative values are rejected for UINT_32; AsUInt supplies the
                            // value.
                            if (leg.DefaultValue.AsInt < 0)
                            {
                                LogError("Значение по умолчанию ({0}) не влазит в тип UINT_32", leg_.Item1, leg.DefaultValue.AsString);
                            }
                            res.Push(leg.DefaultValue.AsUInt, ref idx, _useBigEndian);
                            break;
                        case DataType.UINT_08:
                            if (leg.DefaultValue.AsInt < 0 || leg.DefaultValue.AsUInt > byte.MaxValue)
                            {
                                LogError("Значение по умолчанию ({0}) не влазит в тип UINT_08", leg_.Item1, leg.DefaultValue.AsString);
                            }

                            res.Push((byte)leg.DefaultValue.AsUInt, ref idx, _useBigEndian);
                            break;
                        default:
                            // Unlike range errors, an unknown scalar type aborts the compile with
                            // an exception after logging.
                            LogError("Неподдерживаемый тип данных ноги {1}: {0}", leg_.Item1, leg.DataType, FormatLeg(leg));
                            throw new ArgumentException();
                    }
                }
                else
                {
                    // Variables, inputs and outputs are written as the two-byte address assigned
                    // during allocation.
                    if (leg.Idx.HasValue)
                    {
                        Log("VAR at #{0}", leg.Idx);
                        res.Push(leg.Idx.Value, ref idx, _useBigEndian);
                    }
                    else
                    {
                        LogError("У ноги {0} нет размещения в памяти", null, FormatLeg(leg));
                    }
                }
            }
            return res;
        }

        protected byte[] PackSingleFb(SchemeItemVM fb, IEnumerable<Tuple<SchemeItemVM, ConnectionPointVM>> vars)
        {
            Log("Компиляция ФБ {0} ({1}) Type={2}", fb.Name, fb.Description, fb.FbType);

            // This list is used to pick this FB's records out of vars and for the log; it does not
            // decide the packed order.
            var leglist = fb.Outputs.Concat(fb.Variables).Concat(fb.Inputs).ToList();
            Log("обнаружено {1} ног", fb, leglist.Count);

            int i = 0;
            foreach (var leg in leglist)
            {
                Log(" Нога {0}: {1} {2}", i++, leg.Name, leg.Name);
            }

            Log("-----------");

            // Sort key: leg kind rank in bits 24 and up (input or const 0, variable 1, output 2,
            // other 3), Order in the low 16 bits. Input with Order 7 → 7; output with Order 5 →
            // (2<<24)|5 = 33554437, so all inputs and constants precede variables, then outputs.
            var forBin = from v in vars
                         where leglist.Contains(v.Item2)
                         let sortKey = (uint)(((v.Item2.RegisterType == RegType.Input || v.Item2.RegisterType == RegType.Const ? 0 : v.Item2.RegisterType == RegType.Variable ? 1 : v.Item2.RegisterType == RegType.Output ? 2 : 3) << 24) | (ushort)v.Item2.Order)
                         orderby sortKey
                         select v;

            Log("Связи переменных с ногами:");
            foreach (var leg in forBin.Select(x => x.Item2))
            {
                Log(@"#{0} {1}:{2}{3} = {4}; SIZE={5}, VAR={6} ({7}): {8}",
                    leg.Idx, leg.RegisterType, leg.DataType, (leg.IsArray ? "[" + leg.ArraySize + "]" : ""), leg.DefaultValue, leg.DataSize, leg.Name, leg.Name, leg.LinkOutput == null ? "" : string.Format("LINK=<{0} ({1})>", leg.LinkOutput.Name, leg.LinkOutput.Description));
            }

            // Two bytes of FbType, plus each leg's packed length (PacketDataSize + 1), plus one
            // terminator byte. For example, two legs with PacketDataSize 2 give 2 + 3 + 3 + 1 = 9.
            int size = 2 + forBin.Sum(v => v.Item2.PacketDataSize + 1) + 1;

            Log("-----------");
            Log("Размер конфигурации ФБ: {0}", size);

            var res = new byte[size];
            {
                int pos = 0;

                // Block starts with the FB type. ExtractFbs compares it with the scheme's FB in
                // the same position.
                res.Push((ushort)fb.FbType, ref pos, _useBigEndian);

                foreach (Tuple<SchemeItemVM, ConnectionPointVM> leg in forBin)
                {
                    res.Push(PackLeg(leg), ref pos);
                }
                // 255 marks the end of this FB's legs. ExtractLeg stops reading legs of an FB when
                // it meets this byte after a leg.
                res.Push((byte)255, ref pos, _useBigEndian);
                Log("Fb config: {0}", res.ToStringDim());
                Log("===========");
                return res;
            }
        }

        /// <summary>
        /// Упаковка в байтовый буфер ввода-вывода
        /// </summary>
        /// <param name="fbs">Коллекция ФБ</param>
        /// <param name="vars">размещение введённых-выведенных ног</param>
        protected byte[] PackAllIoModuleFbs(IEnumerable<SchemeItemVM> fbs, IEnumerable<Tuple<SchemeItemVM, ConnectionPointVM>> vars)
        {
            // IO block layout is [block length:2][FB blocks]. Unlike the runtime block, it has no
            // frequency byte.
            var buffs = from c in fbs.AsEnumerable() select PackSingleFb(c, vars);

            ushort MMOSize = (ushort)buffs.Sum(c => c.Length);
            Log("Размер блока ввода-вывода: " + MMOSize + " байт");

            var res = new byte[sizeof(ushort) + MMOSize];
            {
                int i = 0;
                res.Push(MMOSize, ref i, _useBigEndian);
                res.Push(buffs, ref i);
            }

            return res;
        }

        #endregion

        #region Compile methods

        /// <summary>
        /// Компилирует целиком конкретную схему для получения из неё BIN файла
        /// </summary>
        /// <param name="model"></param>
        /// <param name="freq"></param>
        /// <param name="sLog"></param>
        /// <param name="sErrors"></param>
        /// <param name="MemoryMap"></param>
        /// <returns></returns>
        private byte[] CompileScheme(Fb32SchemeVM model, byte freq, out string sLog, out string sErrors, out IEnumerable<LegMapRecord> MemoryMap)
        {
            // The shared buffers and memory manager keep state between runs, so they are cleared
            // before each compile.
            sbErr.Clear();
            sbLog.Clear();
            _mmgr.Clear();

            model.CompileReset();

            var maps = new List<LegMapRecord>();
            // The memory manager fills maps as regions are added. It is returned to the caller
            // sorted by start address, even when the compile fails.
            _mmgr.SetMapper(maps);

            // Pages are created in address order and must exist before CollectAllFbsFields
            // allocates. Only RamHeap and Other are kept for sequential allocation; the other two
            // are reached only through preferred addresses.
            _mmgr.AddPage("MIVOTORRam", "rd", 0, MIVOTORRamSize);
            heap = _mmgr.AddPage("RamHeap", "rh", MIVOTORRamSize, RamHeapSize);
            _mmgr.AddPage("StoredMIVOTOR", "sr", MIVOTORRamSize + RamHeapSize, StoredMIVOTORRamSize);
            storedHeap = _mmgr.AddPage("Other", "xz", MIVOTORRamSize + RamHeapSize + StoredMIVOTORRamSize, StoredOtherSize);

            if (model == null) throw new ArgumentNullException("model");

            Log("Собирается таблица размещения входов и выходов ФБ…");

            var fbsLegs = CollectAllFbsFields(model);

            Log("===========");
            Log("Выполняется компиляция модулей ввода-вывода…");

            // FBs with FbType 0 are not packed, though their legs were still given addresses
            // above.
            var ioFbs = model.FBs.Where(fb => !fb.IsRuntime && fb.FbType > 0).OrderBy(c => c.Order);
            var mmoBuffer = PackAllIoModuleFbs(ioFbs, fbsLegs);

            Log("Выполняется компиляция исполняемых модулей…");

            var runtimeFbs = model.FBs.Where(fb => fb.IsRuntime && fb.FbType > 0).OrderBy(c => c.Order);
            var rtBuffer = PackAllRuntimeFbs(runtimeFbs, freq, fbsLegs);

            // Whole image is [total:2][IO block][runtime block][CRC:2]. For example, an 11-byte IO
            // block and a 27-byte runtime block give 2 + 11 + 27 + 2 = 42.
            UInt16 CompiledSize = (ushort)(sizeof(ushort) + mmoBuffer.Length + rtBuffer.Length + sizeof(ushort));

            sLog = sbLog.ToString();
            sErrors = string.Empty;
            MemoryMap = maps.OrderBy(m => m.Start);

            // If any error was recorded, the caller gets an empty array together with the error
            // text, the log and the memory map.
            if (sbErr.Length > 0)
            {
                Log("Во время компиляции возникли ошибки, конфигурация не сгенерирована");
                sErrors = sbErr.ToString();
                return new byte[] { };
            }

            Log("Размер конфигурации: " + CompiledSize + " байт");

            var res = new byte[CompiledSize];
            int i = 0;

            res.Push(CompiledSize, ref i, _useBigEndian);
            res.Push(mmoBuffer, ref i);
            res.Push(rtBuffer, ref i);

            // The CRC covers every byte written so far, that is, all but its own final two bytes.
            var crc = res.CalcCRC16(i);
            var crcs = crc.ToString();

            res.Push(crc, ref i, _useBigEndian);

            Log("CRC конфигурации: " + crcs);

            return res;
        }

        /// <summary>
        /// Проверяет, правильно ли скомпилился бинарник из исходной схемы
        /// </summary>
        /// <param name="model"></param>
        /// <param name="bytes"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool CheckCompiled(Fb32SchemeVM model, byte[] bytes, out string err)
        {
            err = string.Empty;

            // The IO block data starts at 4, after the total size word at 0 and the IO length word
            // at 2.
            int MMOSize, MMOStartIndex = 4;
            MMOSize = Word(bytes, 2);
            // The runtime block length word sits right after the IO data, so with MMOSize 11 it is
            // read at 15.
            int KISize = Word(bytes, MMOStartIndex + MMOSize);
            // 7 + MMOSize = 4 + MMOSize + 2 (runtime length) + 1 (frequency). With MMOSize 11 the
            // frequency byte is at 17 and the first runtime FB at 18.
            int KIStartIndex = 7 + MMOSize;

            var compiledStruct = @"Структура скомпилированной схемы";
            var schemeStruct = @"Структура исходной схемы";

            // The frequency byte sits just before the first runtime FB.
            var compiledFreq = bytes[KIStartIndex - 1];
            if (compiledFreq != model.ExecuteFrequency)
                err += "Не совпадает частота схемы: должна быть " + model.ExecuteFrequency
                    + ", а скомпилировалась " + compiledFreq;

            compiledStruct += Environment.NewLine + "Частота исполнения схемы: " + compiledFreq;
            schemeStruct += Environment.NewLine + "Частота исполнения схемы: " + model.ExecuteFrequency;

            int IndexOffset = MMOStartIndex;
            compiledStruct += Environment.NewLine + "Межмодульный обмен:";
            schemeStruct += Environment.NewLine + "Межмодульный обмен:";

            var fbs = model.FBs.Where(fb => !fb.IsRuntime && fb.FbType > 0)
                .OrderBy(fb => fb.Order).ToArray();
            // The lambda captures IndexOffset, which ExtractFbs advances by ref, so reading stops
            // at the end of the IO data.
            var fbIndex = ExtractFbs(bytes, ref err, ref compiledStruct, ref schemeStruct, ref IndexOffset,
                                        false, fbs, () => IndexOffset < MMOSize + MMOStartIndex);
            // Fewer or mismatched FBs in the binary give false here. In that case err may still be
            // empty when the binary simply ran out of IO data early.
            if (fbIndex != fbs.Length)
            {
                return false;
            }

            //мы дошли до начала конфигурации рантаймовых ФБ, значит переходим к ней
            IndexOffset = KIStartIndex;

            compiledStruct += Environment.NewLine + "Рантайм:";
            schemeStruct += Environment.NewLine + "Рантайм:";

            var runtimeFbs = model.FBs.Where(fb => fb.IsRuntime && fb.FbType > 0)
                .OrderBy(fb => fb.Order).ToArray();
            var runtimeFbIndex = ExtractFbs(bytes, ref err, ref compiledStruct, ref schemeStruct, ref IndexOffset,
                                            true, runtimeFbs, () => IndexOffset < KISize + KIStartIndex);

            if (runtimeFbIndex != runtimeFbs.Length)
            {
                return false;
            }

            // Both sections matched in count, so the result depends only on whether a frequency or
            // other mismatch was recorded.
            return string.IsNullOrEmpty(err);
        }

        #endregion

        #region CheckBinExtractor

        /// <summary>
        /// Reads FB blocks while continueCondition allows, pairing the n-th block with fbs[n]. It
        /// returns how many FBs matched. The first extra FB, type mismatch or leg-count mismatch
        /// adds text to err and returns at once.
        /// </summary>
        private int ExtractFbs(byte[] bytes, ref string err, ref string compiledStruct, ref string schemeStruct, ref int IndexOffset, bool isRuntime, SchemeItemVM[] fbs, Func<bool> continueCondition)
        {
            int legNum;
            int fbIndex = 0;
            while (continueCondition())
            {
                compiledStruct += Environment.NewLine;
                schemeStruct += Environment.NewLine;

                // FB type word at the block start, read in the configured byte order.
                int numFb = Word(bytes, IndexOffset);
                compiledStruct += "№" + numFb + " " + GetFbName(numFb, isRuntime) + Environment.NewLine;
                if (fbIndex == fbs.Length)
                {
                    err += "Лишний " + (isRuntime ? "рантаймовый" : "межмодульный")
                            + " ФБ в позиции " + fbIndex + ": скомпилировался " + numFb + " ("
                            + GetFbName(numFb, isRuntime) + ")";
                    return fbIndex;
                }
                schemeStruct += "№" + fbs[fbIndex].FbType + " " + GetFbName(fbs[fbIndex].FbType, isRuntime) + Environment.NewLine;
                var shouldBe = fbs[fbIndex].FbType;
                if (shouldBe != numFb)
                {
                    err += "Не совпадает " + (isRuntime ? "рантаймовый" : "межмодульный")
                            + " ФБ в позиции " + fbIndex + ": должен быть " + shouldBe + " ("
                            + GetFbName(shouldBe, isRuntime) + "), а скомпилировался " + numFb + " ("
                            + GetFbName(numFb, isRuntime) + ")";
                    return fbIndex;
                }
                // Skips the two-byte FbType. IndexOffset now points at the first leg header.
                IndexOffset += 2;

                legNum = 0;
                int legCount = 0;
                bool stillLeg = false;
                // At least one leg is always read. Each call advances IndexOffset and reports
                // whether a leg follows rather than the 255 terminator.
                do
                {
                    ExtractLeg(bytes, ref IndexOffset, ref legNum, ref compiledStruct, out stillLeg);
                    legCount++;
                }
                while (stillLeg);
                // Expected count: declared input count capped by the real inputs, plus declared
                // output count capped by the real outputs, plus all variables. For example,
                // InputsCount 2 with three inputs, one output and no variables gives 2 + 1 + 0 =
                // 3.
                var shouldBeLC = Math.Min(fbs[fbIndex].InputsCount, fbs[fbIndex].Inputs.Count())
                                 + Math.Min(fbs[fbIndex].OutputsCount, fbs[fbIndex].Outputs.Count())
                                 + fbs[fbIndex].Variables.Count();
                if (legCount != shouldBeLC)
                {
                    err += "Не совпадает количество ног ФБ в позиции " + fbIndex + ": должно быть " + shouldBeLC
                        + ", а насчитали " + legCount;
                    return fbIndex;
                }
                fbIndex++;
            }

            return fbIndex;
        }

        /// <summary>
        /// Decodes one packed leg at IndexOffset and appends one tab-separated row to strResult. It
        /// then advances IndexOffset past the leg and past the terminator when one follows.
        /// </summary>
        private void ExtractLeg(byte[] bytes, ref int IndexOffset, ref int LegNum, ref string strResult, out bool StillLeg)
        {
            int oneByte, twoBytes, fourBytes;
            RecalcBytes(bytes, IndexOffset, out oneByte, out twoBytes, out fourBytes);

            strResult += ++LegNum + "\t";

            //тип ноги              
            int legType = oneByte & 3;
            // Bits 0–1 select the leg kind: 0 constant, 1 input, 2 output, 3 variable.
            switch (legType)
            {
                case 0:
                    strResult += "Константа\t";
                    break;
                case 1:
                    strResult += "Вход\t\t";
                    break;
                case 2:
                    strResult += "Выход\t\t";
                    break;
                case 3:
                    strResult += "Переменная\t";
                    break;
                default:
                    strResult += "???\t\t";
                    break;
            }

            //тип данных
            int dataType = (oneByte & 224) >> 5;
            // Bits 5–7 select the data type, 0 Bit through 5 TIME. Codes 6 and 7 are shown as
            // unknown.
            switch (dataType)
            {
                case 0:
                    strResult += "Bit\t\t";
                    break;
                case 1:
                    strResult += "UINT_08\t\t";
                    break;
                case 2:
                    strResult += "UINT_16\t\t";
                    break;
                case 3:
                    strResult += "UINT_32\t\t";
                    break;
                case 4:
                    strResult += "FLOAT\t\t";
                    break;
                case 5:
                    strResult += "TIME\t\t";
                    break;
                default:
                    strResult += dataType + "???\t\t";
                    break;
            }

            //массив/не массив
            int arr = (oneByte & 4) >> 2;
            strResult += arr + "\t";
            
            //смещение
            IndexOffset++;
            RecalcBytes(bytes, IndexOffset, out oneByte, out twoBytes, out fourBytes);
            if (legType == 0) //константа
            {
                if (arr == 1)
                {
                    strResult += "---\t";
                    strResult += twoBytes + "\t";
                    // A constant array is [count:2][count × element size]. Element size comes from
                    // FBValueType for the decoded data type.
                    IndexOffset += 2 + Word(bytes, IndexOffset) * new FBValueType { DataType = (DataType)dataType }.DataSize; // [длина][значения]
                    strResult += "---\t---";
                }
                else
                {
                    // Scalar constant widths: Bit and UINT_08 take one byte, UINT_16 two, UINT_32,
                    // TIME and FLOAT four. Data type codes 6 and 7 do not advance the offset.
                    switch (dataType)
                    {
                        case 0:
                        case 1:
                            strResult += oneByte;
                            IndexOffset++;
                            break;
                        case 2:
                            strResult += twoBytes;
                            IndexOffset += 2;
                            break;
                        case 3:
                        case 5:
                            strResult += fourBytes;
                            IndexOffset += 4;
                            break;
                        case 4:
                            strResult += fourBytes;
                            IndexOffset += 4;
                            break;
                    }
                    strResult += "\t---\t";
                    strResult += "---\t";
                    strResult += "---\t";
                }
            }
            else
            {
                // A non-constant array is [count:2][address:2]. A scalar is just [address:2].
                if (arr > 0) //массив
                {
                    strResult += "---\t";
                    strResult += twoBytes + "\t";
                    IndexOffset += 2;
                    RecalcBytes(bytes, IndexOffset, out oneByte, out twoBytes, out fourBytes);
                    strResult += twoBytes + "\t";
                    // An odd address is marked "Hi" in the row.
                    if (twoBytes % 2 > 0)
                        strResult += "Hi";
                    else
                        strResult += "---";
                    IndexOffset += 2;
                }
                else //не массив
                {
                    strResult += "---\t";
                    strResult += "---\t";
                    strResult += twoBytes + "\t";
                    if (twoBytes % 2 > 0)
                        strResult += "Hi";
                    else
                        strResult += "---";
                    IndexOffset += 2;
                }
            }

            strResult += Environment.NewLine;
            
            // Peeks at the next byte. 255 ends the FB and is consumed. Anything else is taken as
            // the next leg's header.
            RecalcBytes(bytes, IndexOffset, out oneByte, out twoBytes, out fourBytes);
            if (oneByte == 255)
            {
                StillLeg = false;
                IndexOffset += 1;
            }
            else
                StillLeg = true;
        }

        /// <summary>
        /// Слово бинарника в порядке байт, в котором он компилируется
        /// </summary>
        private int Word(byte[] bytes, int index)
        {
            // Two bytes in the compile's byte order. Bytes 0x01, 0x02 give 258 when big-endian and
            // 513 otherwise.
            return _useBigEndian ? bytes[index] * 256 + bytes[index + 1] : bytes[index] + bytes[index + 1] * 256;
        }

        /// <summary>
        /// Reads 1, 2 and 4 bytes at IndexOffset, always high byte first, for display in the rows.
        /// Near the end of the buffer the wider values fall back to the narrower one (at the last
        /// byte twoBytes equals oneByte), so reading never runs past the array.
        /// </summary>
        private void RecalcBytes(byte[] bytes, int IndexOffset, out int oneByte, out int twoBytes, out int fourBytes)
        {
            oneByte = bytes[IndexOffset];

            if (bytes.Length > IndexOffset + 1)
                twoBytes = bytes[IndexOffset] * 256 + bytes[IndexOffset + 1];
            else
                twoBytes = oneByte;
            if (bytes.Length > IndexOffset + 3)
                fourBytes = bytes[IndexOffset] * 16777216 + bytes[IndexOffset + 1] * 65536 +
                                                                   bytes[IndexOffset + 2] * 256 + bytes[IndexOffset + 3];
            else
                fourBytes = twoBytes;
        }

        /// <summary>
        /// Runtime FBs are shown by their type number. IO FBs get a fixed "no name yet" text.
        /// </summary>
        private string GetFbName(int fbNum, bool isRuntime)
        {
            if (isRuntime)
                return fbNum.ToString();

            return "пока без имени";
        }

        #endregion
    }
}
