/*
 * Context-menu choices for a connection line: go to its source or its destination.
 */
namespace Configurator.MainControls.Controls
{
  public enum LineMenuAction
  {
    GoToSource,
    GoToDestination,
  }
}
