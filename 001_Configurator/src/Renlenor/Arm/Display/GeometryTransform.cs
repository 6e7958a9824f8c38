/*
 * Maps points and rectangles linearly from one rectangle's coordinate space into another's.
 */
namespace Renlenor.Arm.Display
{
    public static class GeometryTransform
    {
        public static extPoint Scale(this extPoint point, extRect oldRect, extRect newRect)
        {
            // For X = 5 with old Left 0 and Width 10, and new Left 100 and Width 200, the result
            // is 100 + 5*200/10 = 200.
            return new extPoint(newRect.Left + ((point.X - oldRect.Left) * newRect.Width) / oldRect.Width,
                         newRect.Top + ((point.Y - oldRect.Top) * newRect.Height) / oldRect.Height);
        }

        public static extRect Scale(this extRect rect, extRect oldRect, extRect newRect)
        {
            // The rectangle is mapped through its two opposite corners.
            return new extRect(Scale(rect.TopLeft, oldRect, newRect), Scale(rect.BottomRight, oldRect, newRect));
        }
    }
}
