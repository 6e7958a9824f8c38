/*
 * Event arguments with no members of their own, so the event itself is the whole signal.
 */
using System;

namespace Renlenor.Interfaces.Silverlight.Client.Design
{
  public class ValueChangedEventArgs : EventArgs
  {
  }
}
