/*
 * Per-request state carried by a protocol exchange: retry count and timeout, whether a reply is
 * awaited, the sent packet, the raw received buffer and the parsed received packets, plus a
 * failure callback.
 */
namespace MIVOTOR.Model
{
    using MinoVel.Infrastructure.Driver.Stat;
    using System;
    using System.Collections.Generic;

    public interface IBaseProtoData : IEmpty
    {
        ushort              Retries         { get; }
        TimeSpan            Timeout         { get; }
        void                OnProtoFail();
        bool                NeedAnswer      { get; }
        byte[]              SentPacket      { get; set; }
        IEnumerable<byte[]> ReceivedPacket  { get; set; }
        byte[]              RawReceivedBuff { get; set; }
    }


}
