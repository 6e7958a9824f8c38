/*
 * Exposes the IPublishedProperty items a primitive publishes, each with a name, a value and a
 * type.
 */
using Renlenor.Interfaces.Silverlight.Client.Design;
using System.Collections.Generic;

namespace Renlenor.Arm.Display.Interfaces
{
  public interface IPrimitiveProperties
  {
    IEnumerable<IPublishedProperty> PublishedProperties { get; }
  }
}
