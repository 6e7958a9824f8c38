/*
 * Connection line shapes: straight, Z, right-angle and Bezier, in horizontal and vertical
 * variants.
 */
using Renlenor.Arm.Display;

namespace Renlenor.Controls.SchemeEditor
{
  public enum ConnectionType { Line, ZHor, ZVer, RightAngleHorVer, RightAngleVerHor, BezierHor, BezierVer }

}
