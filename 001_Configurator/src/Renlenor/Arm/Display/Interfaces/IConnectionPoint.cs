/*
 * A connection point on a scheme element: its direction, caption, position and diameter, the leg
 * it belongs to, its end point, related points, and methods to test, make and undo links to other
 * points.
 */
using System.Windows;
using Configurator.Model;
using System.Collections.Generic;

namespace Renlenor.Arm.Display.Interfaces
{
  public interface IConnectionPoint
  {
    Direction Direction
    {
      get;
    }

    string Caption
    {
      get;
    }

    bool CanAttach(IConnectionPoint pt);

    void Attach(IConnectionPoint pt);
    bool Detach(IConnectionPoint pt);

    IFbLeg OwnerLeg { get; }

    IEndPoint EndPointIntf
    {
      get;
    }

    void DetachAll();

    Point Coordinates
    {
      get;
    }

    double Diameter
    {
      get;
    }

    System.Guid Id { get; }
    IEnumerable<IConnectionPoint> Dependencies { get; }
  }

}
