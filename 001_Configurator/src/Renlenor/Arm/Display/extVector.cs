/*
 * A two-dimensional vector of doubles that caches its squared components, its squared length and
 * its length, so reading Length costs only a field read. Setting X or Y stores the new square,
 * which updates the squared length and then the length through the private setters. The operators
 * build new vectors through the constructor, which fills every cache at once, and points can be
 * shifted by a vector.
 */
namespace Renlenor.Arm.Display {
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Windows;

  public struct extVector {
    double _x;
    double _y;
    double _x2;
    double _y2;
    double _len2;
    double _len;

    double Y2 {
      get { return _y2; }
      set {
        if (_y2 != value) {
          _y2 = value;
          // Keeps the invariant that the squared length is the sum of both cached squares.
          Len2 = value + X2;
        }
      }
    }
    double X2 {
      get { return _x2; }
      set {
        if (_x2 != value) {
          _x2 = value;
          Len2 = value + Y2;
        }
      }
    }
    double Len2 {
      get { return _len2; }
      set {
        // Equal values skip the square root; for example, (3, 4) has length 5, and setting X to 6
        // gives X2 = 36, Len2 = 52 and a length of about 7.21.
        if (_len2 != value) {
          _len2 = value;
          _len = Math.Sqrt(value);
        }
      }
    }

    public extVector(double x, double y) {
      _x = x;
      _y = y;
      _x2 = _x * _x;
      _y2 = _y * _y;
      _len2 = _x2 + _y2;
      _len = Math.Sqrt(_len2);
    }

    public extVector(extPoint p) : this(p.X, p.Y) { }

    public double X {
      get { return _x; }
      set {
        if (_x != value) {
          _x = value;
          // Being a struct, setting X on a copy leaves the original's length unchanged.
          X2 = _x * _x;
        }
      }
    }

    public double Y {
      get { return _y; }
      set {
        if (_y != value) {
          _y = value;
          Y2 = _y * _y;
        }
      }
    }
  
    public static extVector operator - (extVector l) {
      return new extVector(-l.X, -l.Y);
    }
    public static extVector operator -(extVector l, extVector r) {
      return new extVector(l.X - r.X, l.Y - r.Y);
    }
    public static extVector operator +(extVector l, extVector r) {
      return new extVector(l.X + r.X, l.Y + r.Y);
    }

      public static System.Windows.Point operator +(System.Windows.Point l, extVector r)
      {
          return new System.Windows.Point(l.X + r.X, l.Y + r.Y);
      }

      public static System.Windows.Point operator +(extVector l, System.Windows.Point r)
      {
          return new System.Windows.Point(l.X + r.X, l.Y + r.Y);
      }

      public override string ToString() {
      return string.Format("{{{0}, {1}}}", _x, _y);
    }
    public static extVector operator*(extVector l, double r) {
      return new extVector(l._x * r, l._y * r);
    }
    /// <summary>
    /// A zero divisor gives infinite or NaN components under double arithmetic rather than
    /// throwing.
    /// </summary>
    public static extVector operator/(extVector l, double r) {
      return new extVector(l._x / r, l._y / r);
    }
    public static readonly extVector Empty = new extVector(0.0, 0.0);
    public double Length { get { return _len; } }
  }
}
