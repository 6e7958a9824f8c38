using System;
using System.Collections.Generic;
using System.Linq;
using MinoVel.Infrastructure.Common;

namespace MELVINO.Model
{
    public partial class M12Controller<IChannelData>
    {
        /// <param name="hops">Максимальная длина поля данных команды.</param>
        /// <param name="sources">Ветвь источников.</param>
        /// <param name="move">Ветвь контроллера.</param>
        /// <param name="units">Маршруты до контроллера.</param>
        public M12Controller(Guid? sourceId, ushort address, byte hops, TimeSpan timeout, byte retries, NodeHierarchy sources, NodeHierarchy move, IEnumerable<Route> units)
        {
            SourceID = sourceId;
            Address = address;
            MaxCmdDataLen = hops;
            Timeout = timeout;
            Retries = retries;
            Settings = move;
            _routes = units == null ? new List<Route>() : units.ToList();
            CurrentRoute = _routes.FirstOrDefault();
            if (move != null)
            {
                ChannelData = new IChannelData();
                ChannelData.Fill(sources, move.Node);
            }
        }
    }
}
