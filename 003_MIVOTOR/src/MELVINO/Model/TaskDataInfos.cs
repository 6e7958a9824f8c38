/*
 * Holds the data carried by the different exchange tasks: reading and writing variable values,
 * reading variable descriptions, time sync, address registration and the silence window. Each
 * class overrides DoGetNetVarsInfo to list its variables as short text lines for the task's
 * readable description. RegisterRequest describes one registration request from a controller. Its
 * Comparer matches requests by their two MAC byte sequences only.
 */
using System.Collections.Generic;
using System.Linq;
using MIVOTOR.Model;
using MIVOTOR.Model.Utils;
using MivotorMinoVel_Tcp;

namespace MELVINO.Model
{
    /// <summary>
    /// Чтение значений сетевых переменных одного контроллера.
    /// </summary>
    public class ChangedVarsInfo<IChannelData> : TaskDataBase where IChannelData : class, IChannelDataBase, new()
    {
        public IEnumerable<MivotorMwNetVar<IChannelData>> NetVars { get; set; }

        protected override IEnumerable<string> DoGetNetVarsInfo()
        {
            // Each line is the variable index followed by its name.
            return NetVars.Select(nv => nv.NetVarIndex + " " + nv.Name);
        }
    }

    /// <summary>
    /// Чтение описаний сетевых переменных (по одному запросу на индекс).
    /// </summary>
    public class NetVarInfo : TaskDataBase
    {
        public ushort NetVarCount { get; set; }
        public ushort[] NetVarIndexes { get; set; }
        /// <summary>
        /// The list starts empty rather than null, so callers can add to it at once. Its private
        /// setter means the list object is not replaced from outside.
        /// </summary>
        public List<byte[]> NetVarInfos { get; private set; } = new List<byte[]>();

        protected override IEnumerable<string> DoGetNetVarsInfo()
        {
            // Only indexes are listed, because no names are known for these variables yet.
            return NetVarIndexes.Select(i => i.ToString());
        }
    }

    /// <summary>
    /// Синхронизация времени; индексы - переменные часов контроллера.
    /// </summary>
    public class SyncTimeInfo : TaskDataBase
    {
        /// <summary>
        /// The default indexes 7 to 12 cover year through second, and they are listed in that order
        /// below.
        /// </summary>
        public ushort YearIndex { get; set; } = 7;
        public ushort MonthIndex { get; set; } = 8;
        public ushort DayIndex { get; set; } = 9;
        public ushort HourIndex { get; set; } = 10;
        public ushort MinuteIndex { get; set; } = 11;
        public ushort SecondIndex { get; set; } = 12;

        protected override IEnumerable<string> DoGetNetVarsInfo()
        {
            return new[] { YearIndex, MonthIndex, DayIndex, HourIndex, MinuteIndex, SecondIndex }.Select(i => i.ToString());
        }
    }

    /// <summary>
    /// Запись значений сетевых переменных одного контроллера.
    /// </summary>
    public class WriteValuesInfo<IChannelData> : TaskDataBase where IChannelData : class, IChannelDataBase, new()
    {
        public ushort NVCRC { get; set; }
        public IEnumerable<KeyValuePair<MivotorMwNetVar<IChannelData>, byte[]>> ValuesToSend { get; set; }
        public List<ushort> WrittenNetVars { get; set; }

        protected override IEnumerable<string> DoGetNetVarsInfo()
        {
            // Each line gives the variable index and the bytes to be written, shown in hex.
            return ValuesToSend.Select(v => v.Key.NetVarIndex + " = " + v.Value.ToHexStr());
        }
    }

    /// <summary>
    /// Ответ на запрос регистрации: новый адрес контроллеру с этими MAC.
    /// </summary>
    public class RegisterResponseInfo : TaskDataBase
    {
        public ushort NvCrcIndex { get; set; }
        public ushort NvCrc { get; set; }
        public ushort Mac1Index { get; set; }
        public byte[] Mac1 { get; set; }
        public ushort Mac2Index { get; set; }
        public byte[] Mac2 { get; set; }
        /// <summary>
        /// The new address is written to variable 15 unless another index is set.
        /// </summary>
        public ushort AddressIndex { get; set; } = 15;
        public ushort Address { get; set; }

        protected override IEnumerable<string> DoGetNetVarsInfo()
        {
            // Both MACs come first as hex with no separator, then the address assignment as index
            // = value.
            return new[] { Mac1.ToHexStr(""), Mac2.ToHexStr(""), AddressIndex + " = " + Address };
        }
    }

    /// <summary>
    /// Время тишины: запросы регистрации, принятые от контроллеров.
    /// </summary>
    public class SilenceTaskInfo : TaskDataBase
    {
        public List<RegisterRequest> Requests { get; set; }

        protected override IEnumerable<string> DoGetNetVarsInfo()
        {
            // When Requests is null, no lines are produced instead of an exception.
            return (Requests ?? new List<RegisterRequest>()).Select(r => r.OldAddress + ": " + r.Mac1.ToHexStr("") + " " + r.Mac2.ToHexStr(""));
        }
    }

    /// <summary>
    /// Запрос регистрации нового контроллера.
    /// </summary>
    public class RegisterRequest
    {
        public EMivotorMwInstruction Instruction { get; set; }
        public ushort NvCrcIndex { get; set; }
        public ushort NvCrc { get; set; }
        public ushort Mac1Index { get; set; }
        public byte[] Mac1 { get; set; }
        public ushort Mac2Index { get; set; }
        public byte[] Mac2 { get; set; }
        public ushort OldAddress { get; set; }
        public TransasctionInfo Transaction { get; set; }
        public Route Route { get; set; }

        /// <summary>
        /// Запросы равны, если равны оба MAC.
        /// </summary>
        public static IEqualityComparer<RegisterRequest> Comparer { get; } = new MacComparer();

        private class MacComparer : IEqualityComparer<RegisterRequest>
        {
            public bool Equals(RegisterRequest x, RegisterRequest y)
            {
                // The comparison is by byte content, so requests holding equal MACs in different
                // arrays match. Instruction, address, transaction and route are ignored, which
                // lets a set or Distinct keep one request per device.
                return x.Mac1.SequenceEqual(y.Mac1) && x.Mac2.SequenceEqual(y.Mac2);
            }

            public int GetHashCode(RegisterRequest obj)
            {
                // The hash runs over Mac1 then Mac2, which matches Equals. Example: Mac1 {1} and
                // Mac2 {2} give 17*31+1 = 528, then 528*31+2 = 16370. Overflow wraps in the
                // default unchecked context.
                return obj.Mac1.Concat(obj.Mac2).Aggregate(17, (h, b) => h * 31 + b);
            }
        }
    }
}
