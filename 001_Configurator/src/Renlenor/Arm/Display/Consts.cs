/*
 * Generic delegates for command predicates and actions that take a typed parameter, plus
 * double-click limits of 500 milliseconds and a radius of 3.
 */
using Renlenor.Arm.Display.Interfaces;
using System.Windows;
using System.Xml.Serialization;
using Renlenor.Interfaces.Silverlight.Client.Design;

namespace Renlenor.Arm.Display
{
  public delegate bool CanExecuteProc<ParamType>(ParamType parameter);

  public delegate void ExecuteProc<ParamType>(ParamType parameter);


  public static class Consts
  {
    public const int DoubleClickMs = 500;
    public const int MaxDoubleClickRadius = 3;
  }
}
