/*
 * Mutable value type for a display point; WPF points convert to it only by explicit cast.
 */
namespace Renlenor.Arm.Display
{
    /// <summary>
    /// Точка в координатах дисплея
    /// </summary>
    public struct extPoint
    {
        public double X;
        public double Y;

        public extPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Copies X and Y unchanged.
        /// </summary>
        public static explicit operator extPoint(System.Windows.Point p)
        {
            return new extPoint(p.X, p.Y);
        }
    }
}
