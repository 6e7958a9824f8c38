/*
 * List change kinds, added or removed, and rectangle selection modes, full or partial.
 */
using System.Windows;
using System.Xml.Serialization;

namespace Renlenor.Arm.Display
{
  public enum ListAction
  {
    Added,
    Removed
  }

  public enum SelectionMode
  {
    Full, Partial
  }
}
