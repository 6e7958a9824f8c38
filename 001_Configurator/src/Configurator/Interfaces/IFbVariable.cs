using Configurator.Model;

namespace Configurator.Interfaces
{
  /// <summary>
  /// Переменная ФБ
  /// </summary>
  public interface IFbVariable : IFbLeg
  {
  }
}
