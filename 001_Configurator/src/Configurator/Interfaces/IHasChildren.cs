/*
 * Lets a node expose its children as a non-generic, read-only enumerable.
 */
using System.Collections;
using System.Collections.Generic;

namespace Configurator.Interfaces
{
  public interface IHasChildren
  {
    IEnumerable Children { get; }
  }
}
