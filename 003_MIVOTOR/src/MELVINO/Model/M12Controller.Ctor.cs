/*
 * Constructor of the controller model. It stores the address, timeout and retry settings and
 * copies the routes, taking the first one as the current route. Channel data is built only when a
 * settings branch is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinoVel.Infrastructure.Common;

namespace MELVINO.Model
{
    public partial class M12Controller<IChannelData>
    {
        /// <param name="maxCmdDataLen">Максимальная длина поля данных команды.</param>
        /// <param name="sources">Ветвь источников.</param>
        /// <param name="settings">Ветвь контроллера.</param>
        /// <param name="routes">Маршруты до контроллера.</param>
        public M12Controller(Guid? sourceId, ushort address, byte maxCmdDataLen, TimeSpan timeout, byte retries, NodeHierarchy sources, NodeHierarchy settings, IEnumerable<Route> routes)
        {
            SourceID = sourceId;
            Address = address;
            MaxCmdDataLen = maxCmdDataLen;
            Timeout = timeout;
            Retries = retries;
            Settings = settings;
            // The routes are copied into a list, so a later change to the caller's sequence does
            // not reach the controller; null gives an empty list, and CurrentRoute is then null.
            _routes = routes == null ? new List<Route>() : routes.ToList();
            CurrentRoute = _routes.FirstOrDefault();
            // Without a settings branch this constructor leaves ChannelData unassigned, and
            // sources are not read.
            if (settings != null)
            {
                ChannelData = new IChannelData();
                ChannelData.Fill(sources, settings.Node);
            }
        }
    }
}
