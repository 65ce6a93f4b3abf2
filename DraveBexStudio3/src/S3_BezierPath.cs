/*
 * Holds a path's outline as contours of bezier points and converts it between the file block (Read
 * and Write mirror each other), a SkiaSharp path for drawing (AsSKPath), and any SkiaSharp path
 * (FromSKPath). Counts are stored as ubounds, one less than the count, so an empty list is written
 * as -1 and reads back empty. Handles are kept as offsets from their own point, not as absolute
 * positions.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// The point list of a path: contours of bezier points, each point holding its two handles as
    /// offsets from it. A block holds the contour ubound, then for each contour its closed flag,
    /// the point ubound and the points (S3_BezierPoint, framed as blocks in block mode).
    /// </summary>
    public class S3_BezierPath
    {
        /// <summary>
        /// One subpath, with its points in drawing order; closed adds a segment from the last point
        /// back to the first.
        /// </summary>
        public class Contour
        {
            public bool closed;
            public List<S3_BezierPoint> points = new List<S3_BezierPoint>();
        }

        public List<Contour> contours = new List<Contour>();

        public S3_BezierPath()
        {
        }

        public async Task<S3_BezierPath> Read(Stream reader, bool blockMode)
        {
            await reader.StartBlockRead();
            contours.Clear();
            int ubound = await reader.ReadInt32();
            // A ubound of 2 gives contours 0, 1 and 2. The loop also ends early once
            // CheckLimits(5) fails, and the contours read so far are kept.
            for (int c = 0; c <= ubound && reader.CheckLimits(5); c++)
            {
                var contour = new Contour { closed = await reader.S3Bool() };
                int pointUbound = await reader.ReadInt32();
                for (int i = 0; i <= pointUbound && reader.CheckLimits(10); i++)
                {
                    contour.points.Add(await new S3_BezierPoint().Read(reader, blockMode));
                }
                contours.Add(contour);
            }
            reader.EndBlock();
            return this;
        }

        public async Task Write(Stream writer, bool blockMode)
        {
            long startpos = await writer.StartBlockWrite();
            // Count minus one matches the ubound Read expects, so a path with no contours writes
            // -1.
            await writer.WriteInt(contours.Count - 1);
            foreach (var contour in contours)
            {
                await writer.S3Bool(contour.closed);
                await writer.WriteInt(contour.points.Count - 1);
                foreach (var point in contour.points)
                {
                    await point.Write(writer, blockMode);
                }
            }
            await writer.EndBlock(startpos);
        }

        /// <summary>
        /// A segment whose handles are both absent is a line, otherwise a cubic. A closed contour
        /// keeps its closing segment before Close.
        /// </summary>
        public SKPath AsSKPath(SKMatrix matrix)
        {
            var path = new SKPath();
            foreach (var contour in contours)
            {
                var points = contour.points;
                if (points.Count == 0)
                    continue;
                path.MoveTo(points[0].AsSKPoint());
                // A closed contour of 3 points gets 3 segments: 0 to 1, 1 to 2, and 2 back to 0
                // through i % Count. The same contour left open gets 2.
                int segments = contour.closed ? points.Count : points.Count - 1;
                for (int i = 1; i <= segments; i++)
                {
                    var seg = new SKbezpoint(points, i - 1, i);
                    SKPoint end = points[i % points.Count].AsSKPoint();
                    // cp1 is added to the segment start and cp2 to its end, so both are offsets.
                    // When both are empty, the segment is drawn straight.
                    if (seg.cp1 != SKPoint.Empty || seg.cp2 != SKPoint.Empty)
                        path.CubicTo(seg.point + seg.cp1, end + seg.cp2, end);
                    else
                        path.LineTo(end);
                }
                if (contour.closed)
                    path.Close();
            }
            // Points are built in file coordinates, and the matrix is applied once to the whole
            // path.
            path.Transform(matrix);
            return path;
        }

        public void FromSKPath(SKPath path)
        {
            contours.Clear();
            Contour contour = null;
            var p = new SKPoint[4];
            using (var it = path.CreateRawIterator())
            {
                SKPathVerb verb;
                while ((verb = it.Next(p)) != SKPathVerb.Done)
                {
                    switch (verb)
                    {
                        case SKPathVerb.Move:
                            contour = new Contour();
                            contours.Add(contour);
                            contour.points.Add(new S3_BezierPoint(p[0]));
                            break;
                        case SKPathVerb.Line:
                            // p[0] repeats the current point, so only the end p[1] is added, with
                            // no handles.
                            contour.points.Add(new S3_BezierPoint(p[1]));
                            break;
                        case SKPathVerb.Quad:
                            AddQuad(contour, p[0], p[1], p[2]);
                            break;
                        case SKPathVerb.Conic:
                            // With a power of 2 the conic becomes up to 4 quads that share end
                            // points. The loop takes start, control and end in steps of two while
                            // three points remain.
                            var quads = SKPath.ConvertConicToQuads(p[0], p[1], p[2], it.ConicWeight(), 2);
                            for (int q = 0; q + 2 < quads.Length; q += 2)
                                AddQuad(contour, quads[q], quads[q + 1], quads[q + 2]);
                            break;
                        case SKPathVerb.Cubic:
                            // p[0] is the current point and is already in the contour. p[1] and
                            // p[2] are the control points, and p[3] is the end.
                            AddCubic(contour, p[1], p[2], p[3]);
                            break;
                        case SKPathVerb.Close:
                            contour.closed = true;
                            // a last point lying on the first is the first one: it keeps the incoming handle
                            var first = contour.points[0];
                            var last = contour.points[contour.points.Count - 1];
                            if (contour.points.Count > 1 && first.AsSKPoint() == last.AsSKPoint())
                            {
                                first.control1_offset = last.control1_offset;
                                contour.points.RemoveAt(contour.points.Count - 1);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Raises a quad to the equal cubic: each control lies two thirds of the way from an end
        /// toward c. For p0 (0,0), c (3,3) and p (6,0), that gives (2,2) and (4,2).
        /// </summary>
        private static void AddQuad(Contour contour, SKPoint p0, SKPoint c, SKPoint p)
        {
            AddCubic(contour, new SKPoint(p0.X + (c.X - p0.X) * 2 / 3, p0.Y + (c.Y - p0.Y) * 2 / 3),
                new SKPoint(p.X + (c.X - p.X) * 2 / 3, p.Y + (c.Y - p.Y) * 2 / 3), p);
        }

        private static void AddCubic(Contour contour, SKPoint c1, SKPoint c2, SKPoint p)
        {
            // The outgoing handle goes on the previous point and the incoming one on the new
            // point, each relative to its own point.
            var last = contour.points[contour.points.Count - 1];
            last.control2_offset = new S3_Vertex(c1 - last.AsSKPoint());
            contour.points.Add(new S3_BezierPoint(p, c2 - p, null));
        }
    }
}
