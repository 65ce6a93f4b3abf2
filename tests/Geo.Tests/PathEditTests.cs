using System;
using System.Linq;
using SkiaSharp;
using TalnoZo.Path;
using Xunit;

namespace Geo.Tests
{
    public class PathEditTests
    {
        // Flattening follows lines, cubics and conics (a circle) and closes closed contours.
        [Fact]
        public void FlattenFollowsCurves()
        {
            var circle = new SKPath();
            circle.AddCircle(50, 50, 20);
            var ring = new SCPath(circle).Flatten().Contours.Single();
            Assert.True(ring.Closed);
            Assert.True(ring.Count > 16);
            Assert.All(ring.Points, p => Assert.Equal(20, SKPoint.Distance(p, new SKPoint(50, 50)), 0.2));

            var path = new SCPath();
            path.FromSVG("M0 0 L10 0 C10 10 0 10 0 20 M30 0 L40 0");
            var contours = path.Flatten().Contours;
            Assert.Equal(2, contours.Count);
            Assert.False(contours[0].Closed);
            Assert.Equal(new SKPoint(0, 20), contours[0].Points[^1]);
            Assert.All(contours[0].Points.Skip(2), p => Assert.InRange(p.X, 0, 10));
            Assert.Equal(2, contours[1].Count);
        }

        // Touching a point selects it, moving the selection moves it, and touching a line inserts a point there.
        // A copy taken before (as undo keeps one) does not move with it.
        [Fact]
        public void TouchSelectMoveAndInsertPoints()
        {
            var path = new SCPath();
            path.FromSVG("M0 0 L10 0 L10 10 Z");
            var copy = new SCPath(path);

            Assert.Equal(1, path.TouchPathPoint(new SKPoint(10.5f, 0.5f), false, 1));
            path.TranslateSelected(new SKPoint(0, 5));
            path.Update();
            Assert.Equal(new SKPoint(10, 5), path.Path.Points[1]);
            Assert.Equal(new SKPoint(0, 0), path.Path.Points[0]);
            Assert.Equal((new SKPoint(10, 0), false), (copy.Points[1].Point, copy.Points[1].Selected));

            path.clearSelections();
            path.SelectionRect(new SKRect(-1, -1, 1, 1));
            Assert.Equal(new[] { true, false, false, false }, path.Points.Select(p => p.Selected));
            Assert.Equal(-1, path.TouchPathPoint(new SKPoint(30, 30), true, 1));

            var index = path.TouchPathPoint(new SKPoint(10.2f, 8), true, 1);
            Assert.True(index > 0);
            path.Update();
            Assert.Equal(4, path.Path.PointCount);
            Assert.Equal(10, path.Path.Points[2].X, 3);
            Assert.Equal(8, path.Path.Points[2].Y, 1);

            // An inserted cubic keeps its control points and end in order.
            copy.InsertCubic(1, new SKPoint(2, 5), new SKPoint(8, 5), new SKPoint(10, 0));
            Assert.Equal(new[] { SKPathVerb.Move, SKPathVerb.Cubic, SKPathVerb.Cubic, SKPathVerb.Cubic, SKPathVerb.Line }, copy.Points.Take(5).Select(p => p.GetPathVerb));
            Assert.Equal(new[] { new SKPoint(2, 5), new SKPoint(8, 5), new SKPoint(10, 0) }, copy.Points.Skip(1).Take(3).Select(p => p.Point));
        }
    }
}
