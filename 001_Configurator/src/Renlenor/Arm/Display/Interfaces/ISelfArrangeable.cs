using System.Windows;
namespace Renlenor.Arm.Display.Interfaces
{
  /// <summary>
  /// This interface set up some capability rules for IPrimitive
  /// </summary>
  public interface ISelfArrangeable
  {
    // Fires when parent moved
    void ParentMoved(IPrimitive parent);

    bool CanMove { get; }
    bool CanResize { get; }
    bool CanSelect { get; }
  }
}
