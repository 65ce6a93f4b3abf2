/*
 * Pairs an optional fill with an optional stroke and clip-path name. Drawing paints the fill first
 * and then, only when cut lines are wanted, the stroke on top. Most setters create a default fill
 * or stroke when none exists yet, or adjust the existing one in place. Read and Write store a
 * presence flag before each part inside one block, in the same order.
 */
using SkiaSharp;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using static TalnoZo.File.StreamExtension;

namespace TalnoZo.Path
{
    public class SCPaint
    {
        private SCFill fill;
        private SCStroke stroke;
        /// <summary>
        /// Holds the block position returned when reading starts.
        /// </summary>
        private long ptr;

        public string clipPath = "";

        public SCPaint()
        {
        }
        /// <summary>
        /// The fill is cloned through its virtual Clone, so image and gradient fills keep their
        /// type. The stroke goes through the SCStroke copy constructor.
        /// </summary>
        public SCPaint(SCPaint paint)
        {
            if (paint != null)
            {
                if (paint.Fill != null)
                {
                    Fill = paint.Fill.Clone();
                }
                if (paint.Stroke != null)
                {
                    Stroke = new SCStroke(paint.Stroke);
                }
                clipPath = paint.clipPath;
            }
        }
        public SCFill Fill { set { fill = value; } get { return fill; } }
        public SCStroke Stroke { set { stroke = value; } get { return stroke; } }

        public void Refresh()
        {
            if (stroke != null)
                stroke.Refresh = true;
            if (fill != null)
                fill.Refresh = true;
        }

        /// <summary>
        /// The fill is drawn first so the stroke lands on top of it. With drawCutlines false, only
        /// the fill is drawn.
        /// </summary>
        public void Draw(SKCanvas canvas, SKPath path, SKMatrix matrix, Dictionary<string, SKImage> ImageDict, bool drawCutlines)
        {
            DrawFill(canvas, path, matrix, ImageDict);
            if (drawCutlines)
                DrawStroke(canvas, path);
        }

        public async Task Read(Stream reader)
        {
            // Reading must follow Write's order: the block start, the fill flag and fill, the
            // stroke flag and stroke, then the block end.
            ptr = await reader.StartBlockRead();
            if (await reader.GetS3Bool(false))
            {
                // The SCFillSolid here is only the instance ReadFillType is called on; its result
                // replaces it, so the fill may end up another type.
                fill = new SCFillSolid();
                fill = await fill.ReadFillType(reader);
            }
            if (await reader.GetS3Bool(false))
            {
                stroke = new SCStroke();
                stroke = await stroke.ReadStrokeEdge(reader);
            }
            reader.EndBlock();
        }
        public async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();
            await writer.WriteBool(fill != null);
            if (fill != null)
                await fill.Write(writer);
            await writer.WriteBool(stroke != null);
            if (stroke != null)
                await stroke.Write(writer);
            await writer.EndBlock(startpos);
        }

        /// <summary>
        /// The getter reports Transparent when there is no fill.
        /// </summary>
        public SKColor FillColor { get { return fill != null ? fill.Color : SKColors.Transparent; } set { SetFillSolid(value); } }
        /// <summary>
        /// An existing fill of any type keeps its type and only its colour changes; for example, an
        /// image fill stays an image fill. A solid fill is created only when none exists.
        /// </summary>
        public void SetFillSolid(SKColor color)
        {
            if (fill != null)
                fill.Color = color;
            else
                fill = new SCFillSolid(color);
        }
        public void SetFillImage(string bitmapRef, SKMatrix matrix, SKMatrix uvmatrix)
        {
            // An existing image fill is updated in place; any other fill, or none, is replaced by
            // a new image fill.
            if (fill is SCFillImage)
                fill.SetImage(bitmapRef, matrix, uvmatrix);
            else
                fill = new SCFillImage(bitmapRef, matrix, uvmatrix);
        }
        public void SetFillGradient(List<SKColor> gcols, SKPoint start, SKPoint end, SKMatrix matrix)
        {
            // Always replaces the current fill, whatever its type.
            fill = new SCFillGradient(start, end, matrix, gcols);
        }
        public void SetFillGradientPoints(SKPoint start, SKPoint end)
        {
            // Does nothing unless the current fill is already a gradient.
            if (fill is SCFillGradient)
            {
                var gradient = (SCFillGradient)fill;

                gradient.Start = start;
                gradient.End = end;
            }
        }
        public void DrawFill(SKCanvas canvas, SKPath path, SKMatrix matrix, Dictionary<string, SKImage> ImageDict)
        {
            fill?.Draw(canvas, path, matrix, ImageDict);
        }
        public SKPaint FillPaint
        {
            get { return (fill != null) ? fill.GetPaint() : new SKPaint() { Color = SKColors.Transparent }; }
            // Setting keeps only the paint's colour, so any fill becomes a solid one; null removes
            // the fill.
            set { fill = (value != null) ? new SCFillSolid(value.Color) : null; }
        }
        public bool HasFill
        {
            get { return fill != null; }
        }
        public SKPaint StrokePaint
        {
            get { return (stroke != null) ? stroke?.GetPaint() : new SKPaint() { Color = SKColors.Transparent }; }
            // Setting keeps only the paint's colour and stroke width; null removes the stroke.
            set { stroke = (value != null) ? new SCStroke(value.Color, value.StrokeWidth) : null; }
        }
        public SKColor StrokeColor
        {
            get { return stroke != null ? stroke.Color : SKColors.Transparent; }
            // Without a stroke, one is created with thickness 0.
            set { if (stroke != null) stroke.Color = value; else stroke = new SCStroke(value, 0); }
        }
        public float StrokeWidth
        {
            get { return stroke != null ? stroke.Thickness : 0; }
            // Without a stroke, one is created in transparent colour.
            set { if (stroke != null) stroke.Thickness = value; else stroke = new SCStroke(SKColors.Transparent, value); }
        }
        public void DrawStroke(SKCanvas canvas, SKPath path)
        {
            if (stroke != null)
                stroke.Draw(canvas, path);
        }
        public void SetStrokeFill(SCFillType fillType, float spacing, float angle, SKPath pattern = null, SKMatrix? matrix = null)
        {
            // Ignored when there is no stroke to attach the pattern to.
            if (stroke != null)
                stroke.StrokeFill = new SCStrokeFill(fillType, spacing, angle, pattern, matrix);
        }
    }
}
