/*
 * Current mouse interaction mode: none, dragging or connecting.
 */
namespace Renlenor.Controls.SchemeEditor
{
  public enum MouseMode
  {
    None,
    Drag,
    Connect
  }
}
