/*
 * Exposes the mutable list of connection points that an element owns.
 */
using System.Collections.Generic;

namespace Renlenor.Arm.Display.Interfaces
{
  public interface IConnectionPoints
  {
    IList<IConnectionPoint> ConnectionPoints { get; }
  }

}
