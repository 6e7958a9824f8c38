using System.Windows;

namespace Renlenor.Interfaces.Client
{
  /// <summary>
  /// Класс, реализующий интерфейс ITrackable, умеет сам отслеживать свои изменения
  /// </summary>
  public interface ITrackable
  {
    // Будет ли класс отслеживать собственные изменения?
    bool Tracking { get; set; }

    // Состояние
    ETrackingInfo TrackingState { get; set; }

    void DropChangesRecursive();
  }

}
