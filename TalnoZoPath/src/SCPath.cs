/*
 * SCPath stores an editable path as a flat list of SCPoint entries, each tagged with a Skia path
 * verb, next to a cached SKPath and a bounds rectangle. Curves take several consecutive entries: a
 * cubic has two control entries then its end point, a quad has one control then its end, and a
 * conic adds a third entry whose X holds the weight. ToSKPath, Flatten and the drawing code all
 * walk the list with these strides. FromSKPath fills the list from a Skia path, while point edits
 * reach the cached SKPath only when Update runs. Selection and touch methods set per-point flags
 * (Selected, TouchControl1/2), and TranslateSelected and TransformSelected read these flags to
 * decide which entries move.
 */
using SkiaSharp;
using TalnoZo.File;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalnoZo.Path
{
    public class SCPath
    {
        private List<SCPoint> points = new List<SCPoint>();
        /// <summary>
        /// Cached Skia form of the points, used by Path and Bounds; it is rebuilt by Update or
        /// replaced by FromSKPath and FromSCLinearPath.
        /// </summary>
        private SKPath path = new SKPath();
        /// <summary>
        /// Set by Update, FromSKPath and Read, grown by UpdateBounds and saved by Write; the Bounds
        /// property reads path.Bounds instead of this field.
        /// </summary>
        private SKRect bounds;
        /// <summary>
        /// Holds the value returned by StartBlockRead in Read.
        /// </summary>
        private long ptr;


        public SCPath() { }

        /// <summary>
        /// Replacing the list does not rebuild the cached SKPath; call Update afterwards.
        /// </summary>
        public List<SCPoint> Points { get => points; set => points = value; }

        /// <summary>
        /// FromSKPath keeps the given SKPath instance as the cache, so later changes to that
        /// instance show through Path.
        /// </summary>
        public SCPath(SKPath path)
        {
            FromSKPath(path);
        }

        public SCPath(SCPath path)
        {
            // Each point is copied with Clone, so editing the copy's points leaves the source's
            // points unchanged.
            points = path.points.Select(p => p.Clone()).ToList();
            this.path = new SKPath(path.path);
            bounds = path.bounds;
        }

        public SCPath(List<SKPath> paths)
        {
            // All input paths are merged in list order into one SKPath before conversion; an empty
            // list gives an empty path.
            var path = new SKPath();

            foreach (var p in paths)
                path.AddPath(p);

            FromSKPath(path);
        }

        public SKPath Path => path;

        public SKRect Bounds => path.Bounds;

        public int Count => points.Count;

        public void Update()
        {
            path = ToSKPath();
            bounds = path.Bounds;
        }

        public void clearSelections()
        {
            foreach (var p in points)
                p.Clear();
        }

        /// <summary>
        /// Empty rectangles are ignored; the first non-empty one replaces an empty bounds, and
        /// later ones are unioned in, e.g. (0,0,10,10) with (5,5,20,20) gives (0,0,20,20).
        /// </summary>
        public void UpdateBounds(SKRect newbounds)
        {
            if (!newbounds.IsEmpty)
            {
                if (bounds.IsEmpty)
                    bounds = newbounds;
                else
                    bounds.Union(newbounds);
            }
        }

        public void SetCutForce(int force)
        {
            foreach (var p in points)
                p.CutForce = force;
        }

        /// <summary>
        /// The block holds the bounds, then a point count, then each point; points are appended to
        /// the existing list, which is not cleared first.
        /// </summary>
        public async System.Threading.Tasks.Task Read(System.IO.Stream reader)
        {
            ptr = await reader.StartBlockRead();
            bounds = await bounds.Read(reader);
            var count = await reader.ReadInt32();
            // Rejects a negative count and, on seekable streams, any count larger than the bytes
            // still left.
            if (count < 0 || (reader.CanSeek && count > reader.Length - reader.Position))
                throw new System.IO.InvalidDataException("Invalid point count.");
            for (int i = 0; i < count; i++)
            {
                var pt = new SCPoint(new SKPoint());
                await pt.ReadWrite(reader);
                points.Add(pt);
            }
            // Rebuilds the cached SKPath and bounds from the points just read.
            Update();
            reader.EndBlock();
        }

        public async System.Threading.Tasks.Task Write(System.IO.Stream writer)
        {
            // Writes in the same order that Read expects: bounds, count, then each point.
            long startpos = await writer.StartBlockWrite();
            await bounds.Write(writer);
            await writer.WriteInt(Points.Count);
            foreach (var pt in Points)
                await pt.ReadWrite(writer);
            await writer.EndBlock(startpos);

        }

        public static SCPath Empty => new SCPath();

        /// <summary>
        /// Steps through the list by verb stride, e.g. Move, Cubic, Cubic, Cubic gives MoveTo then
        /// CubicTo, with i going 0, 1, 4. The list must keep the groupings written by the add
        /// methods, or the lookahead at i+1 and i+2 reads the wrong entries.
        /// </summary>
        public SKPath ToSKPath()
        {
            var p = new SKPath();
            int i = 0;
            while (i < points.Count)
            {
                switch (points[i].GetPathVerb)
                {
                    case SKPathVerb.Move: p.MoveTo(points[i++].Point); break;
                    case SKPathVerb.Line: p.LineTo(points[i++].Point); break;
                    case SKPathVerb.Cubic: p.CubicTo(points[i].Point, points[i + 1].Point, points[i + 2].Point); i += 3; break;
                    case SKPathVerb.Quad: p.QuadTo(points[i].Point, points[i + 1].Point); i += 2; break;
                    // The conic weight is read from the X of the third entry.
                    case SKPathVerb.Conic: p.ConicTo(points[i].Point, points[i + 1].Point, points[i + 2].Point.X); i += 3; break;
                    case SKPathVerb.Close: p.Close(); i++; break;
                }
            }
            return p;
        }

        public SKPath ToSKPathDashed(SCDashPattern dashes, float scale)
        {
            // A null or empty pattern falls back to the plain undashed path.
            if (dashes == null || dashes.pattern.Length == 0)
                return ToSKPath();

            var p = Flatten();
            SKPath sp = new SKPath();
            foreach (var c in p.Contours)
            {
                // Each contour gets its own reset copy of the pattern, so dashes restart at every
                // contour and the caller's pattern is left unchanged.
                var dashes_work = new SCDashPattern(dashes);
                dashes_work.Reset();
                var last = c.Points[0];
                for (int i = 1; i < c.Points.Count; i++)
                {
                    dashes_work.DashedLine(ref sp, last, c.Points[i], scale);
                    last = c.Points[i];
                }
            }
            return sp;
        }

        public void FromSVG(string svg)
        {
            var path = SKPath.ParseSvgPathData(svg);
            FromSKPath(path);
        }

        public void FromSKPath(SKPath path)
        {
            // A null path is ignored, and the existing points and cache are kept.
            if (path == null)
                return;

            points.Clear();
            SKPathVerb verb;
            var pts = new SKPoint[4];
            // Skia's raw iterator puts the segment's start point in pts[0] for every verb except
            // Move, so the end and control points are taken from pts[1] onward.
            using (var iterator = path.CreateRawIterator())
            {
                while ((verb = iterator.Next(pts)) != SKPathVerb.Done)
                {
                    switch (verb)
                    {
                        case SKPathVerb.Move: MoveTo(pts[0]); break;
                        case SKPathVerb.Line: LineTo(pts[1]); break;
                        case SKPathVerb.Cubic: CubicTo(pts[1], pts[2], pts[3]); break;
                        case SKPathVerb.Quad: QuadTo(pts[1], pts[2]); break;
                        case SKPathVerb.Conic: ConicTo(pts[1], pts[2], iterator.ConicWeight()); break;
                        case SKPathVerb.Close: Close(); break;
                    }
                }
            }
            // The caller's SKPath instance becomes the cache, with no copy made.
            this.path = path;
            this.bounds = path.Bounds;
        }

        public void MoveTo(SKPoint p, int depth = 0)
        {
            points.Add(new SCPoint(SKPathVerb.Move, p, depth));
        }
        public void MoveTo(float x, float y)
        {
            points.Add(new SCPoint(SKPathVerb.Move, new SKPoint(x, y)));
        }
        public void LineTo(SKPoint p, int depth = 0)
        {
            points.Add(new SCPoint(SKPathVerb.Line, p, depth));
        }
        public void LineTo(float x, float y)
        {
            points.Add(new SCPoint(SKPathVerb.Line, new SKPoint(x, y)));
        }
        public void CubicTo(SKPoint c1, SKPoint c2, SKPoint p, int depth = 0)
        {
            // The two control entries get the extra true argument and the end point does not; the
            // other curve builders follow the same pattern.
            points.Add(new SCPoint(SKPathVerb.Cubic, c1, depth, true));
            points.Add(new SCPoint(SKPathVerb.Cubic, c2, depth, true));
            points.Add(new SCPoint(SKPathVerb.Cubic, p, depth));
        }
        public void CubicTo(float c1x, float c1y, float c2x, float c2y, float x, float y, int depth = 0)
        {
            points.Add(new SCPoint(SKPathVerb.Cubic, new SKPoint(c1x, c1y), depth, true));
            points.Add(new SCPoint(SKPathVerb.Cubic, new SKPoint(c2x, c2y), depth, true));
            points.Add(new SCPoint(SKPathVerb.Cubic, new SKPoint(x, y), depth));
        }
        public void QuadTo(SKPoint c1, SKPoint p, int depth = 0)
        {
            points.Add(new SCPoint(SKPathVerb.Quad, c1, depth, true));
            points.Add(new SCPoint(SKPathVerb.Quad, p, depth));
        }
        public void ConicTo(SKPoint c1, SKPoint p, float w, int depth = 0)
        {
            points.Add(new SCPoint(SKPathVerb.Conic, c1, depth, true));
            points.Add(new SCPoint(SKPathVerb.Conic, p, depth));
            // The weight is stored as the X of an entry built without a verb, keeping the
            // three-entry conic stride.
            points.Add(new SCPoint(new SKPoint(w, 0)));
        }

        /// <summary>
        /// The first point of an empty path starts a contour with Move, and every later point adds
        /// a Line.
        /// </summary>
        public void Add(SKPoint p, int depth = 0)
        {
            if (points.Count() == 0)
                MoveTo(p, depth);
            else
                LineTo(p, depth);
        }

        public void Add(SCPoint p)
        {
            points.Add(p);
        }

        public void Add(SCPath path)
        {
            // Adds the same SCPoint objects, not clones, so both paths share them and a change
            // through one shows in the other.
            foreach (var p in path.Points)
                points.Add(p);
        }

        /// <summary>
        /// Insert methods do not check the index; it must fall between verb groups so existing
        /// curves keep their strides.
        /// </summary>
        public void InsertMove(int index, SKPoint p)
        {
            points.Insert(index, new SCPoint(SKPathVerb.Move, p));
        }
        public void InsertLine(int index, SKPoint p)
        {
            points.Insert(index, new SCPoint(SKPathVerb.Line, p));
        }
        public void InsertCubic(int index, SKPoint c1, SKPoint c2, SKPoint p)
        {
            points.Insert(index, new SCPoint(SKPathVerb.Cubic, c1, true));
            points.Insert(index + 1, new SCPoint(SKPathVerb.Cubic, c2, true));
            points.Insert(index + 2, new SCPoint(SKPathVerb.Cubic, p));
        }

        public void DeletePoint(int index)
        {
            points.RemoveAt(index);
        }
        /// <summary>
        /// Changes only the point; the cached SKPath stays stale until Update.
        /// </summary>
        public void TranslatePoint(int index, SKPoint delta)
        {
            points[index].Point += delta;
        }

        public void Close()
        {
            points.Add(new SCPoint(SKPathVerb.Close, new SKPoint()));
        }

        public void Translate(SKPoint delta)
        {
            foreach (var pt in points)
                pt.Point += delta;
            // Unlike Transform, Translate rebuilds the cached path right away.
            Update();
        }

        public void Transform(SKMatrix mtx)
        {
            foreach (var pt in points)
                pt.Point = mtx.MapPoint(pt.Point);
        }

        /// <summary>
        /// Only valid points can become selected; any point left unselected also loses its
        /// touch-control flags.
        /// </summary>
        public void SelectionRect(SKRect selRect)
        {
            foreach (var sl in points)
            {
                sl.Selected = sl.IsValidPoint && selRect.Contains(sl.Point);
                if (!sl.Selected)
                {
                    sl.TouchControl1 = false;
                    sl.TouchControl2 = false;
                }
            }
        }

        public void SelectionLoop(SKPath loop)
        {
            foreach (var sl in points)
            {
                sl.Selected = sl.IsValidPoint && loop.Contains(sl.Point.X, sl.Point.Y);
                if (!sl.Selected)
                {
                    sl.TouchControl1 = false;
                    sl.TouchControl2 = false;
                }
            }
        }

        /// <summary>
        /// Each Move starts a new contour list. Curves are flattened by SCPathTools from current,
        /// the previous entry's point, with the flattening tolerance. Close appends the contour's
        /// first point unless it is already last, e.g. Move(0,0) Line(10,0) Line(10,10) Close gives
        /// (0,0),(10,0),(10,10),(0,0).
        /// </summary>
        public SCLinearPath Flatten(float flattening = 2)
        {
            var lpath = new SCLinearPath();
            var linelist = new List<SKPoint>();
            int p = 0;
            SKPoint current = new();
            while (p < points.Count)
            {
                switch (points[p].GetPathVerb)
                {
                    case SKPathVerb.Move:
                        if (linelist.Count > 0)
                        {
                            lpath.Add(linelist);
                            linelist = new List<SKPoint>();
                        }

                        linelist.Add(points[p++].Point);
                        break;
                    case SKPathVerb.Line:
                        linelist.Add(points[p++].Point);
                        break;
                    case SKPathVerb.Cubic:
                        SCPathTools.FlattenCubic(ref linelist, ref current, points[p].Point, points[p + 1].Point, points[p + 2].Point, flattening);
                        p += 3;
                        break;
                    case SKPathVerb.Quad:
                        SCPathTools.FlattenQuadratic(ref linelist, ref current, points[p].Point, points[p + 1].Point, flattening);
                        p += 2;
                        break;
                    case SKPathVerb.Conic:
                        SCPathTools.FlattenConic(ref linelist, ref current, points[p].Point, points[p + 1].Point, points[p + 2].Point.X, flattening);
                        p += 3;
                        break;
                    case SKPathVerb.Close:
                        if (linelist.Count > 1 && linelist[0] != linelist[linelist.Count - 1])
                            linelist.Add(linelist[0]);
                        p++;
                        break;
                }
                if (points[p - 1].GetPathVerb != SKPathVerb.Done) // not a conic weight
                    current = points[p - 1].Point;

            }

            // Adds the final contour, which no later Move would have flushed.
            if (linelist.Count > 0)
                lpath.Add(linelist);

            return lpath;
        }

        /// <summary>
        /// Builds an SKPath with one MoveTo per contour, a LineTo per remaining point, and Close on
        /// closed contours, then runs FromSKPath so the points and cache both match it.
        /// </summary>
        public void FromSCLinearPath(SCLinearPath linpath)
        {
            path = new SKPath();
            foreach (var contour in linpath.Contours)
            {
                path.MoveTo(contour.Points[0]);
                for (int p = 1; p < contour.Count; p++)
                    path.LineTo(contour.Points[p]);
                if (contour.Closed)
                    path.Close();
            }
            FromSKPath(path);
        }

        /// <summary>
        /// Draws each segment as separate canvas lines; first tracks the contour start so Close can
        /// draw back to it.
        /// </summary>
        public void DrawPath(SKCanvas canvas, SKPaint paint)
        {
            SKPoint last = new SKPoint();
            SKPoint first = new SKPoint();
            int i = 0;
            int alpha = -1;
            while (i < points.Count)
            {
                if (alpha >= 0)
                    paint.Color = paint.Color.WithAlpha((byte)(alpha * 25));
                switch (points[i].GetPathVerb)
                {
                    case SKPathVerb.Move: first = points[i].Point; break;
                    case SKPathVerb.Line: canvas.DrawLine(last, points[i].Point, paint); break;
                    case SKPathVerb.Cubic: DrawCubic(canvas, last, points[i].Point, points[i + 1].Point, points[i + 2].Point, paint); i += 2; break;
                    case SKPathVerb.Quad: DrawQuad(canvas, last, points[i].Point, points[i + 1].Point, paint); i++; break;
                    case SKPathVerb.Close: canvas.DrawLine(last, first, paint); break;
                }
                // The curve cases have already moved i onto their end point, so last always
                // becomes the end of the segment just drawn.
                last = points[i++].Point;
            }
        }

        private void DrawQuad(SKCanvas canvas, SKPoint p1, SKPoint p2, SKPoint p3, SKPaint paint, float flattening = 2)
        {
            // The step count is the control polygon length, at least 1, times flattening, e.g.
            // legs of 10 and 5 with flattening 2 give 30 steps.
            int count = (int)(MathF.Max(1, (p3 - p2).Length + (p2 - p1).Length) * flattening);
            var last = p1;
            for (int i = 0; i < count; i++)
            {
                var current = SCPathTools.QuadraticBlend((i + 1.0f) / count, p1, p2, p3);
                canvas.DrawLine(last, current, paint);
                last = current;
            }
            // The last line to p3 covers any gap left by float rounding.
            canvas.DrawLine(last, p3, paint);
        }

        private void DrawCubic(SKCanvas canvas, SKPoint p1, SKPoint p2, SKPoint p3, SKPoint p4, SKPaint paint, float flattening = 2)
        {
            // The cubic is evaluated with Bernstein weights at t = 0, 1/steps, … (steps-1)/steps,
            // then joined to p4 by a last line; e.g. a control polygon of length 5 with flattening
            // 2 gives 10 steps.
            int steps = (int)(MathF.Max(1, (p2 - p1).Length + (p3 - p2).Length + (p4 - p3).Length) * flattening);
            var last = p1;
            float t = 0.0f;
            float u = 1.0f / steps;
            for (int i = 0; i < steps; i++)
            {
                float t1 = 1.0f - t;
                float b0 = t1 * t1 * t1;
                float b1 = 3.0f * t * t1 * t1;
                float b2 = 3.0f * t * t * t1;
                float b3 = t * t * t;
                var current = new SKPoint(b0 * p1.X + b1 * p2.X + b2 * p3.X + b3 * p4.X,
                    b0 * p1.Y + b1 * p2.Y + b2 * p3.Y + b3 * p4.Y);
                canvas.DrawLine(last, current, paint);
                last = current;
                t += u;
            }
            canvas.DrawLine(last, p4, paint);
        }

        public void DrawPoints(SKCanvas canvas, float radius, bool drawSelected, bool drawLines = true)
        {
            if (drawLines)
                DrawControlLines(canvas, SKColors.Gray);

            // Needs a non-empty list; the last entry is only ever drawn as the neighbour of the
            // one before it.
            var lastpt = points[0];

            for (int j = 0; j < points.Count - 1; j++)
            {
                SCPoint point = points[j];
                if (!point.IsValidPoint || !point.Selected)
                {
                    lastpt = point;
                    continue;
                }

                // For a selected valid point, the previous entry is drawn as a handle when it is
                // touched or the point is a curve, and the next entry is drawn when it is touched
                // or a cubic; the point itself is drawn in its own colours.
                if (point.TouchControl1 || point.IsCubic || point.IsQuad)
                    lastpt.DrawPoint(canvas, radius, SKColors.Cyan, SKColors.Blue, SKColors.White);
                if (point.TouchControl2 || points[j + 1].IsCubic || point.IsQuad)
                    points[j + 1].DrawPoint(canvas, radius, SKColors.Cyan, SKColors.Blue, SKColors.White);
                point.DrawPoint(canvas, radius, SKColors.Black, SKColors.Black, SKColors.PaleVioletRed);
                lastpt = point;
            }
        }

        private void DrawControlLines(SKCanvas canvas, SKColor col)
        {
            SKPaint paint = new SKPaint { IsAntialias = true, Color = col, Style = SKPaintStyle.Stroke };

            // last, current and temp slide along the list, so inside the loop current is entry i
            // and last is entry i-1, with both equal to entry 0 at the start.
            SKPoint last = points[0].Point;
            SKPoint current = last;

            for (int i = 0; i < points.Count - 1; i++)
            {
                SKPoint temp = points[i + 1].Point;
                // Handle lines are drawn only from selected points that are not controllers, back
                // to the previous entry for cubics and forward to a following cubic controller.
                if (points[i].Selected && !points[i].Controller)
                {
                    if (points[i].IsCubic)
                        canvas.DrawLine(last, current, paint);
                    if (points[i + 1].IsCubic && points[i + 1].Controller)
                        canvas.DrawLine(current, temp, paint);
                }
                last = current;
                current = temp;
            }
        }

        public int TouchPathPoint(SKPoint touchPoint, bool insertPoint, float touchRadius)
        {
            // An existing point or handle hit takes priority; only when there is none, and
            // insertPoint is set, is a new point inserted on a line segment.
            int elementTouched = TouchPoint(touchPoint, touchRadius);   //Touch & select a SCPoint.
            if (elementTouched >= 0)        //we selected a SCPoint
                return elementTouched;

            if (insertPoint)
            {
                elementTouched = TouchInsert(touchPoint, touchRadius);
                if (elementTouched >= 0)
                    return elementTouched;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the first valid point within dist. For a selected point it also
        /// tests the next entry and then the previous one as cubic controllers, storing the results
        /// in TouchControl2 and TouchControl1; the index of the owning point is returned, not the
        /// handle's.
        /// </summary>
        public int TouchPoint(SKPoint touchPoint, float dist)
        {
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];

                if (!point.IsValidPoint)
                    continue;

                if (point.TouchPoint(touchPoint, dist))
                    return i;

                if (!point.Selected || i + 1 >= points.Count)
                    continue;
                // This assignment also clears a stale TouchControl2 on every selected point passed
                // before a hit.
                point.TouchControl2 = points[i + 1].IsCubic && points[i + 1].Controller && points[i + 1].TouchPoint(touchPoint, dist);
                if (point.TouchControl2)
                    return i;

                point.TouchControl1 = point.IsCubic && points[i - 1].Controller && points[i - 1].TouchPoint(touchPoint, dist);
                if (point.TouchControl1)
                    return i;
            }

            return -1;
        }



        public void clearTouchControls()
        {
            foreach (var p in points)
            {
                p.TouchControl1 = false;
                p.TouchControl2 = false;
            }
        }

        private bool LineTouch(SKPoint a, SKPoint b, SKPoint fp, float dist)
        {
            // A point exactly at dist does not count as a touch.
            var dist_ = SCPathTools.LinePointDistance(a, b, fp);
            return dist_ < dist;
        }

        /// <summary>
        /// Only Line entries are tested, and last follows the latest valid point. The new point
        /// lies at the fraction t of the segment, where t is the touch's distance from last over
        /// the segment length. E.g. last (0,0), end (10,0), touch (4,1): t ≈ 0.412, so (4.12,0) is
        /// inserted; the returned i+1 is the shifted segment end.
        /// </summary>
        public int TouchInsert(SKPoint tp, float dist = 3f)
        {
            var last = points[0].Point;
            for (int i = 1; i < points.Count; i++)
            {
                var point = points[i];
                if (point.GetPathVerb == SKPathVerb.Line && LineTouch(last, point.Point, tp, dist))
                {
                    var t = (tp - last).Length / (point.Point - last).Length;
                    var tp2 = new SKPoint((point.Point.X - last.X) * t, (point.Point.Y - last.Y) * t);
                    points.Insert(i, new SCPoint(SKPathVerb.Line, last + tp2));
                    return i + 1;
                }
                if (point.IsValidPoint)
                    last = point.Point;
            }

            return -1;
        }

        /// <summary>
        /// If any handle is touched anywhere, only the touched handles are mapped. Otherwise each
        /// selected point is mapped with its neighbouring controllers: the next entry when it is a
        /// controller, and the previous one when the point is a curve.
        /// </summary>
        public void TransformSelected(SKMatrix mtx)
        {
            bool controllerTouched = BezierControllerTouched();
            for (int i = 0; i < points.Count; i++)
            {
                var pt = points[i];
                if (!pt.Selected || !pt.IsValidPoint)
                    continue;

                if ((!controllerTouched && !pt.TouchControl1 && !pt.TouchControl2 && HasAcontroller(i + 1)) || pt.TouchControl2)
                    points[i + 1].Point = mtx.MapPoint(points[i + 1].Point);
                if ((!controllerTouched && !pt.TouchControl1 && !pt.TouchControl2 && (pt.IsCurve && HasAcontroller(i - 1))) || pt.TouchControl1)
                    points[i - 1].Point = mtx.MapPoint(points[i - 1].Point);
                if (!controllerTouched && !pt.TouchControl1 && !pt.TouchControl2)
                    pt.Point = mtx.MapPoint(pt.Point);
            }
        }

        /// <summary>
        /// Follows the same rules as TransformSelected, adding delta instead of mapping through a
        /// matrix.
        /// </summary>
        public void TranslateSelected(SKPoint delta)
        {
            bool controllerTouched = BezierControllerTouched();
            for (int i = 0; i < points.Count; i++)
            {
                var pt = points[i];
                if (!pt.Selected || !pt.IsValidPoint)
                    continue;

                if (!controllerTouched && !pt.TouchControl1 && !pt.TouchControl2 && HasAcontroller(i + 1) || pt.TouchControl2)
                    points[i + 1].Point += delta;
                if (!controllerTouched && !pt.TouchControl1 && !pt.TouchControl2 && (pt.IsCurve && HasAcontroller(i - 1)) || pt.TouchControl1)
                    points[i - 1].Point += delta;
                if (!controllerTouched && !pt.TouchControl1 && !pt.TouchControl2)
                    pt.Point += delta;
            }
        }

        /// <summary>
        /// True when any entry has either touch-control flag set.
        /// </summary>
        private bool BezierControllerTouched()
        {
            int j = 0;
            while (j < points.Count && !points[j].TouchControl1 && !points[j].TouchControl2)
                j++;
            return j < points.Count;
        }

        private bool HasAcontroller(int t)
        {
            // An index past the end counts as having no controller.
            return t < points.Count && points[t].Controller;
        }
    }
}
