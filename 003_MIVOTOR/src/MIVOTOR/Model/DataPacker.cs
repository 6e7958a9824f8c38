/*
 * Translates between controller tasks and network data: Pack builds byte buffers from a task
 * through the derived DoPack, and Unpack turns received packets into network variables through
 * DoUnpack. Both wrappers catch exceptions from the derived step, report the message as the error
 * statistic, and still report what was sent or received. ConnectivityChanged writes a controller's
 * connection tag only when the connected state flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Beldeno.Tools;
using log4net;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver;
using MinoVel.Infrastructure.Driver.Stat;
using MIVOTOR.Model.Utils;


namespace MIVOTOR.Model
{
    /// <summary>
    /// ConnectivityChanged reads task.Controller, which the ICtrlData&lt;TCtrl&gt; constraint
    /// supplies.
    /// </summary>
    public abstract class DataPacker<ICmdDdata, TCtrl> : StatisticsOwner
        where ICmdDdata : ITaskInfo<NetworkVariable>, ICtrlData<TCtrl>
        where TCtrl : IController
    {
        // ----------- behaviour -------------
        protected abstract IEnumerable<byte[]> DoPack(ICmdDdata task);
        protected abstract IEnumerable<NetworkVariable> DoUnpack(ICmdDdata task, IEnumerable<PacketBase> packets, out IReadOnlyCollection<MinoVel.Entities.PropertyValue> stats);
        public abstract void Initialize(NodeHierarchy settings);

        public abstract void SetSources(NodeHierarchy srcBranch);

        public abstract void Subscribe(IEnumerable<Guid> subscribedNetVars);


        public IEnumerable<byte[]> Pack(ICmdDdata task)
        {
            IEnumerable<byte[]> bb;
            try
            {
                bb = DoPack(task);
            }
            catch (Exception e)
            {
                // On failure one empty buffer is returned instead of none, so callers still get a
                // single packet to send.
                bb = new byte[1][] { new byte[0] };

                FireStatValues(task, ErrorProp, e.Message);
            }
            // Each buffer is hex-encoded and the strings are joined by semicolons, so two buffers
            // give two hex strings with one semicolon between them.
            FireStatValues(task, SentPacketProp, string.Join(";", bb.Select(rr => StringBuffConverter.ToHexStr(rr))));


            return bb;
        }

        internal static MinoVel.Entities.NodeProperty[] ConnectivityChanged(ICmdDdata task, bool isConnected)
        {
            // Stays empty when nothing changed, so callers never get null.
            MinoVel.Entities.NodeProperty[] nds = new MinoVel.Entities.NodeProperty[] { };

            MinoVel.Entities.NodeProperty nd;
            bool curval;
            if (task.Controller != null && (nd = task.Controller.ConnectionTag) != null)
            {
                // An unparsable tag value is taken as the opposite of isConnected, which forces
                // the tag to be written.
                if (!bool.TryParse(nd.GetValue(), out curval))
                    curval = !isConnected;
                // XOR is true only when the states differ: a tag of "True" with isConnected false
                // writes "False" and returns that property, while with isConnected true an empty
                // array is returned.
                if (isConnected ^ curval)
                {
                    nd.Value = new MinoVel.Entities.PropertyValue(isConnected.ToString(), DateTime.UtcNow, MinoVel.Entities.Quality.Good, Guid.Empty);

                    nds = new MinoVel.Entities.NodeProperty[] { nd };
                }
            }

            return nds;
        }
        /// <summary>
        /// Instance wrapper over the static ConnectivityChanged.
        /// </summary>
        internal MinoVel.Entities.NodeProperty[] ConnectivityChanged_(ICmdDdata task, bool isConnected)
        {
            return ConnectivityChanged(task, isConnected);
        }
        public IEnumerable<NetworkVariable> Unpack(ICmdDdata task, IEnumerable<PacketBase> packets, out IReadOnlyCollection<MinoVel.Entities.PropertyValue> stats)
        {
            // Starts empty so that a throwing DoUnpack yields no variables and the statistic below
            // still has a sequence to join.
            IEnumerable<NetworkVariable> netVars = new NetworkVariable[] { };

            // Preset so the out parameter is assigned even if DoUnpack throws first.
            stats = null;
            try
            {
                netVars = DoUnpack(task, packets, out stats);
            }
            catch (Exception e)
            {
                FireStatValues(task, ErrorProp, e.Message);
            }
            FireStatValues(task, ReceivedPacketProp, string.Join("; ", netVars.Select(a => a.GetValue())));

            return netVars;
        }


        private readonly ILog Logger = LogManager.GetLogger("DataPacker");

        internal const string ErrorPropID = "DataPacker.Error";
        internal StatRecord<string> ErrorProp = new StatRecord<string>(ErrorPropID, FormatType.NotAValue, DebugLevels.Error);

        internal const string VarCountPropID = "DataPacker.VarCount";
        internal StatRecord<string> VarCountProp = new StatRecord<string>(VarCountPropID, FormatType.Integer, DebugLevels.Verbose);

        internal const string SentPacketPropID = "DataPacker.SentPacket";
        internal StatRecord<string> SentPacketProp = new StatRecord<string>(SentPacketPropID, FormatType.UnknownFormat, DebugLevels.VerboseDetails);

        internal const string ReceivedPacketPropID = "DataPacker.ReceivedPacket";
        internal StatRecord<string> ReceivedPacketProp = new StatRecord<string>(ReceivedPacketPropID, FormatType.UnknownFormat, DebugLevels.VerboseDetails);

        internal const string DebugLevelPropID = "DataPacker.DebugLevel";
        internal StatRecord<string> DebugLevelProp = new StatRecord<string>(DebugLevelPropID, FormatType.Integer, DebugLevels.Error);



        /// <summary>
        /// Beyond the null check the base version does nothing; derived packers can override it.
        /// </summary>
        public virtual void RegisterStatistics(NodeHierarchy dstat, MinoVel.Entities.NodeProperty debugLevel)
        {
            if (dstat == null)
                return;
        }






        protected override IReadOnlyCollection<StatRecord<string>> DoGetStatInfos()
        {
            return new[] { ErrorProp, VarCountProp, SentPacketProp, ReceivedPacketProp, DebugLevelProp };
        }
    }
}
