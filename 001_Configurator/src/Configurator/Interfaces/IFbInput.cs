/*
 * Describes a function-block input leg, adding a default Variant value to everything IFbLeg
 * declares.
 */
using Configurator.Model;
using System.Xml.Serialization;
using MinoVel.Entities;
using Configurator.Model.DataStorage;

namespace Configurator.Interfaces
{
  public interface IFbInput : IFbLeg
  {
    /// <summary>
    /// Значение по умолчанию
    /// </summary>
    Variant DefValue
    {
      get;
      set;
    }

  }

}
