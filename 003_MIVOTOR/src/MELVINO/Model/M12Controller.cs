/*
 * Models a controller reached over one of several routes, with its address, timing and retry
 * settings, and a CRC of its network variables kept in a node property. TryFindNextRoute cycles
 * CurrentRoute through the route list. DoAssurePropExist is an iterator, so the CRC and
 * read-permission properties are created and bound only when its result is enumerated; NVCRC and
 * NVCRCID read those fields, so that must happen first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinoVel.Infrastructure.Common;
using Newtonsoft.Json;
using MinoVel.Entities;
using MIVOTOR;
using log4net;
using System.Net.Sockets;
using MIVOTOR.Model;
using MIVOTOR.Model.Utils;
using Newtonsoft.Json.Linq;

namespace MELVINO.Model
{
    public partial class M12Controller<IChannelData>
        : BaseController<MivotorMwNetVar<IChannelData>>,
          IChannelInfo<IChannelData>
        where IChannelData : class, IChannelDataBase, new()
    {
        public static TimeSpan ControllerCheckNetVarsPeriod = TimeSpan.FromMinutes(1);
        public const ushort NetVarsCountIndex = 73;
        public const ushort NetVarsCRCIndex = 6;

        public static M12Controller<IChannelData> Empty = new M12Controller<IChannelData>
            (null, 0, 0, default(TimeSpan), 0, null, null, new[] { new Route(null) });

        List<Route> _routes;

        public Route CurrentRoute { get; private set; }

        public void TryFindNextRoute()
        {
            if (!_routes.Any()) return;

            // IndexOf gives -1 when CurrentRoute is not in the list (for example null), so the
            // increment selects the first route.
            int index = _routes.IndexOf(CurrentRoute);
            // Wraps to the start: with three routes and the current one at index 2, index becomes
            // 3, which equals Count, so it resets to 0.
            if (++index >= _routes.Count)
            {
                index = 0;
            }

            CurrentRoute = _routes[index];
        }

        public ushort Address { get; set; }
        public byte MaxCmdDataLen { get; set; }
        public TimeSpan Timeout { get; set; }
        public byte Retries { get; set; }
        public NodeHierarchy Settings { get; set; }


        #region IChannelInfo

        protected override IEnumerable<NodeChange> DoAssurePropExist(Node node, Node NetVarsNode)
        {
            // The results are combined with |= rather than ||, so the second property is always
            // ensured even when the first call already reported a change.
            bool changed = node.AssurePropExist(new string[] { "AllowReadNetVars" }, "Разрешить чтение СП", "Bool", bool.TrueString, out AllowNetVars);
            changed |= node.AssurePropExist(new string[] { "MivotorMwNvCrc", "DisableSubscribe" }, "CRC сетевых переменных", "String", String.Empty, out NetVarCrcProp);
            // One NodeEdited change is reported when either property was added or altered.
            if (changed)
                yield return new NodeChange(node, "NodeEdited");
        }

        NodeProperty NetVarCrcProp;
        NodeProperty AllowNetVars;

        public Guid? SourceID { get; private set; }

        public string NVCRC
        {
            get
            {
                return NetVarCrcProp.GetValue();
            }
            set
            {
                NetVarCrcProp.Value = value;
                // Every assignment through this setter refreshes LastUpdateCrcTime; until then it
                // holds the construction time.
                _lastUpdateCrcTime = DateTime.Now;
            }
        }

        public string NVCRCID
        {
            get
            {
                return ((AttributeContainer)NetVarCrcProp).Id.ToString();
            }
        }

        DateTime _lastUpdateCrcTime = DateTime.Now;

        /// <summary>
        /// время последнего обновления CRC из контроллера
        /// </summary>
        public DateTime LastUpdateCrcTime
        {
            get
            {
                return _lastUpdateCrcTime;
            }
        }

        protected override string DoGetReadableName()
        {
            return Address.ToString();
        }

        #endregion

        public static M12Controller<IChannelData> CreateFakeController(ushort address, Route route)
        {
            // Builds a controller with only an address and a single route; every other setting is
            // zero, default or null.
            return new M12Controller<IChannelData>(null, address, 0, default(TimeSpan), 0, null, null, new[] { route });
        }

        public bool IsQueryNetVars { get; set; }
        public bool AllowReadNetVars { get; set; }
        public IChannelData ChannelData { get; private set; }
    }
}
