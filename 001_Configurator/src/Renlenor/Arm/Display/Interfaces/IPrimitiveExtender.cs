/*
 * Guards primitive inputs: a null argument throws at the call, while the list filter is deferred
 * until enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renlenor.Arm.Display.Interfaces
{
    public static class IPrimitiveExtender
    {
        public static IEnumerable<IPrimitive> Check(this IEnumerable<IPrimitive> items)
        {
            if (items == null) throw new ArgumentNullException("Где книжечка со списком? Чёрная такая?");

            // Drops null entries and Layer instances, re-evaluated on each enumeration.
            items = items.Where(p => p != null && !(p is Layer));

            return items;
        }

        public static IPrimitive Check(this IPrimitive item)
        {
            if (item == null) throw new ArgumentNullException("Иди сам не знаю куда!");
            return item;
        }
    }
}
