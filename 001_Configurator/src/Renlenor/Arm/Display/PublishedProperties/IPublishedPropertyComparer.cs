/*
 * Compares published properties by name, then by dependency when both are PublishedProperty,
 * otherwise by value type. The hash uses only the name, so equal items always hash alike.
 */
using System.Collections.Generic;
using System.Linq;
using Renlenor.Interfaces.Silverlight.Client.Design;

namespace Renlenor.Arm.Display.PublishedProperties
{
    public class IPublishedPropertyComparer : IEqualityComparer<IPublishedProperty>
    {
        public bool Equals(IPublishedProperty x, IPublishedProperty y)
        {
            // Exactly one null makes them unequal.
            if (x == null ^ y == null) return false;

            // If both are null any property may used
            if (x == null) return true;

            var xpp = x as PublishedProperty;
            var ypp = y as PublishedProperty;

            // A PublishedProperty paired with another kind falls through to the value-type test.
            if(xpp != null && ypp != null)
                return x.Name.Equals(y.Name) && xpp.Dependency.SafeEquals(ypp.Dependency);
            return x.Name.Equals(y.Name) && x.ValueType.Equals(y.ValueType);
        }

        public int GetHashCode(IPublishedProperty obj)
        {
            if (obj == null) return 0;
            return obj.Name.GetHashCode();
        }
    }
}
