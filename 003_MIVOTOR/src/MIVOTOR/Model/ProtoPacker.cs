/*
 * Frames payload bytes for a protocol and extracts packets from received buffers, handing both
 * steps to DoPack and DoTryAccept. Exceptions from either are caught and reported as the error
 * statistic, and a failed accept becomes AcceptResult.Error and calls task.OnProtoFail. A
 * successful accept updates the received statistics and hands the non-null packet bodies to the
 * task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using log4net;
using MinoVel.Infrastructure.Driver;
using MinoVel.Infrastructure.Driver.Stat;
using MIVOTOR.Model.Utils;


namespace MIVOTOR.Model
{
    public abstract class ProtoPacker<ICmdPdata, IChannelData> : StatisticsOwner, IDisposable
        where ICmdPdata : IBaseProtoData, ITaskInfo<NetworkVariable>
    {
        // ----------- behaviour -------------
        protected abstract byte[] DoPack(ICmdPdata task, byte[] data);
        protected abstract AcceptResult DoTryAccept(ICmdPdata task, ref byte[] buff, out IEnumerable<PacketBase> res, out string error);

        public abstract void Initialize(MinoVel.Infrastructure.Common.NodeHierarchy settings);


        /// <summary>
        /// Static, so it is shared by every instance of the same closed generic type and holds the
        /// last packet packed by any of them.
        /// </summary>
        static byte[] lastsentpacket;

        public byte[] Pack(ICmdPdata task, byte[] data)
        {
            byte[] v = null;
            try
            {
                v = DoPack(task, data);
                // Only reached when DoPack succeeds, so a failed pack leaves the task's previous
                // SentPacket in place.
                task.SentPacket = v;
            }
            catch (Exception e)
            {
                FireStatValues(task, ErrorProp, e.Message);
            }
            FireStatValues(task, SentPacketProp, StringBuffConverter.ToHexStr(v));
            // Back-to-back identical packets print a marker through Debug.Print, which runs only
            // in DEBUG builds.
            if(lastsentpacket!= null && v != null && lastsentpacket.SequenceEqual(v))
                Debug.Print("!!!");
            // Overwritten even with null after a failure, so the next comparison is skipped.
            lastsentpacket = v;

            return v;
        }

        /// <summary>
        /// Running total over the lifetime of this instance; for example, accepts of 3 and then 2
        /// packets report 5.
        /// </summary>
        internal ulong PacketsReceived = 0;
        public AcceptResult TryAccept(ICmdPdata task, ref byte[] buff, out IEnumerable<PacketBase> res, out string error)
        {
            // Preset so error is assigned even when DoTryAccept throws.
            error = string.Empty;
            AcceptResult v;
            try
            {
                v = DoTryAccept(task, ref buff, out res, out error);
            }
            catch (Exception e)
            {
                v = AcceptResult.Error;
                res = null;

                FireStatValues(task, ErrorProp, e.Message);
            }
            // Results other than Error and OK fall through with no statistics and no task update.
            if(v == AcceptResult.Error)
                task.OnProtoFail();
            else if (v == AcceptResult.OK)
            {
                FireStatValues(task, ReceivedPacketProp, string.Join(Environment.NewLine, res.Select(p => StringBuffConverter.ToHexStr(p.data))));
                // Counts every packet returned, including those whose data is null, which are
                // filtered out just below.
                PacketsReceived += (ulong)res.Count();
                FireStatValues(task, PacketsReceivedProp, PacketsReceived);
                var data = res.Where(b => b.data != null);
                // Deferred LINQ query: the filter runs whenever the task enumerates it, over res
                // as it is at that time.
                task.ReceivedPacket = data.Select(b => b.data);
            }

            return v;
        }


        internal const string ErrorPropID = "ProtoPacker.Error";
        internal StatRecord<string> ErrorProp = new StatRecord<string>(ErrorPropID, FormatType.NotAValue, DebugLevels.Error);

        internal const string SentPacketPropID = "ProtoPacker.SentPacket";
        internal StatRecord<string> SentPacketProp = new StatRecord<string>(SentPacketPropID, FormatType.UnknownFormat, DebugLevels.VerboseDetails);

        internal const string ReceivedPacketPropID = "ProtoPacker.ReceivedPacket";
        internal StatRecord<string> ReceivedPacketProp = new StatRecord<string>(ReceivedPacketPropID, FormatType.UnknownFormat, DebugLevels.VerboseDetails);

        internal const string DebugLevelPropID = "ProtoPacker.DebugLevel";
        internal StatRecord<string> DebugLevelProp = new StatRecord<string>(DebugLevelPropID, FormatType.Integer, DebugLevels.Error);

        internal const string PacketsReceivedPropID = "ProtoPacker.PacketsReceived";
        internal StatRecord<string> PacketsReceivedProp = new StatRecord<string>(PacketsReceivedPropID, FormatType.Integer, DebugLevels.Verbose);



        public virtual void RegisterStatistics(MinoVel.Infrastructure.Common.NodeHierarchy dstat, MinoVel.Entities.NodeProperty debugLevel)
        {
            if (dstat == null)
                return;
        }

        public void Dispose()
        {
        }



        protected override IReadOnlyCollection<StatRecord<string>> DoGetStatInfos()
        {
            return new[] { ErrorProp, SentPacketProp, ReceivedPacketProp, DebugLevelProp, PacketsReceivedProp };
        }
    }
}
