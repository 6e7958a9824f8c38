/*
 * Canvas that stacks layers and reports its own rectangle from its actual size, with the origin at
 * (0, 0).
 */
using System.Windows.Controls;

namespace Renlenor.Arm.Display
{
    /// <summary>
    /// Дисплей: набор слоёв, наложенных друг на друга
    /// </summary>
    public class Display : Canvas
    {
        public extRect Rect
        {
            get { return new extRect(new extPoint(0, 0), new extPoint(ActualWidth, ActualHeight)); }
        }

        public void AddLayer(Layer layer)
        {
            // Guards against adding a layer twice. The layer's Display is set either way, and
            // removal clears it.
            if (!Children.Contains(layer))
                Children.Add(layer);
            layer.Display = this;
        }

        public void RemoveLayer(Layer layer)
        {
            Children.Remove(layer);
            layer.Display = null;
        }
    }
}
