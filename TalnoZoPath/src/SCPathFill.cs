/*
 * Builds fill geometry inside a shape. There are three kinds: nested insets of the outline, rows
 * of rhinestone circles, or pattern lines. Pattern lines (spiral, grid, stripes, circles, wavy
 * lines or a tiled vector path) are generated over a square covering the shape, rotated about its
 * centre, and then clipped to the shape as open lines. Pattern work is done in Clipper integer
 * paths scaled by ClipperExtension.Precision. A sine and cosine lookup table is built on first use
 * and shared by the spiral and circle patterns.
 */
using Clipper2Lib;
using SkiaSharp;
using System;
using System.Linq;

namespace TalnoZo.Path
{
    public static class SCPathFill
    {
        /// <summary>
        /// With the 4-degree step used by the lookup table, 90 entries cover a full turn, from 0 to
        /// 356 degrees.
        /// </summary>
        private const int maxVals = 90;
        /// <summary>
        /// The meaning of param depends on the fill type: circle size for rhinestones, rotation
        /// angle for patterns. Offset fills ignore it.
        /// </summary>
        public static SKPath Fill(SKPath clippath, SKPath tilePath, float spacing, float param, SCFillType filltype, bool noClip)
        {
            switch (filltype)
            {
                case SCFillType.Offset: return CreateOffset(clippath, spacing);
                case SCFillType.RhinestoneLinear: return CreateRhinestoneLinear(clippath, spacing, param);
                default: return CreatePatterns(clippath, tilePath, spacing, param, filltype, noClip);
            }
        }
        private static SKPath CreateOffset(SKPath clippath, float spacing)
        {
            // Insets use miter joins, so corners stay sharp from ring to ring.
            return SCClipper.Paths64toSKPath(CreateOffset(SCClipper.SKPathToPaths64(clippath), spacing, SCClipper.CLJoinType.Miter), true);
        }
        private static SKPath CreateRhinestoneLinear(SKPath clippath, float spacing, float size)
        {
            return SCRhinestoneLinearFill.Create(clippath, size, spacing);
        }
        private static SKPath CreatePatterns(SKPath clippath, SKPath tilePath, float spacing, float angle, SCFillType filltype, bool noClip)
        {
            // A vector pattern without a tile path yields an empty path; the other pattern types
            // never read tilePath.
            if (tilePath == null && filltype == SCFillType.PatternVector)
                return new SKPath();
            var hole = SCClipper.SKPathToPaths64(clippath);
            // The pattern is built on a square wider than the shape so that it still covers the
            // shape after being rotated by any angle.
            var box = BoxBounds(clippath.Bounds);
            var pattern = CreatePattern(box, tilePath, filltype, spacing);
            // The rotation centre is the box centre, which is also the centre of the shape's
            // bounds. It is scaled by Precision because the pattern is already in integer Clipper
            // units.
            ClipperExtension.Rotate(
                pattern,
                angle,
                new Point64(box.MidX * ClipperExtension.Precision, box.MidY * ClipperExtension.Precision)
            );
            if (!noClip)
            {
                Paths64 clipresult = new Paths64();
                Clipper64 clipper = new Clipper64();
                // The pattern goes in as an open subject so its lines are cut into segments rather
                // than treated as areas. The clipped open lines are written back into pattern, and
                // clipresult gets nothing from open subjects.
                clipper.AddOpenSubject(pattern);
                clipper.AddClip(hole);
                clipper.Execute(ClipType.Intersection, FillRule.NonZero, clipresult, pattern);
            }
            return SCClipper.Paths64toSKPath(pattern, false);
        }
        private static Paths64 CreatePattern(SKRect boxBounds, SKPath tilePath, SCFillType filltype, float delta)
        {
            switch (filltype)
            {
                case SCFillType.Spiral: return CreateSpiral(boxBounds, delta / 330.0f);
                case SCFillType.Grid: return CreateGrid(boxBounds, delta, delta);
                // Stripes are the grid with its vertical lines left out.
                case SCFillType.Stripe: return CreateGrid(boxBounds, delta, delta, true);
                case SCFillType.Circles: return CreateCircles(boxBounds, delta);
                case SCFillType.Wavy: return CreateWavy(boxBounds, delta, delta);
                case SCFillType.PatternVector: return CreateTilePath(boxBounds, tilePath, delta);
                default: return new Paths64();
            }
        }
        private static SKRect BoxBounds(SKRect bounds)
        {
            // Half the diagonal is used as half the side. For example, 30 by 40 bounds have a
            // diagonal of 50, giving a 50 by 50 square around the same centre. Every corner of the
            // bounds touches the circle inside that square, so any rotation of the square still
            // covers them.
            float side = MathF.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height) / 2.0f;
            return new SKRect(
                bounds.MidX - side,
                bounds.MidY - side,
                bounds.MidX + side,
                bounds.MidY + side
            );
        }
        /// <summary>
        /// Shrinks the outline by delta, scaled to Clipper units, again and again until nothing is
        /// left, collecting every ring. The result holds all the nested insets, from outermost to
        /// innermost.
        /// </summary>
        public static Paths64 CreateOffset(Paths64 path, double delta, SCClipper.CLJoinType join)
        {
            var result = new Paths64();
            var list = Clipper.InflatePaths(path, -delta * ClipperExtension.Precision, (JoinType)join, EndType.Polygon);
            while (list.Count > 0)
            {
                foreach (var sol in list)
                    result.Add(sol);
                list = Clipper.InflatePaths(list, -delta * ClipperExtension.Precision, (JoinType)join, EndType.Polygon);
            }
            return result;
        }
        /// <summary>
        /// Entry i holds the sine and cosine of i times 4 degrees.
        /// </summary>
        private static void CreateRadialLUT()
        {
            int si = 4;
            for (int i = 0; i < maxVals; i++)
            {
                coslut[i] = MathF.Cos(i * degree * si);
                sinlut[i] = MathF.Sin(i * degree * si);
            }
            doneluts = true;
        }
        /// <summary>
        /// An Archimedean-style spiral that starts at the centre and, at each point, turns 4
        /// degrees and moves out by offset times 4, stopping at half the box diagonal. For example,
        /// an offset of 0.1 moves out 0.4 per point, which is 36 units per full turn of 90 points.
        /// The index wraps at 90, and the list capacity grows in steps of 1000 points.
        /// </summary>
        public static Paths64 CreateSpiral(SKRect bounds, float offset)
        {
            var path = new Path64();
            if (!doneluts)
                CreateRadialLUT();
            float radius = MathF.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height) / 2.0f;
            float radialmove = 0.0f;
            int index = 0;
            int angle_scale = 4;
            while (radialmove < radius)
            {
                if (path.Count + 1 > path.Capacity)
                    path.Capacity = path.Count + 1000;
                path.Add(ClipperExtension.Point64S(
                    bounds.MidX + sinlut[index] * radialmove,
                    bounds.MidY + coslut[index] * radialmove
                ));
                radialmove += offset * angle_scale;
                index++;
                if (index >= maxVals)
                    index -= maxVals;
            }
            var result = new Paths64();
            result.Add(path);
            return result;
        }
        /// <summary>
        /// Concentric 90-point rings spaced by offset, starting at radius 0, so the first ring is a
        /// single point repeated. Each ring ends with a copy of its first point to close it, which
        /// is why the capacity is 91.
        /// </summary>
        public static Paths64 CreateCircles(SKRect bounds, float offset)
        {
            var paths = new Paths64();
            if (!doneluts)
                CreateRadialLUT();
            float radius = MathF.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height) / 2.0f;
            float curradius = 0.0f;
            while (curradius < radius)
            {
                var path = new Path64();
                path.Capacity = maxVals + 1;
                for (int i = 0; i < maxVals; i++)
                {
                    path.Add(ClipperExtension.Point64S(
                        bounds.MidX + sinlut[i] * curradius,
                        bounds.MidY + coslut[i] * curradius
                    ));
                }
                path.Add(ClipperExtension.Point64S(
                    bounds.MidX + sinlut[0] * curradius,
                    bounds.MidY + coslut[0] * curradius
                ));
                curradius += offset;
                paths.Add(path);
            }
            return paths;
        }
        /// <summary>
        /// Builds the lines as one serpentine polyline. For vertical lines, it runs down at x,
        /// along the bottom to x plus offsetX, up again, and then along the top to the next x two
        /// steps on, which gives lines every offsetX. Horizontal lines follow the same
        /// back-and-forth pattern. The connecting runs lie on the box edges, which sit outside the
        /// shape's bounds at any rotation, so clipping removes them. The capacity is only a size
        /// hint.
        /// </summary>
        public static Paths64 CreateGrid(SKRect bounds, float offsetX, float offsetY, bool horizOnly = false, int tiles = 0)
        {
            var paths = new Paths64();
            var path = new Path64();
            path.Capacity = (int)(bounds.Width / offsetX + bounds.Height / offsetY);
            if (!horizOnly)
            {
                for (var x = 0.0f; x < bounds.Width; x += offsetX * 2)
                {
                    path.Add(ClipperExtension.Point64S(bounds.Left + x, bounds.Top));
                    path.Add(ClipperExtension.Point64S(bounds.Left + x, bounds.Bottom));
                    path.Add(ClipperExtension.Point64S(bounds.Left + x + offsetX, bounds.Bottom));
                    path.Add(ClipperExtension.Point64S(bounds.Left + x + offsetX, bounds.Top));
                }
            }
            for (var y = 0.0f; y < bounds.Height; y += offsetY * 2)
            {
                path.Add(ClipperExtension.Point64S(bounds.Right, bounds.Top + y));
                path.Add(ClipperExtension.Point64S(bounds.Left, bounds.Top + y));
                path.Add(ClipperExtension.Point64S(bounds.Left, bounds.Top + y + offsetY));
                path.Add(ClipperExtension.Point64S(bounds.Right, bounds.Top + y + offsetY));
            }
            paths.Add(path);
            // With tiles above zero, each cell one offset wide gains tiles short horizontal and
            // vertical segments, spaced offset divided by (tiles plus one). Alternate columns are
            // shifted down by offsetY. Each segment is its own two-point path.
            if (tiles > 0)
            {
                var smalloffX = offsetX / (tiles + 1);
                var smalloffY = offsetY / (tiles + 1);
                for (var y = 0.0f; y < bounds.Height; y += offsetY * 2)
                {
                    var counter = 0;
                    for (var x = 0.0f; x < bounds.Width; x += offsetX)
                    {
                        var offset = (counter % 2) * offsetX;
                        counter++;
                        for (var t = 1; t <= tiles; t++)
                        {
                            path = new Path64();
                            path.Add(ClipperExtension.Point64S(bounds.Left + x, bounds.Top + y + offset + t * smalloffY));
                            path.Add(ClipperExtension.Point64S(bounds.Left + x + offsetX, bounds.Top + y + offset + t * smalloffY));
                            paths.Add(path);
                            path = new Path64();
                            path.Add(ClipperExtension.Point64S(bounds.Left + x + offsetX + t * smalloffX, bounds.Top + y + offset));
                            path.Add(ClipperExtension.Point64S(bounds.Left + x + offsetX + t * smalloffX, bounds.Top + y + offset + offsetY));
                            paths.Add(path);
                        }
                    }
                }
            }
            return paths;
        }
        /// <summary>
        /// Horizontal sine rows every offsetY, with a point every 2 units of x. The wavelength is
        /// fixed at 20 pi, about 63 units, and the amplitude is 10 minus 0.7 times offsetY; for
        /// example, an offsetY of 5 gives 6.5. An offsetY above about 14.3 makes the amplitude
        /// negative, which flips the wave. Twelve extra rows are added above and below the box.
        /// </summary>
        public static Paths64 CreateWavy(SKRect bounds, float offsetX, float offsetY)
        {
            var paths = new Paths64();
            for (float y = -offsetY * 12; y < bounds.Height + offsetY * 12; y += offsetY)
            {
                var path = new Path64();
                path.Capacity = ((int)bounds.Width + 2) / 2;
                for (float x = 0; x < bounds.Width + 2; x += 2)
                {
                    path.Add(ClipperExtension.Point64S(
                        bounds.Left + x,
                        bounds.Top + y + MathF.Sin(x / 10.0f) * (10.0f - offsetY * 0.7f) - offsetY
                    ));
                }
                paths.Add(path);
            }
            return paths;
        }
        private static Paths64 CreateTilePath(SKRect boxBounds, SKPath tilePath, float scale)
        {
            if (tilePath == null)
                return new Paths64();
            var inputpath = new SKPath(tilePath);
            // The tile is scaled by the spacing value, then shifted so its bounds' top-left meets
            // the box's top-left.
            inputpath.Transform(SKMatrix.CreateScale(scale, scale));
            var d = new SKPoint(boxBounds.Left - inputpath.Bounds.Left, boxBounds.Top - inputpath.Bounds.Top);
            var outputpath = new SKPath();
            // The tile is repeated only if it is smaller than the box in at least one direction
            // and has non-zero width and height; otherwise one copy is used.
            if ((boxBounds.Width > inputpath.Bounds.Width || boxBounds.Height > inputpath.Bounds.Height)
                && inputpath.Bounds.Width > 0 && inputpath.Bounds.Height > 0)
            {
                for (var j = 0.0f; j < boxBounds.Height; j += inputpath.Bounds.Height)
                {
                    for (var i = 0.0f; i < boxBounds.Width; i += inputpath.Bounds.Width)
                    {
                        // The tile is moved into each cell, appended, and moved back, so a single
                        // working path serves every copy. The step is the tile's own bounds size,
                        // so copies sit edge to edge.
                        inputpath.Transform(SKMatrix.CreateTranslation(i + d.X, j + d.Y));
                        outputpath.AddPath(inputpath, SKPathAddMode.Append);
                        inputpath.Transform(SKMatrix.CreateTranslation(-(i + d.X), -(j + d.Y)));
                    }
                }
            }
            else
            {
                inputpath.Transform(SKMatrix.CreateTranslation(d.X, d.Y));
                // The unused empty output is released and the shifted tile itself becomes the
                // output.
                outputpath.Dispose();
                outputpath = inputpath;
            }
            var result = SCClipper.SKPathToPaths64(outputpath);
            // When the output is the tile path, it is disposed only once, by the following line.
            if (outputpath != inputpath)
                outputpath.Dispose();
            inputpath.Dispose();
            return result;
        }
        /// <summary>
        /// Radians per degree, used to fill the lookup tables.
        /// </summary>
        private static float degree = (float)Math.PI / 180.0f;
        private static float[] coslut = new float[maxVals];
        private static float[] sinlut = new float[maxVals];
        private static bool doneluts = false;
    }
}
