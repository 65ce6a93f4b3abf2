using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.Path;
using TalnoZo.File.Studio3;
using DraveBex.Studio3;

namespace SceneElements
{
    /// <summary>
    /// The design on the mat (App.mainscene): the shapes tree, its images, undo/redo, reg marks, mirror,
    /// cut types per shape and tool, drawing, the GPGL cut data and the Studio3 file.
    /// Shapes are in mm, relative to the media's top left corner.
    /// </summary>
    public class Scene
    {
        private const float MM_TO_PU = 20f;         // GPGL plotter units per mm
        private const float FlattenStep = 0.25f;    // mm between points of a flattened curve

        private SCShape transformStart;
        private readonly Dictionary<SCShape, int> smartCutForces = new Dictionary<SCShape, int>();

        public Scene()
        {
            Reset();
        }

        public SCShape Shapes { get; private set; }
        public SCUndoRedoManager UndoRedo { get; set; } = new SCUndoRedoManager();
        public Dictionary<string, SKImage> Images { get; } = new Dictionary<string, SKImage>();

        public bool ShowRegMarks { get; set; }
        public bool IsMirrored { get; set; }
        public SKColor CutColour { get; set; } = new SKColor(0xFF, 0x30, 0x30);
        public SKColor TextColour { get; set; } = new SKColor(0x1D, 0xC1, 0xDD);

        /// <summary>Where the cut of the last GetCutData starts (plotter units), when the sensor is read.</summary>
        public SKPoint GetStartPoint { get; private set; }

        public void Reset()
        {
            Shapes = new SCShape { InternalShapeType = (uint)SCInternalTypes.Group };
            Images.Clear();
            UndoRedo.Clear();
            smartCutForces.Clear();
            transformStart = null;
        }

        #region Undo / Redo

        public void Undo()
        {
            Shapes = UndoRedo.Undo(Shapes) ?? Shapes;
        }

        public void Redo()
        {
            Shapes = UndoRedo.Redo(Shapes) ?? Shapes;
        }

        /// <summary>Records the shapes before new ones are added; UndoFinish closes the step.</summary>
        public void UndoAddShapes()
        {
            UndoRedo.Push(Shapes);
        }

        /// <summary>Goes back to the shapes recorded by UndoAddShapes and forgets that step.</summary>
        public void UndoCancel()
        {
            Shapes = UndoRedo.Drop() ?? Shapes;
        }

        public void UndoFinish()
        {
            Shapes.BoundsRefresh();
        }

        public void StartTransformUndo()
        {
            transformStart = new SCShape(Shapes);
        }

        /// <summary>Records the step started by StartTransformUndo, unless nothing was changed.</summary>
        public void FinishTransformUndo()
        {
            if (transformStart != null && !SameTransforms(transformStart, Shapes))
                UndoRedo.Push(transformStart);
            transformStart = null;
            Shapes.BoundsRefresh();
        }

        private static bool SameTransforms(SCShape a, SCShape b)
        {
            if (a.Children.Count != b.Children.Count)
                return false;
            for (int i = 0; i < a.Children.Count; i++)
                if (!a.Children[i].Matrix.Values.SequenceEqual(b.Children[i].Matrix.Values) || a.Children[i].Deleted != b.Children[i].Deleted)
                    return false;
            return true;
        }

        public void Group()
        {
            UndoRedo.Push(Shapes);
            Shapes.Group();
            Shapes.BoundsRefresh();
        }

        public void Ungroup()
        {
            UndoRedo.Push(Shapes);
            Shapes.Ungroup();
            Shapes.BoundsRefresh();
        }

        /// <summary>Copies the selection in place; the copies become the selection.</summary>
        public void CopySelections()
        {
            UndoRedo.Push(Shapes);
            Shapes.CopySelections(SKMatrix.Identity);
        }

        public void DeleteSelections()
        {
            UndoRedo.Push(Shapes);
            Shapes.DeleteSelections();
            Shapes.BoundsRefresh();
        }

        #endregion

        #region Drawing

        public void DrawShapes(SKCanvas canvas, SKMatrix m)
        {
            Shapes.Draw(canvas, m, Images, true);
        }

        public void DrawSelectRectangles(SKCanvas canvas, SKMatrix m)
        {
            Shapes.GetRectFromSelections(false); // refreshes the bounds
            using var paint = new SKPaint { Color = SKColors.DarkCyan, Style = SKPaintStyle.Stroke, IsAntialias = true };
            foreach (var child in Shapes.Children.Where(c => c.Selected && c.NotDeletedAndVisible))
                canvas.DrawRect(m.MapRect(child.Bounds), paint);
        }

        /// <summary>Draws what will be cut, in the colour of its tool.</summary>
        public void DrawCutlines(SKCanvas canvas, SKMatrix m)
        {
            using var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 0, IsAntialias = true };
            foreach (var shape in CutShapes(-1))
            {
                paint.Color = shape.ToolId == 0 ? CutColour : TextColour;
                foreach (var path in CutPaths(shape, m))
                    canvas.DrawPath(path, paint);
            }
        }

        /// <summary>Draws the registration marks on the media when they are on.</summary>
        public void DrawRegMarks(SKCanvas canvas, SKRect media, SKRect offsets, SKPoint offset, bool isProMk2)
        {
            if (ShowRegMarks)
                DrawMarks(canvas, media, offsets, offset, isProMk2);
        }

        // offsets: distances of the marks from the left, top, right and bottom edges of the media.
        private static void DrawMarks(SKCanvas canvas, SKRect media, SKRect offsets, SKPoint offset, bool isProMk2)
        {
            var reg = new DraveBex.Models.RegMarkSettings();
            float t = reg.LineThickness / 2, len = reg.LineLength, box = reg.BoxSize;
            float l = media.Left + offset.X + offsets.Left, top = media.Top + offset.Y + offsets.Top;
            float r = media.Left + offset.X + media.Width - offsets.Right, b = media.Top + offset.Y + media.Height - offsets.Bottom;
            using var paint = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Fill };
            canvas.DrawRect(new SKRect(l - t, top - t, l + box + t, top + box + t), paint);
            // corner marks: top right, bottom left (and bottom right for the Pro Mk2 sensor)
            canvas.DrawRect(new SKRect(r - len, top - t, r + t, top + t), paint);
            canvas.DrawRect(new SKRect(r - t, top - t, r + t, top + len), paint);
            canvas.DrawRect(new SKRect(l - t, b - len, l + t, b + t), paint);
            canvas.DrawRect(new SKRect(l - t, b - t, l + len, b + t), paint);
            if (isProMk2)
            {
                canvas.DrawRect(new SKRect(r - len, b - t, r + t, b + t), paint);
                canvas.DrawRect(new SKRect(r - t, b - len, r + t, b + t), paint);
            }
        }

        private void DrawMedia(SKCanvas canvas, SKRect media, SKRect offsets, bool drawCutlines, bool isProMk2)
        {
            canvas.Clear(SKColors.White);
            var m = SKMatrix.CreateTranslation(media.Left, media.Top);
            Shapes.Draw(canvas, m, Images, drawCutlines);
            DrawMarks(canvas, media, offsets, SKPoint.Empty, isProMk2);
        }

        /// <summary>Writes the media with the design and the reg marks as a 300 dpi PNG, for printing.</summary>
        public void SavePNG(string path, SKRect media, SKRect offsets, bool drawCutlines, bool isProMk2)
        {
            float dpmm = 300f / 25.4f;
            var info = new SKImageInfo((int)Math.Ceiling(media.Width * dpmm), (int)Math.Ceiling(media.Height * dpmm));
            using var surface = SKSurface.Create(info);
            surface.Canvas.Scale(dpmm);
            surface.Canvas.Translate(-media.Left, -media.Top);
            DrawMedia(surface.Canvas, media, offsets, drawCutlines, isProMk2);
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            using var file = File.Create(path);
            data.SaveTo(file);
        }

        /// <summary>Writes the media with the design and the reg marks as a one page PDF, for printing.</summary>
        public void SavePDF(string path, SKRect media, string vendor, string product, string description, SKRect offsets, bool drawCutlines, bool isProMk2)
        {
            float ptmm = 72f / 25.4f;
            using var file = File.Create(path);
            using var document = SKDocument.CreatePdf(file, new SKDocumentPdfMetadata { Creator = vendor, Producer = product, Subject = description, Title = description });
            var canvas = document.BeginPage(media.Width * ptmm, media.Height * ptmm);
            canvas.Scale(ptmm);
            canvas.Translate(-media.Left, -media.Top);
            DrawMedia(canvas, media, offsets, drawCutlines, isProMk2);
            document.EndPage();
            document.Close();
        }

        #endregion

        #region Cutting

        // Top level shapes that are cut by the tool (any tool for -1).
        private IEnumerable<SCShape> CutShapes(int tool)
        {
            return Shapes.Children.Where(s => s.NotDeletedAndVisible && s.PathCutType != SCPathCutType.cut_none && (tool < 0 || s.ToolId == tool));
        }

        // A normal cut cuts every path of the shape; an edge cut only the outline of their union.
        private static List<SKPath> CutPaths(SCShape shape, SKMatrix m)
        {
            var paths = new List<SKPath>();
            shape.ToSKPathList(m, ref paths, true);
            paths.RemoveAll(p => p.PointCount == 0);
            if (shape.PathCutType != SCPathCutType.cut_edge_selection || paths.Count == 0)
                return paths;
            var edge = new SKPath(paths[0]);
            foreach (var p in paths.Skip(1))
                edge = edge.Op(p, SKPathOp.Union) ?? edge;
            return new List<SKPath> { edge };
        }

        public bool HasAnyCutData(int tool)
        {
            return CutShapes(tool).Any(s => CutPaths(s, SKMatrix.Identity).Count > 0);
        }

        /// <summary>
        /// Sets the cut type and the tool of the selected shapes that lie on the media (m maps the shapes
        /// onto it); selected shapes off the media are not cut. Smart-cut blades get the blade force.
        /// </summary>
        public void SetCutType(SKRect mediaRect, uint tool, SKMatrix m, SCPathCutType cutType, bool md3Enabled = false, int bladeForce = 0)
        {
            Shapes.GetRectFromSelections(false); // refreshes the bounds
            foreach (var shape in Shapes.Children.Where(s => s.Selected && s.NotDeletedAndVisible))
            {
                bool onMedia = mediaRect.IntersectsWith(m.MapRect(shape.Bounds));
                shape.PathCutType = onMedia ? cutType : SCPathCutType.cut_none;
                shape.ToolId = tool;
                shape.IsSmartCut = md3Enabled;
                if (md3Enabled)
                    smartCutForces[shape] = bladeForce;
                else
                    smartCutForces.Remove(shape);
            }
        }

        /// <summary>The cut types of the selected shapes on the media, as bits (1 &lt;&lt; SCPathCutType).</summary>
        public int GetSelectedCutType(SKRect mediaRect)
        {
            Shapes.GetRectFromSelections(false);
            return Shapes.Children.Where(s => s.Selected && s.NotDeletedAndVisible && mediaRect.IntersectsWith(s.Bounds))
                .Aggregate(0, (types, s) => types | 1 << (int)s.PathCutType);
        }

        /// <summary>
        /// The GPGL moves and draws of the tool's cuts, one chunk per contour, in plotter units:
        /// shapes are placed on the media rect, moved by offset and mirrored when the design is.
        /// ipt (intelligent path) cuts inner contours first, then the nearest next one.
        /// readSensor sets GetStartPoint to where the cut starts (for the media thickness sensor).
        /// </summary>
        public Queue<byte[]> GetCutData(SKRect mediaRect, SKPoint offset, int tool, bool ipt, bool readSensor)
        {
            var m = IsMirrored ? SKMatrix.CreateScaleTranslation(-1, 1, mediaRect.Width, 0) : SKMatrix.CreateIdentity();
            m.TransX += mediaRect.Left + offset.X;
            m.TransY += mediaRect.Top + offset.Y;

            var contours = new List<(List<SKPoint> points, string force)>();
            foreach (var shape in CutShapes(tool))
            {
                string force = smartCutForces.TryGetValue(shape, out int f) ? "FX" + f + "," + (tool + 1) + DraveBex.Cutting.GPGLCommand.Delimiter : "";
                foreach (var path in CutPaths(shape, m))
                    contours.AddRange(Flatten(path).Select(c => (c, force)));
            }
            if (ipt)
                contours = IntelligentPath(contours);

            var queue = new Queue<byte[]>();
            foreach (var (points, force) in contours)
            {
                var sb = new StringBuilder(force);
                for (int i = 0; i < points.Count; i++)
                    sb.Append(i == 0 ? "M" : "D").Append(PU(points[i].Y)).Append(',').Append(PU(points[i].X)).Append(DraveBex.Cutting.GPGLCommand.Delimiter);
                queue.Enqueue(Encoding.ASCII.GetBytes(sb.ToString()));
            }
            GetStartPoint = readSensor && contours.Count > 0 ? new SKPoint(PU(contours[0].points[0].X), PU(contours[0].points[0].Y)) : SKPoint.Empty;
            return queue;
        }

        private static int PU(float mm) => (int)Math.Round(mm * MM_TO_PU);

        private static List<List<SKPoint>> Flatten(SKPath path)
        {
            var contours = new List<List<SKPoint>>();
            using var measure = new SKPathMeasure(path, false, 1);
            do
            {
                float length = measure.Length;
                if (length <= 0)
                    continue;
                int steps = Math.Max(1, (int)Math.Ceiling(length / FlattenStep));
                var points = new List<SKPoint>(steps + 1);
                for (int i = 0; i <= steps; i++)
                    points.Add(measure.GetPosition(length * i / steps));
                if (measure.IsClosed)
                    points[points.Count - 1] = points[0];
                // points in line with their neighbours add nothing to the cut
                for (int i = points.Count - 2; i > 0; i--)
                {
                    SKPoint a = points[i - 1], b = points[i + 1], d = b - a;
                    if (d.Length > 0 && Math.Abs(d.X * (points[i].Y - a.Y) - d.Y * (points[i].X - a.X)) / d.Length < 0.01f)
                        points.RemoveAt(i);
                }
                contours.Add(points);
            } while (measure.NextContour());
            return contours;
        }

        // Contours that lie inside others go first (deepest first), each group from the nearest next start.
        private static List<(List<SKPoint> points, string force)> IntelligentPath(List<(List<SKPoint> points, string force)> contours)
        {
            var bounds = contours.Select(c => SKRect.Create(c.points.Min(p => p.X), c.points.Min(p => p.Y),
                c.points.Max(p => p.X) - c.points.Min(p => p.X), c.points.Max(p => p.Y) - c.points.Min(p => p.Y))).ToList();
            var depth = bounds.Select((b, i) => bounds.Where((o, j) => j != i && o.Contains(b) && o != b).Count()).ToList();
            var result = new List<(List<SKPoint> points, string force)>();
            var at = SKPoint.Empty;
            foreach (var level in Enumerable.Range(0, contours.Count).GroupBy(i => depth[i]).OrderByDescending(g => g.Key))
            {
                var left = level.ToList();
                while (left.Count > 0)
                {
                    int next = left.OrderBy(i => SKPoint.Distance(at, contours[i].points[0])).First();
                    left.Remove(next);
                    result.Add(contours[next]);
                    at = contours[next].points[contours[next].points.Count - 1];
                }
            }
            return result;
        }

        #endregion

        #region Studio3

        /// <summary>Adds the shapes and pictures of a Studio3 file to the scene.</summary>
        public async Task OpenStudio3(Stream stream)
        {
            var file = new S3_StudioFile();
            await file.Open(stream);
            if (file.FileError != S3_StudioFile.studioFileError.OK)
                throw new InvalidDataException("Not a Studio3 file: " + file.FileError);
            foreach (var texture in file.GetTextures() ?? new Dictionary<string, SKImage>())
                Images[texture.Key] = texture.Value;
            var shapes = ConverterSF2SC.ImportStudio3(file.GetScene(), Images);
            Shapes.AddChildren(shapes);
            Shapes.BoundsRefresh();
        }

        /// <summary>Writes the scene as a Studio3 file with the thumbnail given.</summary>
        public async Task SaveStudio3(Stream stream, SKBitmap thumbnail)
        {
            var shapes = ConverterSF2SC.ExportStudio3(Shapes, false, SKMatrix.Identity);
            await new S3_StudioFile().WriteToBinaryStream(stream, shapes, Images, thumbnail);
        }

        #endregion
    }
}
