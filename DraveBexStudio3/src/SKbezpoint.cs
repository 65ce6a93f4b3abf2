/*
 * Gathers one cubic segment from a point list: the anchor at p1, p1's outgoing control2_offset and
 * p2's incoming control1_offset, with a missing control becoming (0, 0).
 */
using SkiaSharp;
using System.Collections.Generic;

namespace DraveBex.Studio3
{
    public class SKbezpoint
    {
        public SKPoint point;
        public SKPoint cp1;
        public SKPoint cp2;

        public SKbezpoint(List<S3_BezierPoint> points, int p1, int p2)
        {
            point = points[p1].AsSKPoint();
            cp1 = points[p1 % points.Count].control2_offset is object ? points[p1 % points.Count].control2_offset.AsSKPoint() : new SKPoint(0, 0);
            // p2 is wrapped modulo the count, so with 4 points and p2 = 4, index 0 is read.
            cp2 = points[p2 % points.Count].control1_offset is object ? points[p2 % points.Count].control1_offset.AsSKPoint() : new SKPoint(0, 0);
        }
    }
}
