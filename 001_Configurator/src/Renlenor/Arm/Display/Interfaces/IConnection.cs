using System;

namespace Renlenor.Arm.Display.Interfaces
{
  public interface IConnection
  {
    IEndPoint Source
    {
      get;
      set;
    }

    IEndPoint Destination
    {
      get;
      set;
    }

    event Action<Direction, IEndPoint> Attached;

    event Action<Direction> Detached;

    event Action Moved;

    /// <summary>
    /// XAML для соединительной линии
    /// </summary>
    string Path { get; }

    // Удаляет линию, но не отсоединяет концов
    void DropLine();
    event Action Dropped;
  }
}
