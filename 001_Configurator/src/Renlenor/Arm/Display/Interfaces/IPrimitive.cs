using System;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Media;
using Renlenor.Interfaces.Silverlight.Client.Design;

namespace Renlenor.Arm.Display.Interfaces
{
  /// <summary>
  /// Base graphical primitive interface.
  /// Extends IPrimitiveProperties (souce code handling) and ISelfArrangeable (moving, resizing etc)
  /// </summary>
  public interface IPrimitive : 
    IPrimitiveProperties, ISelfArrangeable
  {
    /// <summary>
    /// Rect
    /// </summary>
    extRect Rect
    {
      get;
      set;
    }

    /// <summary>
    /// TopLeft
    /// </summary>
    extPoint TopLeft
    {
      get;
      set;
    }

    /// <summary>
    /// Размер объекта
    /// </summary>
    Size Size
    {
      get;
      set;
    }

    /// <summary>
    /// Пересекается ли прямоугольник с объектом
    /// </summary>
    /// <param name="selectionRectangle"></param>
    /// <param name="mode"></param>
    /// <returns></returns>
    bool HitTestRect(extRect selectionRectangle, SelectionMode mode);

    /// <summary>
    /// Returns primitive's view - WPF element (Line or data-bound TextBlock)
    /// </summary>
    FrameworkElement Element { get; }

    /// <summary>
    /// Returns WPF primitive's geometry relative to given Element (FrameworkElement is PrimitivesList by default)
    /// </summary>
    /// <param name="relativeTo"></param>
    /// <returns></returns>
    Geometry DisplayGeometry(FrameworkElement relativeTo);

    /// <summary>
    /// Returns WPF primitive's bounding rectangle, relative to given Element. Bounding rectangle refers to current (rotated) position of primitive
    /// </summary>
    /// <returns></returns>
    extRect DisplayBoundingRect();

    /// <summary>
    /// Returns rotated primitive's bounding rectangle (4 points) relative to FrameworkElement
    /// </summary>
    /// <param name="relativeTo"></param>
    /// <param name="TL"></param>
    /// <param name="TR"></param>
    /// <param name="BR"></param>
    /// <param name="BL"></param>
    void DisplayBoundingPoints(FrameworkElement relativeTo, out extPoint TL, out extPoint TR, out extPoint BR, out extPoint BL);

    /// <summary>
    /// Fires when one of Rect properties change (Location, Size or Rotation)
    /// </summary>
    event EventHandler<RectChangedEventArgs> RectChanged;


    bool IsFullscreen { get; set; }

    /// <summary>
    /// IsSelected
    /// </summary>
    [XmlIgnore]
    bool IsSelected
    {
      get;
      set;
    }

    void Invalidate();
  }

}
