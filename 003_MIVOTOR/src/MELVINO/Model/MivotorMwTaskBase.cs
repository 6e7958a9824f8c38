/*
 * Assembles a controller's multi-frame answer from its wagons, keeping only the frames of one
 * parovoz (transaction). Every frame has a header with the parovoz, wagon count and wagon number,
 * and the offset of that header grows by 3 bytes for each unit of pack[3]. AddPacket stores the
 * payload of each accepted frame under its wagon number. Once the number of distinct wagons
 * reaches the count, it joins them in wagon order into DataPacket. SetParovoz limits acceptance to
 * the sent transaction and resets the assembly. OnProtoFail discards partial data, and Succeeded
 * combines Error, that failure flag and IsComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTOR.Model;
using MivotorMinoVel_Tcp;

namespace MELVINO.Model
{
    /// <summary>
    /// Задача обмена с контроллером М12: данные для упаковщиков и сборка ответа из вагонов транзакции.
    /// </summary>
    public class MivotorMwTaskBase<IChannelData> : IMivotorMwData<IChannelData>, IMivotorMwProto<IChannelData>
        where IChannelData : class, IChannelDataBase, new()
    {
        /// <summary>
        /// A sorted key makes Values come out in ascending wagon order, whatever the order of
        /// arrival. A repeated wagon number overwrites the earlier payload and is not counted
        /// twice.
        /// </summary>
        private readonly SortedDictionary<byte, byte[]> _wagons = new SortedDictionary<byte, byte[]>();
        /// <summary>
        /// While this is null, CheckParovoz accepts frames of any transaction.
        /// </summary>
        private byte? _parovoz;          // номер отправленной транзакции; null - принимаются любые
        private byte _wagonsParovoz;     // транзакция, вагоны которой собираются
        private bool _protoFailed;

        public M12Controller<IChannelData> Controller { get; set; }
        public string Error { get; set; }
        public Guid Id { get; set; }
        public EMivotorMwInstruction Instruction { get; set; }
        public ushort Retries { get; set; }
        public TaskDataBase TaskData { get; set; }
        public EMivotorMwTaskType TaskType { get; set; }
        public TimeSpan Timeout { get; set; }
        public bool NeedAnswer { get; set; } = true;
        public bool IsBroadcast { get; set; }
        public bool IsAnswerToSlave { get; set; }
        public TransasctionInfo Transaction { get; set; }
        public byte[] SentPacket { get; set; }
        public IEnumerable<byte[]> ReceivedPacket { get; set; }
        public byte[] RawReceivedBuff { get; set; }

        /// <summary>
        /// Данные собранной транзакции (начиная с байта инструкции).
        /// </summary>
        public byte[] DataPacket { get; private set; }
        public byte WagonCount { get; private set; }
        public bool IsComplete { get; private set; }

        public Route CurrentRoute
        {
            get { return Controller == null ? null : Controller.CurrentRoute; }
        }

        /// <summary>
        /// Принимает кадр своей транзакции; true, когда собраны все её вагоны.
        /// </summary>
        public bool AddPacket(byte[] pack)
        {
            var parovoz = GetParovoz(pack);
            var wagonCount = GetWagonCount(pack);
            var wagon = GetWagon(pack);
            if (!CheckParovoz(parovoz, wagonCount, wagon)) return false;

            // A frame of another transaction, or any frame that arrives after an assembly
            // completed, starts the collection again from empty. This keeps wagons of two
            // transactions from mixing.
            if (IsComplete || _wagonsParovoz != parovoz)
            {
                _wagons.Clear();
                IsComplete = false;
                _wagonsParovoz = parovoz;
            }
            WagonCount = wagonCount;
            // The payload starts just past the wagon byte, and the last 2 bytes of the frame are
            // left out. Example: with pack[3] = 2, start is 20, so a 30-byte frame contributes
            // bytes 20 to 27.
            var start = 14 + 3 * pack[3];
            _wagons[wagon] = pack.Skip(start).Take(pack.Length - 2 - start).ToArray();
            // Completion compares the count of distinct wagons stored with the wagon count of the
            // latest frame. With a count of 3, wagons 1, 2 and 3 complete the answer.
            if (_wagons.Count < wagonCount) return false;

            DataPacket = _wagons.Values.SelectMany(w => w).ToArray();
            // A later full assembly clears the failure left by an earlier OnProtoFail.
            _protoFailed = false;
            return IsComplete = true;
        }

        public bool CheckParovoz(byte par, byte wagCnt, byte wag)
        {
            // Wagon numbers are 1-based: 0, or a number above the count, is rejected.
            return (_parovoz == null || _parovoz == par) && wag >= 1 && wag <= wagCnt;
        }

        public void SetParovoz(byte SentParovoz)
        {
            _parovoz = SentParovoz;
            _wagons.Clear();
            IsComplete = false;
        }

        public byte GetParovoz(byte[] pack)
        {
            // With pack[3] = 0 the parovoz, count and wagon bytes are at offsets 11, 12 and 13.
            // Each unit of pack[3] moves all three by 3.
            return pack[11 + 3 * pack[3]];
        }

        public byte GetWagonCount(byte[] pack)
        {
            return pack[12 + 3 * pack[3]];
        }

        public byte GetWagon(byte[] pack)
        {
            return pack[13 + 3 * pack[3]];
        }

        /// <summary>
        /// Сбой обмена: недособранная транзакция отбрасывается.
        /// </summary>
        public void OnProtoFail()
        {
            _protoFailed = true;
            _wagons.Clear();
            IsComplete = false;
        }

        public bool Succeeded()
        {
            // When NeedAnswer is false, a task with no error and no protocol failure succeeds even
            // though nothing was assembled.
            return string.IsNullOrEmpty(Error) && !_protoFailed && (!NeedAnswer || IsComplete);
        }

        public override string ToString()
        {
            return TaskType + " " + Instruction + " -> " + (Controller == null ? "?" : Controller.GetReadableName())
                + (TaskData == null ? "" : ": " + string.Join(", ", TaskData.GetNetVarsInfo()));
        }
    }
}
