/*
 * Event arguments that carry one LineMenuAction value to event handlers.
 */
using System;
using System.Windows;

namespace Configurator.MainControls.Controls
{
  public class LineMenuActionEventArgs : EventArgs
  {
    /// <summary>
    /// Has no constructor parameter, so the raiser sets it after construction.
    /// </summary>
    public LineMenuAction Action { get; set; }
  }
}
