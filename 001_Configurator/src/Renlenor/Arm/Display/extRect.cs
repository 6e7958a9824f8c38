/*
 * Rectangle value type normalised from two corners, with corner and size helpers.
 */
using System;
using System.Windows;

namespace Renlenor.Arm.Display
{
    /// <summary>
    /// Прямоугольник в координатах дисплея
    /// </summary>
    public struct extRect
    {
        public double Left;
        public double Top;
        public double Width;
        public double Height;

        /// <summary>
        /// Corners may come in any order: (30, 40) and (10, 20) give Left 10, Top 20, Width 20,
        /// Height 20.
        /// </summary>
        public extRect(extPoint p1, extPoint p2)
        {
            Left = Math.Min(p1.X, p2.X);
            Top = Math.Min(p1.Y, p2.Y);
            Width = Math.Abs(p2.X - p1.X);
            Height = Math.Abs(p2.Y - p1.Y);
        }

        public extPoint TopLeft { get { return new extPoint(Left, Top); } }

        public extPoint BottomRight { get { return new extPoint(Left + Width, Top + Height); } }

        public Size Size { get { return new Size(Width, Height); } }
    }
}
