/*
 * Lays rhinestone circles along evenly spaced horizontal rows through a shape. Each row is
 * intersected with the flattened outline. The crossings, sorted by x, are paired into spans inside
 * the shape, and circles of the given size are spread evenly along each span.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalnoZo.Path
{
    public class SCRhinestoneLinearFill
    {
        public static SKPath Create(SKPath shapePath, float size, float minspacing)
        {
            SKPath targetPath = new SKPath();
            var bounds = shapePath.Bounds;
            // The row pitch is size plus spacing. For example, height 100, size 4 and spacing 1
            // give a pitch of 5 and 21 rows. Any height gives at least one row.
            var numLines = (int)((bounds.Height / (size + minspacing)) + 1);
            // The leftover height is split above and below the rows to centre them. A shape
            // shorter than one circle gets its row at mid-height.
            var startY = bounds.Top + (bounds.Height >= size ? bounds.Height % (size + minspacing) / 2.0f : bounds.Height / 2.0f);
            for (int i = 0; i < numLines; i++)
            {
                var intersections = GetHorizontalIntersections(shapePath, startY + (i * (size + minspacing)));
                // An odd final crossing has no partner, so it is dropped and only whole pairs form
                // spans.
                var numIntersections = intersections.Count - (intersections.Count & 1);
                for (int j = 0; j < numIntersections; j += 2)
                {
                    var dist = Math.Abs(intersections[j].X - intersections[j + 1].X);
                    if (dist > 0.1f)
                    {
                        // For example, a span of 12 with a pitch of 5 gives 3 circles, 6 apart, at
                        // the start, middle and end. The extra 1 in the loop bound lets the last
                        // circle survive floating-point drift.
                        var numCircles = (int)((dist / (size + minspacing)) + 1);
                        var circleOffset = dist / (numCircles - 1);
                        for (var circleX = intersections[j].X; circleX < intersections[j + 1].X + 1; circleX += circleOffset)
                        {
                            // With a single circle, the offset is 12 divided by 0, which is
                            // infinity. The loop then runs once, and the circle goes to the span's
                            // midpoint instead.
                            var circleCenter = numCircles > 1 ? new SKPoint(circleX, intersections[j].Y) : new SKPoint((intersections[j].X + intersections[j + 1].X) / 2.0f, intersections[j].Y);
                            var circle = new SKPath();
                            circle.AddCircle(circleCenter.X, circleCenter.Y, size / 2.0f);
                            targetPath.AddPath(circle, SKPathAddMode.Append);
                        }
                    }
                }
            }
            return targetPath;
        }
        private static List<SKPoint> GetHorizontalIntersections(SKPath path, float rs_y)
        {
            var intersections = new List<SKPoint>();
            foreach (var p in new SCPath(path).Flatten().Contours.Select(c => c.Points))
                for (var i = 0; i < p.Count; i++)
                {
                    SKPoint pa = p[i];
                    // The modulo links the last point back to the first, which closes each
                    // contour.
                    SKPoint pb = p[(i + 1) % p.Count];
                    // Near-horizontal edges are skipped. The half-open y range counts a vertex
                    // shared by two edges only once.
                    if (Math.Abs(pa.Y - pb.Y) > 0.1f && rs_y >= Math.Min(pa.Y, pb.Y) && rs_y < Math.Max(pa.Y, pb.Y))
                    {
                        // The crossing x is interpolated along the edge and truncated to a whole
                        // number.
                        var rs_x = (int)(pa.X + (rs_y - pa.Y) * (pb.X - pa.X) / (pb.Y - pa.Y));
                        intersections.Add(new SKPoint(rs_x, rs_y));
                    }
                }
            return intersections.OrderBy(i => i.X).ToList();
        }
    }
}
