/*
 * Declares the protocol side of one exchange with an M12Controller, a source of follow-up
 * commands, and a delegate type for accepting received bytes. Incoming data can arrive as several
 * packets. Each packet goes through AddPacket and has its parovoz, wagon count and wagon bytes
 * read by the Get methods. WagonCount and IsComplete then expose the state.
 */
namespace MELVINO.Model
{
    using MinoVel.Infrastructure.Driver.Stat;
    using MIVOTOR.Model;
    using MivotorMinoVel_Tcp;
    using System.Collections.Generic;

    public interface IMivotorMwProto<IChannelData> : ITaskInfo<NetworkVariable>, IBaseProtoData, IEmpty where IChannelData : class, IChannelDataBase, new()
    {
        M12Controller<IChannelData>     Controller      { get; }
        bool                            IsBroadcast     { get; set; }
        bool                            IsAnswerToSlave { get; set; }
        EMivotorMwTaskType                  TaskType        { get; }
        byte[]                          DataPacket      { get; }
        bool                            AddPacket(byte[] pack);
        /// <summary>
        /// Takes the same three bytes that GetParovoz, GetWagonCount and GetWagon read from a
        /// packet.
        /// </summary>
        bool                            CheckParovoz(byte par, byte wagCnt, byte wag);
        void                            SetParovoz(byte SentParovoz);
        byte                            GetParovoz(byte[] pack);
        byte                            GetWagonCount(byte[] pack);
        byte                            GetWagon(byte[] pack);
        byte                            WagonCount      { get; }
        bool                            IsComplete      { get; }
        Route                           CurrentRoute    { get; }
        TransasctionInfo                Transaction     { get; set; }
    }
}

namespace MIVOTOR.Model
{
    using MinoVel.Infrastructure.Driver.Stat;
    using System.Collections.Generic;

    public interface IAdder<T>
    {
        IEnumerable<T> NextCommands { get; }

    }

    /// <summary>
    /// buff is passed by ref, so an implementation may replace or shorten it. Parsed packets and
    /// error text come back through the out parameters.
    /// </summary>
    public delegate AcceptResult TryAcceptFunc<t>(t task, ref byte[] buff, out IEnumerable<PacketBase> res, out string error) where t : ITaskInfo<NetworkVariable>;

}
