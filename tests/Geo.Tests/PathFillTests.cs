using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using TalnoZo.Path;
using Xunit;

namespace Geo.Tests
{
    public class PathFillTests
    {
        private static SCShape Box(SCFillType type, float spacing, float param)
        {
            var shape = new SCShape(new SCPath(SCPathCreate.Rect(new SKRect(0, 0, 40, 20))), SKColors.Transparent, SKColors.Black, 0.1f);
            shape.Paint.SetStrokeFill(type, spacing, param);
            return shape;
        }

        private static List<SCLinearContour> Contours(SKPath path) => new SCPath(path).Flatten().Contours;

        // A stripe fill gives lines across the outline, clipped to it; the vertical mask turns them upright.
        [Fact]
        public void StripeFillsAreClippedToTheOutline()
        {
            var stripes = Box(SCFillType.HorizontalLineMask, 4, 0).Paint.Stroke.GetPath(SCPathCreate.Rect(new SKRect(0, 0, 40, 20)));
            var across = Contours(stripes).SelectMany(c => c.Points.Zip(c.Points.Skip(1))).Where(s => MathF.Abs(s.First.Y - s.Second.Y) < 0.01f && MathF.Abs(s.First.X - s.Second.X) > 39.9f).ToList();
            Assert.InRange(across.Count, 4, 6);
            Assert.All(stripes.Points, p => Assert.True(p.X > -0.01f && p.X < 40.01f && p.Y > -0.01f && p.Y < 20.01f));

            var vertical = Box(SCFillType.VerticalLineMask, 4, 0).GetTransformedPath(SKMatrix.Identity, true);
            var down = Contours(vertical).SelectMany(c => c.Points.Zip(c.Points.Skip(1))).Count(s => MathF.Abs(s.First.X - s.Second.X) < 0.01f && MathF.Abs(s.First.Y - s.Second.Y) > 19.9f);
            Assert.InRange(down, 9, 13);
        }

        // The offset fill insets the outline again and again until nothing is left.
        [Fact]
        public void OffsetFillMakesConcentricInsets()
        {
            var shape = Box(SCFillType.Offset, 2, 0);
            shape.Paint.Stroke.StrokeEdge = null; // only the fill is output
            var rings = Contours(shape.GetTransformedPath(SKMatrix.Identity, true)).Select(c => SKRect.Create(c.Points.Min(p => p.X), c.Points.Min(p => p.Y), c.Points.Max(p => p.X) - c.Points.Min(p => p.X), c.Points.Max(p => p.Y) - c.Points.Min(p => p.Y))).ToList();

            Assert.Equal(4, rings.Count);
            var inner = rings.OrderBy(r => r.Width).First();
            Assert.Equal(new SKRect(8, 8, 32, 12), new SKRect(MathF.Round(inner.Left, 2), MathF.Round(inner.Top, 2), MathF.Round(inner.Right, 2), MathF.Round(inner.Bottom, 2)));
        }

        // Rhinestones (the Studio3 name of the linear fill) are rows of circles of the given size.
        [Fact]
        public void RhinestonesAreRowsOfCircles()
        {
            var shape = Box(SCFillType.Rhinestones, 1, 4);
            shape.Paint.Stroke.StrokeEdge = null;
            var circles = Contours(shape.GetTransformedPath(SKMatrix.Identity, true));

            Assert.Equal(36, circles.Count);
            Assert.All(circles, c => Assert.Equal(4, c.Points.Max(p => p.X) - c.Points.Min(p => p.X), 1));
            Assert.Equal(4, circles.Select(c => MathF.Round(c.Points.Average(p => p.Y))).Distinct().Count());
        }

        // The dashed cut path alternates on and off runs of the pattern along the outline.
        [Fact]
        public void DashedCutPathFollowsThePattern()
        {
            var shape = new SCShape(new SCPath(SCPathCreate.Line(new SKPoint(0, 0), new SKPoint(20, 0))), SKColors.Transparent, SKColors.Black);
            var paths = new List<SKPath>();
            shape.ToSKPathDashedList(SKMatrix.Identity, ref paths, new SCDashPattern(new float[] { 2, 3 }, 0, 1));

            var dashes = Contours(paths.Single()).Select(c => (c.Points[0].X, c.Points[^1].X)).ToList();
            Assert.Equal(new[] { (0f, 2f), (5f, 7f), (10f, 12f), (15f, 17f) }, dashes.Select(d => (MathF.Round(d.Item1, 3), MathF.Round(d.Item2, 3))));

            // In a group, each child is dashed too.
            var group = new SCShape();
            group.AddChild(shape);
            paths.Clear();
            group.ToSKPathDashedList(SKMatrix.Identity, ref paths, new SCDashPattern(new float[] { 2, 3 }, 0, 1));
            Assert.Equal(4, Contours(paths[0]).Count);
        }

        // A pattern of one length is used twice, as on and off runs of that length.
        [Fact]
        public void OddDashPatternAlternatesOnAndOff()
        {
            var shape = new SCShape(new SCPath(SCPathCreate.Line(new SKPoint(0, 0), new SKPoint(20, 0))), SKColors.Transparent, SKColors.Black);
            var paths = new List<SKPath>();
            shape.ToSKPathDashedList(SKMatrix.Identity, ref paths, new SCDashPattern(new float[] { 2 }, 0, 1));

            var dashes = Contours(paths.Single()).Select(c => (MathF.Round(c.Points[0].X, 3), MathF.Round(c.Points[^1].X, 3)));
            Assert.Equal(new[] { (0f, 2f), (4f, 6f), (8f, 10f), (12f, 14f), (16f, 18f) }, dashes);
        }
    }
}
