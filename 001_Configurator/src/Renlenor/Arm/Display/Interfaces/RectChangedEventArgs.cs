/*
 * Carries a rectangle's old and new values for a change event; both fields are fixed at
 * construction.
 */
using System;

namespace Renlenor.Arm.Display.Interfaces
{
    public class RectChangedEventArgs: EventArgs 
    {
        public readonly extRect PreviousRect;
        public readonly extRect NewRect;

        public RectChangedEventArgs(extRect oldr, extRect newr)
        {
            PreviousRect = oldr;
            NewRect = newr;
        }
    }
}
