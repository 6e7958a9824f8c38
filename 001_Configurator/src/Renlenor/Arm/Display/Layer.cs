/*
 * A Group that serves as one layer of a Display. It links itself to at most one display at a time
 * and takes its bounds from that display. It also finds the children that a selection rectangle
 * hits. Its rectangle and size cannot be set, it has no published properties, and it cannot itself
 * be selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renlenor.Arm.Display.Interfaces;
using Renlenor.Interfaces.Silverlight.Client.Design;

namespace Renlenor.Arm.Display
{
    public class Layer : Group
    {
        private Display _display;

        public Layer(string name)
        {
            Name = name;
        }

        public Display Display
        {
            get { return _display; }
            // Each side of the link is updated before the display is called, so a call back into
            // this setter with the same value finds nothing changed and returns, and the link
            // cannot recurse.
            set
            {
                if (_display != value)
                {
                    if (_display != null)
                    {
                        var olddisplay = _display;
                        _display = null;
                        olddisplay.RemoveLayer(this);
                    }
                    if (value != null)
                    {
                        _display = value;
                        _display.AddLayer(this);
                    }
                }
            }
        }

        /// <summary>
        /// Performs hit testing for each child of selected Display.
        /// </summary>
        /// <param name="selectionRectangle"></param>
        /// <param name="mode"> </param>
        /// <returns>Enumerable of hitted children.</returns>
        public IEnumerable<IPrimitive> GetObjectsByRect(extRect selectionRectangle, SelectionMode mode)
        {
            // The query is lazy: hit tests run only when it is enumerated, against the children
            // present at that time.
            return _children.Where(c => c.HitTestRect(selectionRectangle, mode));
        }

        public override extRect Rect
        {
            // Bounds mirror the owning display, so Display must be set before this is read.
            get { return Display.Rect; }
            set { throw new System.InvalidOperationException(); }
        }

        public override Size Size
        {
            get { return Display.Rect.Size; }
            set { throw new System.InvalidOperationException(); }
        }

        public override IEnumerable<IPublishedProperty> PublishedProperties
        {
            get { return new IPublishedProperty[] { }; }
        }

        protected override void RecalcRect()
        {
            InvalidateArrange();
        }

        public override string ToString()
        {
            return "Layer: " + Name;
        }

        public override bool CanSelect
        {
            get
            {
                return false;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        
    };
}
