/*
 * Event arguments carrying a property identifier and an untyped value.
 */
using System;

namespace MIVOTOR.Model
{
    public class PropertyChangedEventsArg : EventArgs
    {
        public Guid PropID;
        public Object Value;
    }
}
