/*
 * Exposes an entity's System.Data EntityState through one read-only property.
 */
using System.Data;

namespace Configurator.Interfaces
{
  public interface IEntityState
  {
    EntityState EntityState { get; }
  }
}
