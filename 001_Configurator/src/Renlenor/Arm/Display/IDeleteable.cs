/*
 * Deletion callbacks, each told whether the user or the system started it.
 */
namespace Renlenor.Arm.Display
{
  public interface IDeleteable
  {
    bool Deleting(DeleteSource delSource);
    void Deleted(DeleteSource delSource);
  }

  public enum DeleteSource { byUser, bySystem }
}
