// Stand-in for the maker's MinoVel framework (MinoVel.Infrastructure.Bus.Common, served nowhere): the event arguments
// the driver and the configurator use.
using System;
using System.Collections.Generic;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;

namespace MinoVel.Infrastructure.Bus.Common
{
    public class ValuesEventArgs : EventArgs
    {
        public ValuesEventArgs(IEnumerable<PropertyValue> propertyValues)
        {
            PropertyValues = propertyValues;
        }

        public IEnumerable<PropertyValue> PropertyValues { get; private set; }
    }

    public class NodesChangedEventArgs : EventArgs
    {
        public NodesChangedEventArgs(NodeChange[] data)
        {
            Data = data;
        }

        public NodeChange[] Data { get; private set; }
    }

    public enum EChannelState
    {
        Ready
    }

    public class ChannelStateEventArgs : EventArgs
    {
        public EChannelState ChannelState { get; set; }
    }
}
