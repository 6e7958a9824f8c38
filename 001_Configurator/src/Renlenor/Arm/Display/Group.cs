/*
 * Abstract canvas for groups of primitives. Derived classes supply the rectangle, size, published
 * properties, recalculation and selectability.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Renlenor.Arm.Display.Interfaces;
using Renlenor.Interfaces.Silverlight.Client.Design;

namespace Renlenor.Arm.Display
{
    /// <summary>
    /// Группа примитивов: дочерние элементы размещаются по своим координатам
    /// </summary>
    public abstract class Group : Canvas
    {
        /// <summary>
        /// Evaluated anew on each use: only children implementing IPrimitive are returned, and
        /// other elements are skipped.
        /// </summary>
        protected IEnumerable<IPrimitive> _children { get { return Children.OfType<IPrimitive>(); } }

        public abstract extRect Rect { get; set; }

        public abstract Size Size { get; set; }

        public abstract IEnumerable<IPublishedProperty> PublishedProperties { get; }

        protected abstract void RecalcRect();

        public abstract bool CanSelect { get; }
    }
}
