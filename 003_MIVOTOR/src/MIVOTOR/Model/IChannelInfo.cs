/*
 * Channel data can be filled from a node hierarchy and its controller node, or copied from another
 * instance; IChannelInfo exposes it read-only.
 */
namespace MIVOTOR.Model
{
    using MinoVel.Infrastructure.Common;
    using MinoVel.Entities;
    using MinoVel.Infrastructure.Driver.Stat;
    using Newtonsoft.Json;

    public interface IChannelDataBase
    {
        void Fill(NodeHierarchy root, Node ctrl);
        void Fill(IChannelDataBase src);
    }

    public interface IChannelInfo<IChannelData> where IChannelData : class
    {
        IChannelData ChannelData { get; }
    }

}
