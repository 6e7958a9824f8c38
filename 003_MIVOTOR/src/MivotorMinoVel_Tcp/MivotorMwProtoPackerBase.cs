/*
 * Frames outgoing payloads in the MW transport format and cuts incoming frames out of a byte
 * stream. DoPack builds the frame: a 0xFA header, a two-byte total length, a route header,
 * addresses, a transaction triple, the payload, and a trailing CRC16. DoTryAccept scans the
 * receive buffer, resynchronising on the header byte and checking length and CRC. It hands each
 * candidate frame to the task, which decides when a full answer has been assembled. The private
 * Get helpers read header fields at offsets that depend on the retranslator count in byte 3.
 */
using System;
using System.Collections.Generic;
using MinoVel.Infrastructure.Driver.Stat;
using System.Linq;
using Beldeno.Tools;
using MIVOTOR.Model;
using MIVOTOR.Model.Utils;
using MELVINO.Model;

namespace MivotorMinoVel_Tcp
{
    public class MivotorMwProtoPackerBase <IChannelData> : ProtoPacker <IMivotorMwProto<IChannelData>, IChannelData> where IChannelData: class, IChannelDataBase, new ()
    {
        /// <summary>
        /// Incremented on every packed frame and wrapping from 255 to 0. It supplies the
        /// transaction number unless the frame answers a slave transaction that is already known.
        /// </summary>
        private byte _lastTransactionNumber = 0;
        
        private const ushort _rotorAddress = 0;
        /// <summary>
        /// The high bit marks an answer in the byte after the sender address. In route entries it
        /// marks a retranslator that has already been passed.
        /// </summary>
        private const byte _passMark = 0x80;
        private const byte _wasConcat = 0x40;
        private const byte _mivotorMWHeader = 0xFA;

        /// <summary>
        /// This is the size of the smallest frame. With no route and an empty payload, the 11 body
        /// bytes plus header, length and CRC give 16.
        /// </summary>
        private const byte _minPacketLength = 16;

        protected override byte[] DoPack(IMivotorMwProto<IChannelData> task, byte[] data)
        {
            // Registration requests are only received, never sent, so no frame is built for them.
            if (task.TaskType == EMivotorMwTaskType.RegisterRequest) return null;
            
            if (data == null) data = new byte[0];
            _lastTransactionNumber++;
            
            var buff = new List<byte>();
            // Кол-во ретрансляторов на маршруте
            if (task.CurrentRoute == null) buff.Add(0);
            else buff.Add((byte) task.CurrentRoute.Retranslators.Count());

            // Признаки: Широковещательность, Ответ от Slave, Пакет ответа
            buff.Add((byte) ((task.IsAnswerToSlave ? PacketFlags.IsAnswer : 0) | 
                             (task.IsBroadcast ? PacketFlags.BroadcastPacket : 0) | 
                             (task.IsAnswerToSlave ? PacketFlags.PacketFomSlave : 0)));

            // Адрес назначения
            buff.AddRange(BitConverter.GetBytes(task.IsAnswerToSlave ? task.Controller.Address : _rotorAddress));
            // Резерв
            buff.Add(0);

            // Маршрут
            if (task.CurrentRoute != null && task.CurrentRoute.Retranslators.Any())
            {
                // Each retranslator takes three bytes: its address followed by its kind.
                foreach (var retranslator in task.CurrentRoute.Retranslators)
                {
                    buff.AddRange(BitConverter.GetBytes(retranslator.address));
                    buff.Add((byte) retranslator.retranslationKind);
                }
            }

            // Адрес отправителя
            buff.AddRange(BitConverter.GetBytes(task.IsAnswerToSlave ? _rotorAddress : task.Controller.Address));
            // Признаки: Пакет ответа
            buff.Add((byte) (task.IsAnswerToSlave ? _passMark : 0x00));
            // Порядковый номер
            var transactionNumber = task.IsAnswerToSlave && task.Transaction != null
                ? task.Transaction.transactionNumber
                : _lastTransactionNumber;

            buff.Add(transactionNumber);
            // Gives the task the number it should later match against answers.
            task.SetParovoz(transactionNumber);

            // Длина транзакции
            buff.Add(1);
            // Номер инструкции в транзакции
            buff.Add(1);
            // Records the transaction so later frames of the same exchange can reuse it.
            if (task.Transaction == null) task.Transaction = new TransasctionInfo {transactionNumber = transactionNumber};
            buff.AddRange(data);

            // The total frame length counts the body plus 1 header byte, 2 length bytes and 2 CRC
            // bytes. An empty frame with no route gives 11 + 5 = 16.
            var lenBytes = BitConverter.GetBytes((ushort)(buff.Count +2 +2 +1));
            // Inserting the high byte first and then the low byte at position 0 leaves the length
            // in BitConverter order right after the header.
            buff.Insert(0, lenBytes[1]);
            buff.Insert(0, lenBytes[0]);
            buff.Insert(0, _mivotorMWHeader);

            // The CRC covers header, length and body. It is appended in BitConverter order, which
            // IsCRCValid checks.
            buff.AddRange(BitConverter.GetBytes(buff.ToArray().CalcCRC16()));

            FireStatValues(task, SentPacketProp, buff.ToArray().ToHexStr());

            return buff.ToArray();
        }
        
        /// <summary>
        /// buff is passed by reference, so the caller keeps whatever follows the consumed frames.
        /// The result is OK once a full answer is assembled. It is NeedMoreData when the data runs
        /// out mid-frame or only foreign frames were seen. It is Error after a CRC mismatch that is
        /// not followed by a later success. It is Unknown when buff starts empty.
        /// </summary>
        protected override AcceptResult DoTryAccept(IMivotorMwProto<IChannelData> task, ref byte[] buff, out IEnumerable<PacketBase> res,
            out string error)
        {
            var packets = new List<PacketBase>();
            var ares = AcceptResult.Unknown;
            res = packets;
            error = String.Empty;

            while (buff.Any())
            {
                // Пропускаем мусор до признака начала ответа
                buff = SkipToHeader(buff);

                if (buff.Length < _minPacketLength)
                {
                    error = $"Недостаточно данных в буфере: {buff.Length}. Надо не меньше {_minPacketLength}";
                    return AcceptResult.NeedMoreData;
                }

                // The length field sits right after the header at offsets 1–2 and counts the whole
                // frame, including the CRC.
                var len = BitConverter.ToUInt16(buff, 1);
                // A declared length below the minimum cannot be a frame. The header byte is
                // dropped and the scan looks for the next header.
                if (len < _minPacketLength)
                {
                    // Длина меньше минимальной?
                    buff = SkipToHeader(buff.Skip(1).ToArray()); // ошибка, пропускаем байт, ищем новый заголовок
                    continue;
                }

                if (buff.Length < len)
                {
                    // Недостаточно буфера для пакета
                    len = BitConverter.ToUInt16(buff, 2);
                    var pos = buff[1];
                    // A truncated frame whose second byte is itself a header may really be a frame
                    // starting one byte later. The recursive attempt on that shifted buffer is
                    // used only if it fully succeeds.
                    if (pos == _mivotorMWHeader)
                    {
                        var subs = buff.Skip(1).ToArray();
                        IEnumerable<PacketBase> basePackets;
                        var subRes = DoTryAccept(task, ref subs, out basePackets, out error);
                        if (subRes == AcceptResult.OK)
                        {
                            buff = subs;
                            packets.AddRange(basePackets);
                            ares = AcceptResult.OK;
                            break;
                        }
                    }

                    ares = AcceptResult.NeedMoreData;
                    break;
                }

                // A CRC mismatch drops just the header byte and scans on, so a real frame that
                // overlaps the bad one can still be found.
                if (!IsCRCValid(buff, len))
                {
                    FireStatValues(task, ErrorProp, "Не совпала CRC пакета");
                    error = "Ошибка CRC";
                    ares = AcceptResult.Error;
                    buff = SkipToHeader(buff.Skip(1).ToArray()); // ошибка CRC, пропускаем байт, ищем новый заголовок
                    continue;
                }

                var current = buff.Take(len).ToArray();
                // The task decides whether this frame completes its answer. The assembled payload
                // is then read back from task.DataPacket rather than from this frame.
                if (task.AddPacket(current)) // Нужные, собрали пакет, выдем из цикла
                {
                    packets.Add(new MivotorMwPacket
                    {
                        data = task.DataPacket,
                        senderAddress = GetSenderAddress(current),
                        route = GetRoute(current),
                        packetFlags = GetPacketFlags(current),
                        transasctionInfo = GetTransactionInfo(current),
                        receiverAddress = GetReceiverAddress(current)
                    });

                    // Only the first completed answer is taken. The rest of the buffer,
                    // resynchronised to the next header, is left for the next call.
                    buff = SkipToHeader(buff.Skip(len).ToArray());
                    ares = AcceptResult.OK;
                    break;
                }

                // Not our packet
                buff = buff.Skip(len).ToArray();
                // A frame the task did not accept is discarded whole, and scanning continues.
                ares = AcceptResult.NeedMoreData;
            }

            return ares;
        }

        private ushort GetReceiverAddress(byte[] currentPacket)
        {
            if (currentPacket.Length < 4) return 0XFFFF;
            // Reads the two bytes just after the route: with n retranslators this is offset 8 +
            // 3n, so offset 8 when there is no route. 0xFFFF is returned when the frame is too
            // short.
            var pos = (ushort) ((currentPacket[3]+1) * 3 + 5);
            if (currentPacket.Length < pos) return 0XFFFF;
            return BitConverter.ToUInt16(currentPacket, pos);
        }

        private TransasctionInfo GetTransactionInfo(byte[] currentPacket)
        {
            if (currentPacket.Length < 4) return null;
            // The transaction triple follows the route, two address bytes and one mark byte,
            // starting at offset 11 + 3n. With no route it is read from bytes 11, 12 and 13.
            var pos = (ushort) ((currentPacket[3]+2) * 3 + 5);
            if (currentPacket.Length < pos + 3) return null;
            return new TransasctionInfo
            {
                transactionNumber = currentPacket[pos],
                transactionLength = currentPacket[pos+1],
                transactionItemNumber = currentPacket[pos+2],
            };
        }

        private PacketFlags GetPacketFlags(byte[] currentPacket)
        {
            int flags;
            // Byte 4 is the flags byte written by DoPack. A frame too short to hold it reads as no
            // flags.
            if (currentPacket.Length >= 5) flags = currentPacket[4];
            else flags = 0;
            
            return (PacketFlags)flags;
        }

        private Route GetRoute(byte[] currentPacket)
        {
            if (currentPacket.Length < 4) return null;
            var pos = (ushort) ((currentPacket[3]+1) * 3 + 5);
            if (currentPacket.Length < pos) return null;

            var route = new List<Retranslator>();
            // Route entries start at offset 8, three bytes each. In the kind byte, the high bit is
            // the passed mark and the other bits are the retranslator kind. For example, 0x81
            // means passed with kind 1.
            for (int i = 0; i < currentPacket[3]; i++)
            {
                route.Add(new Retranslator
                {
                    address = BitConverter.ToUInt16(currentPacket, 8 + i * 3),
                    isPassed = (currentPacket[8 + i * 3 + 2] & _passMark) == _passMark,
                    retranslationKind = (RetranslatorKind) (currentPacket[8 + i * 3 + 2] & ~_passMark)
                });
            }

            // A frame without retranslators yields null rather than an empty route.
            return route.Any() ? new Route(route) : null;
        }

        private ushort GetSenderAddress(byte[] currentPacket)
        {
            // Combines bytes 5 and 6 as a little-endian value. Frames shorter than 7 bytes give
            // 0xFFFF.
            return currentPacket.Length < 7 ? (ushort) 0XFFFF : (ushort) (currentPacket[5] | (currentPacket[6] << 8));
        }
        
        private static bool IsCRCValid(byte[] buff, ushort length)
        {
            // The CRC is computed over everything but the last two bytes of the declared length,
            // then compared low byte first with the stored pair.
            var crc = BitConverter.GetBytes(buff.Take(length - 2).ToArray().CalcCRC16());
            return crc[0] == buff[length - 2] && crc[1] == buff[length - 1];
        }

        private static byte[] SkipToHeader(byte[] buff)
        {
            // Drops every byte before the first 0xFA, giving an empty array if none is found.
            return buff.SkipWhile(t => t != _mivotorMWHeader).ToArray();
        }

        public override void Initialize(MinoVel.Infrastructure.Common.NodeHierarchy settings)
        {
        }
    }
}
