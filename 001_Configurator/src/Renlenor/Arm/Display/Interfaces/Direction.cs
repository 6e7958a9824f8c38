/*
 * Direction of a connection leg: In, Out, None or Any, backed by int.
 */
namespace Renlenor.Arm.Display.Interfaces
{
  public enum Direction : int
  {
    In,
    Out,
    None,
    Any
  }
}
