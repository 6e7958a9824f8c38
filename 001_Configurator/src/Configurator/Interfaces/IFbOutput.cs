using Configurator.Model;
using System.Xml.Serialization;
using Configurator.Model.DataStorage;
using MinoVel.Entities;

namespace Configurator.Interfaces
{
  public interface IFbOutput : IFbLeg
  {
    /// <summary>
    /// Что человек может придумать для этого входа/выхода
    /// </summary>
    string HumanName
    {
      get;
      set;
    }

  }
}
