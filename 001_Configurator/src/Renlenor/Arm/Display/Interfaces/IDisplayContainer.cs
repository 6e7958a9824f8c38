/*
 * A display container of primitives that also has connection points: it adds and removes
 * primitives singly or in bulk, wraps WPF elements as primitives, groups children into a new
 * container and clears everything, with a DeleteSource on every removal.
 */
using System.Collections.Generic;
using System.Windows;

namespace Renlenor.Arm.Display.Interfaces
{
  public interface IDisplayContainer : IConnectionPoints
  {
    IEnumerable<IPrimitive> ContainerChildren { get; }

    IDisplayContainer GroupChildren(IEnumerable<IPrimitive> items);

    IDisplayContainer GroupChildren(params IPrimitive[] items);

    void Add(IPrimitive item);

    void Add(IEnumerable<IPrimitive> items);

    IPrimitive AddChild(FrameworkElement fe);
    IEnumerable<IPrimitive> AddChildren(IEnumerable<FrameworkElement> children);
    void RemoveChild(object o, DeleteSource src);

    void Remove(IPrimitive item, DeleteSource src);

    void Remove(IEnumerable<IPrimitive> items, DeleteSource src);

    void Clear(DeleteSource src);

    IPrimitive Primitive { get; }
  }

}
