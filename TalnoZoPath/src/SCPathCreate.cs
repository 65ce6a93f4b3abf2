/*
 * Static helpers that build SKPath shapes: rectangles, lines, a circle, an annular arc, a rounded
 * rectangle and a parallelogram. The overloads that take an SKMatrix map each corner point before
 * adding it, so rotation or skew yields a general quadrilateral. Arcs are built from short line
 * segments instead of Skia arc calls.
 */
using SkiaSharp;
using System;

namespace TalnoZo.Path
{
    public static class SCPathCreate
    {
        private const float PI2 = 6.28318548f;

        public static SKPath Rect(SKRect rect, SKMatrix matrix)
        {
            SKPath path = new SKPath();
            // The explicit LineTo back to the first corner comes before Close, so the outline has
            // five points.
            path.MoveTo(matrix.MapPoint(new SKPoint(rect.Left, rect.Top)));
            path.LineTo(matrix.MapPoint(new SKPoint(rect.Right, rect.Top)));
            path.LineTo(matrix.MapPoint(new SKPoint(rect.Right, rect.Bottom)));
            path.LineTo(matrix.MapPoint(new SKPoint(rect.Left, rect.Bottom)));
            path.LineTo(matrix.MapPoint(new SKPoint(rect.Left, rect.Top)));
            path.Close();
            return path;
        }

        public static SKPath Rect(SKRect rect)
        {
            SKPath path = new SKPath();
            path.MoveTo(new SKPoint(rect.Left, rect.Top));
            path.LineTo(new SKPoint(rect.Right, rect.Top));
            path.LineTo(new SKPoint(rect.Right, rect.Bottom));
            path.LineTo(new SKPoint(rect.Left, rect.Bottom));
            path.LineTo(new SKPoint(rect.Left, rect.Top));
            path.Close();
            return path;
        }

        public static SKPath Line(SKPoint a, SKPoint b)
        {
            var path = new SKPath();
            path.MoveTo(a);
            path.LineTo(b);
            return path;
        }


        public static SKPath Line(SKPoint a, SKPoint b, SKMatrix matrix)
        {
            var path = new SKPath();
            path.MoveTo(matrix.MapPoint(a));
            path.LineTo(matrix.MapPoint(b));
            return path;
        }

        public static SKPath Circle(SKPoint center, float radius)
        {
            var path = new SKPath();
            path.AddCircle(center.X, center.Y, radius);
            return path;
        }

        /// <summary>
        /// Creates an arc between the radii r1 and r2 given a start angle and a sweep angle.
        /// Angles are reverse direction clockwise since screen space Y points down
        /// </summary>
        public static SKPath Arc(SKPoint center, float startAngle, float sweepAngle, float r1, float r2)
        {
            var path = new SKPath();

            // At or above this sweep, the shape becomes full circles at each non-zero radius, and
            // the method returns early.
            if (sweepAngle >= 6.2731853f)
            {
                if (r1 != 0)
                    path.AddCircle(center.X, center.Y, r1);
                if (r2 != 0)
                    path.AddCircle(center.X, center.Y, r2);
                return path;
            }

            // Starts on the r2 ring; the first LineTo in AddArc draws the radial edge to the r1
            // ring, which is traced forward, and then the r2 ring is traced backward to the start
            // angle.
            var start = ArcPoint(center, r2, startAngle);
            path.MoveTo(start);
            AddArc(path, center, r1, startAngle, sweepAngle);
            AddArc(path, center, r2, startAngle + sweepAngle, -sweepAngle);

            return path;
        }

        private static void AddArc(SKPath path, SKPoint center, float r, float angle, float sweepAngle)
        {
            // A near-zero radius collapses that ring to the center point.
            if (MathF.Abs(r) < 0.001f)
            {
                path.LineTo(center);
                return;
            }
            // E.g. a sweep of 0.875 gives 50 segments and 51 points, each 0.0175 further along.
            int segments = (int)(MathF.Abs(sweepAngle) / 0.0175f);
            float stepAngle = sweepAngle / segments;

            for (int k = 0; k <= segments; k++)
            {
                path.LineTo(ArcPoint(center, r, angle));
                angle += stepAngle;
            }
        }

        private static SKPoint ArcPoint(SKPoint center, float r, float angle)
        {
            // Angles are in radians; screen Y grows downward, so increasing angles turn clockwise
            // on screen.
            return new SKPoint(center.X + r * MathF.Cos(angle - PI2), center.Y + r * MathF.Sin(angle - PI2));
        }

        /// <summary>
        /// curveX and curveY are the corner sizes along each axis. The edges run top, right,
        /// bottom, left, and each corner is a cubic whose control points lie 0.5534 of the corner
        /// size along the two edge directions.
        /// </summary>
        public static SKPath RoundRect(SKRect rect, float curveX, float curveY)
        {
            var path = new SKPath();
            path.MoveTo(rect.Left + curveX, rect.Top);
            path.LineTo(rect.Right - curveX, rect.Top);
            //Top Right
            path.CubicTo(rect.Right - curveX * 0.5534f, rect.Top,
                            rect.Right, rect.Top + curveY * 0.5534f, 
                            rect.Right, rect.Top + curveY);
            path.LineTo(rect.Right, rect.Bottom - curveY);
            //Bottom Right
            path.CubicTo(rect.Right, rect.Bottom - curveY * 0.5534f,
                            rect.Right - curveX * 0.5534f, rect.Bottom,
                            rect.Right - curveX, rect.Bottom);
            path.LineTo(rect.Left + curveX, rect.Bottom);
            //Bottom Left
            path.CubicTo(rect.Left + curveX * 0.5534f, rect.Bottom,
                            rect.Left, rect.Bottom - curveY* 0.5534f,
                            rect.Left, rect.Bottom - curveY);
            path.LineTo(rect.Left, rect.Top + curveY);
            //Top Left
            path.CubicTo(rect.Left, rect.Top + curveY * 0.5534f,
                            rect.Left + curveX * 0.5534f, rect.Top,
                            rect.Left + curveX, rect.Top);
            path.Close();
            return path;
        }

        public static SKPath VecBounds(SCParallelogram vecb, SKMatrix matrix)
        {
            SKPath path = new SKPath();
            // Corners are Origin ± VecX ± VecY, so VecX and VecY act as half-extents; each corner
            // is mapped through the matrix.
            path.MoveTo(matrix.MapPoint(vecb.Origin + vecb.VecX + vecb.VecY));
            path.LineTo(matrix.MapPoint(vecb.Origin + vecb.VecX - vecb.VecY));
            path.LineTo(matrix.MapPoint(vecb.Origin - vecb.VecX - vecb.VecY));
            path.LineTo(matrix.MapPoint(vecb.Origin - vecb.VecX + vecb.VecY));
            path.Close();
            return path;
        }

    }
}
