/*
 * A movable end point with a position, a settable diameter, a PointMoved event and its connection
 * point.
 */
using System.Windows;
using System.ComponentModel;
using System;

namespace Renlenor.Arm.Display.Interfaces
{
  public interface IEndPoint
    : INotifyPropertyChanged
  {
    Point Coordinates
    {
      get;
    }

    double Diameter
    {
      get;
      set;
    }

    event Action<IEndPoint> PointMoved;

    IConnectionPoint ConnectionPointIntf
    {
      get;
    }
  }
}
