/*
 * Turns M12 network-variable tasks into request payloads and turns decoded answers back into
 * variable values and task results. DoPack branches on the task type and builds each request
 * payload the same way: an instruction byte followed by variable indexes, index/value pairs, or
 * registration fields. DoUnpack takes the payloads of received answers, reads the first byte as
 * the instruction, and parses the rest according to the same task type. Parsed values are written
 * into the task's variables or into its TaskData. The controller's NVCRC is refreshed from read
 * answers and later embedded in write requests. After the answers are processed, the controller is
 * told the exchange succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldeno.Tools;
using MinoVel.Entities;
using MIVOTOR.Model;
using MIVOTOR.Model.Utils;
using MivotorMinoVel_Tcp;

namespace MELVINO.Model
{
    public class MivotorMwDPacker<IChannelData> : DataPacker<IMivotorMwData<IChannelData>, M12Controller<IChannelData>> where IChannelData : class, IChannelDataBase, new()
    {
        /// <summary>
        /// Returns null for a null task, and for a SyncTime or RegisterResponse task whose TaskData
        /// has the wrong type. An empty sequence means there is nothing to send for this task.
        /// </summary>
        protected override IEnumerable<byte[]> DoPack(IMivotorMwData<IChannelData> task)
        {
            if (task == null) return null;
            
            var buff = new List<byte>();
            switch (task.TaskType)
            {
                // A read produces a single packet that asks for every listed variable at once: the
                // instruction byte followed by each variable's index, in NetVars order. DoUnpack
                // expects the values back in that same order.
                case EMivotorMwTaskType.ReadValues:
                    var readValuesInfo = task.TaskData as ChangedVarsInfo<IChannelData>;
                    buff.Add((byte) task.Instruction);
                    foreach (var netVar in readValuesInfo.NetVars)
                        buff.AddRange(netVar.NetVarIndex.ToBytes());
                    var res = buff.ToArray();
                    FireStatValues(task, SentPacketProp, res.ToHexStr());
                    FireStatValues(task, VarCountProp, readValuesInfo.NetVars.Count().ToString());
                    return new[] {res};

                // Descriptions are requested one variable per packet, so three indexes yield three
                // packets, each holding the instruction byte plus one index. Clearing buff after
                // each packet keeps the earlier indexes out of the next one.
                case EMivotorMwTaskType.NetVarInfo:
                    var netVarInfo = task.TaskData as NetVarInfo;
                    if (!netVarInfo.NetVarIndexes.Any()) return new List<byte[]>();
                
                    var packets = new List<byte[]>();
                    foreach (var netVarIndex in netVarInfo.NetVarIndexes)
                    {
                        buff.Add((byte) task.Instruction);
                        buff.AddRange(netVarIndex.ToBytes());
                        var packet = buff.ToArray();
                        packets.Add(packet);
                        buff.Clear();
                    }

                    FireStatValues(task, SentPacketProp, "Пакеты на чтение описаний сетевых переменных: " + packets.Count);
                    FireStatValues(task, VarCountProp, packets.Count.ToString());
                    return packets;
                
                // Registration requests arrive from devices unasked, so nothing is sent here.
                // DoUnpack only collects them.
                case EMivotorMwTaskType.RegisterRequest:
                    return new List<byte[]>();

                case EMivotorMwTaskType.SyncTime:
                    var st = task.TaskData as SyncTimeInfo;
                    if (st == null) return null;

                    // Uses the local clock. Each field goes out as a variable index followed by a
                    // one-byte value. The year is sent as an offset from 1970, and the (byte)
                    // casts keep only the low eight bits of each value.
                    var dt = System.DateTime.Now;
                    var stBuff = new List<byte>();
                    stBuff.Add((byte) task.Instruction);
                    stBuff.AddRange(st.YearIndex.ToBytes());
                    stBuff.Add((byte)(dt.Year - 1970));
                    stBuff.AddRange(st.MonthIndex.ToBytes());
                    stBuff.Add((byte) (dt.Month));
                    stBuff.AddRange(st.DayIndex.ToBytes());
                    stBuff.Add((byte) (dt.Day));
                    stBuff.AddRange(st.HourIndex.ToBytes());
                    stBuff.Add((byte) (dt.Hour));
                    stBuff.AddRange(st.MinuteIndex.ToBytes());
                    stBuff.Add((byte) (dt.Minute));
                    stBuff.AddRange(st.SecondIndex.ToBytes());
                    stBuff.Add((byte) (dt.Second));
                    return new List<byte[]> {stBuff.ToArray()};
                
                case EMivotorMwTaskType.WriteValues:
                    var writeValuesInfo = task.TaskData as WriteValuesInfo<IChannelData>;
                    buff.Add((byte) task.Instruction);
                    // The packet starts with the index of the CRC variable and the controller's
                    // current NVCRC. That CRC is the one DoUnpack stores when a read returns the
                    // CRC variable.
                    buff.AddRange(M12Controller<IChannelData>.NetVarsCRCIndex.ToBytes());      // Команда записи данных в ДШ
                    buff.AddRange(writeValuesInfo.NVCRC.ToBytes());
                    // Each value is appended as already-encoded raw bytes right after its index,
                    // with no length field.
                    foreach (var netVarValue in writeValuesInfo.ValuesToSend)
                    {
                        buff.AddRange(netVarValue.Key.NetVarIndex.ToBytes());
                        buff.AddRange(netVarValue.Value);
                    }
                    var data = buff.ToArray();
                    FireStatValues(task, SentPacketProp, data.ToHexStr());
                    FireStatValues(task, VarCountProp, writeValuesInfo.ValuesToSend.Count().ToString());
                    return new[] {data};

                case EMivotorMwTaskType.RegisterResponse:
                    var registerResponseInfo = task.TaskData as RegisterResponseInfo;
                    if (registerResponseInfo == null) return null;
                
                    // The reply lays out four index/value pairs: CRC, first MAC, second MAC, and
                    // the assigned address.
                    buff.Add((byte) task.Instruction);
                    buff.AddRange(registerResponseInfo.NvCrcIndex.ToBytes());
                    buff.AddRange(registerResponseInfo.NvCrc.ToBytes());
                    buff.AddRange(registerResponseInfo.Mac1Index.ToBytes());
                    buff.AddRange(registerResponseInfo.Mac1);
                    buff.AddRange(registerResponseInfo.Mac2Index.ToBytes());
                    buff.AddRange(registerResponseInfo.Mac2);
                    buff.AddRange(registerResponseInfo.AddressIndex.ToBytes());
                    buff.AddRange(registerResponseInfo.Address.ToBytes());
                    
                    var bytestowrite = buff.ToArray();
                    FireStatValues(task, SentPacketProp, bytestowrite.ToHexStr());
                    // A registration reply carries no variable values, so the count is reported as
                    // zero.
                    FireStatValues(task, VarCountProp, 0.ToString());
                    return new[] {bytestowrite};
                
                // Any other task type produces no packets.
                default: return new byte[][] { };
            }
        }

        /// <summary>
        /// Each answer's payload is parsed according to the task type, not according to the
        /// instruction byte it carries. Variables that receive values are collected into the
        /// result, and stats is never filled here. Null or empty answers, or a null task, are
        /// skipped.
        /// </summary>
        protected override IEnumerable<NetworkVariable> DoUnpack(IMivotorMwData<IChannelData> task, IEnumerable<PacketBase> answers,
            out IReadOnlyCollection<PropertyValue> stats)
        {
            stats = null;
            if (answers == null || !answers.Any()) return new NetworkVariable[] { };

            var res = new List<NetworkVariable>();
            foreach (MivotorMwPacket answer in answers)
            {
                if (answer == null) continue;
                var data = answer.data;
                if (data == null || data.Length == 0 || task == null) continue;

                FireStatValues(task, ReceivedPacketProp, data.ToHexStr());
                
                var i = 0;
                // The first byte is the instruction, so parsing of the payload starts at offset 1.
                var instruction = (EMivotorMwInstruction)data[i++];
                switch (task.TaskType)
                {
                    case EMivotorMwTaskType.ReadValues:
                        var rv = task.TaskData as ChangedVarsInfo<IChannelData>;
                        foreach (var br in rv.NetVars)
                        {
                            var length = br.DataType.GetTypeLength(); 
                            // Values sit back to back in NetVars order, and each takes its type
                            // length times its array length. For example, a type of length 4 with
                            // ArrayLength 3 needs 12 bytes from offset i. If the answer is
                            // shorter, the variable is marked as failed.
                            if (i + length * br.ArrayLength > data.Length)
                                br.Value = br.Value.SetFail_();
                            else
                            {
                                br.Value = new PropertyValue( data.ToStringArray(TypeTools.GetTypeCode(br.DataType), br.ArrayLength, i), br.Id);
                                // A successful read of the CRC variable updates the controller's
                                // NVCRC, which later write requests carry.
                                if (br.NetVarIndex == M12Controller<IChannelData>.NetVarsCRCIndex && br.HasValue())
                                    task.Controller.NVCRC = br.GetValue();
                            }
                            
                            // The offset advances even after a failure. Once one variable overruns
                            // the data, every later one also fails the length check instead of
                            // being read from a shifted position.
                            i += length * br.ArrayLength;
                            res.Add(br);
                        }
                        break;
                    
                    case EMivotorMwTaskType.NetVarInfo:
                        var nvi = task.TaskData as NetVarInfo;
                        // The raw description bytes after the instruction are stored as-is, one
                        // entry per answer, in the order the answers arrive.
                        nvi.NetVarInfos.Add(data.Skip(i).ToArray());
                        break;
            
                    case EMivotorMwTaskType.RegisterRequest:
                        var rt = task.TaskData as SilenceTaskInfo;
                        // Ensures that TaskData is a SilenceTaskInfo holding a request list, so
                        // that requests can be accumulated across answers.
                        if (rt == null) task.TaskData = rt = new SilenceTaskInfo();
                        if (rt.Requests == null) rt.Requests = new List<RegisterRequest>();
                        // Fixed layout after the instruction byte: CRC index at 1–2, CRC at 3–4,
                        // first MAC index at 5–6, first MAC at 7–12, second MAC index at 13–14,
                        // second MAC at 15–20. The sender address, transaction and route come from
                        // the frame header.
                        rt.Requests.Add(
                            new RegisterRequest
                            {
                                Instruction = instruction,
                                NvCrcIndex = BitConverter.ToUInt16(data, i),
                                NvCrc = BitConverter.ToUInt16(data, i + 2),
                                Mac1Index = BitConverter.ToUInt16(data, i + 4),
                                Mac1 = data.Skip(i + 6).Take(6).ToArray(),
                                Mac2Index = BitConverter.ToUInt16(data, i + 12),
                                Mac2 = data.Skip(i + 14).Take(6).ToArray(),
                                OldAddress = answer.senderAddress,
                                Transaction = answer.transasctionInfo,
                                Route = answer.route
                                 
                            }
                            );
                        break;
                    
                    case EMivotorMwTaskType.WriteValues:
                        var wv = task.TaskData as WriteValuesInfo<IChannelData>;
                        var writtenNetVars = new List<ushort>();
                        // Confirmations are taken from every packet in task.ReceivedPacket, not
                        // only the current answer. Packets that do not start with WriteNvValues
                        // are ignored.
                        foreach (var sb in task.ReceivedPacket)
                        {
                            // After the instruction byte, each byte pair is one confirmed index.
                            // For example, a confirmation of 0x05 0x00 0x07 0x00 yields indexes 5
                            // and 7 on a little-endian host. A trailing odd byte is dropped.
                            if (sb.Length <= 1 || sb[0] != (byte) EMivotorMwInstruction.WriteNvValues) continue; 
                            else
                                for (var j = 1; j + 2 <= sb.Length; j += 2) writtenNetVars.Add(BitConverter.ToUInt16(sb, j));
                        }

                        wv.WrittenNetVars = writtenNetVars;
                        var s = string.Empty;
                        foreach (var sentMv in wv.ValuesToSend)
                        {
                            // Each unconfirmed variable appends a message, and the concatenated
                            // text becomes task.Error below.
                            if (!writtenNetVars.Contains(sentMv.Key.NetVarIndex))
                                s += $"Не удалась запись сетевой переменной {sentMv.Key.Name} ({sentMv.Key.NetVarIndex})";
                            else
                            {
                                var pos = 0;
                                try
                                {
                                    // A confirmed variable takes the value that was sent, decoded
                                    // from its raw bytes. If decoding throws, the error is
                                    // reported as a stat and the variable is left out of the
                                    // result.
                                    sentMv.Key.Value =
                                        new PropertyValue(
                                            sentMv.Value.GetStringValue(TypeTools.GetTypeCode(sentMv.Key.DataType), ref pos), sentMv.Key.Id);
                                    res.Add(sentMv.Key);
                                }
                                catch (Exception e)
                                {
                                    FireStatValues(task, ErrorPropID, e.Message);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(s))
                            task.Error = s;
                        break;
                    
                    // An unhandled task type returns at once, without calling Succeeded.
                    default: return new NetworkVariable[] { };
                }
            }

            // Reached once per call, after the loop, even if every answer was skipped.
            task.Controller.Succeeded();
            return res;
        }
		
		#region Не используемые методы
        /// <summary>
        /// Settings, sources and subscriptions are ignored, so these overrides have no effect.
        /// </summary>
        public override void Initialize(MinoVel.Infrastructure.Common.NodeHierarchy settings)
        {
        } 
        
        public override void SetSources(MinoVel.Infrastructure.Common.NodeHierarchy srcBranch)
        {                  
        }
        
        public override void Subscribe(IEnumerable<System.Guid> subscribedNetVars)
        {                  
        }
        
        #endregion
    }

}
