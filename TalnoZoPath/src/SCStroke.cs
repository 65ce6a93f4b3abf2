/*
 * Keeps the outline's colour and thickness and rebuilds the StrokeEdge paint whenever either
 * changes, but only if an edge is present, so a fill-only stroke stays without one. Drawing
 * outlines the path, dashed if a pattern is set, and then draws the stroke fill pattern. Write and
 * ReadStrokeEdge handle the same fields in the same order inside one block.
 */
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.File;

namespace TalnoZo.Path;

// The line part of a paint: the edge (outline) with its colour, thickness (0 = hairline) and dashes, and an
// optional stroke fill pattern inside the outline.
public class SCStroke
{
    private SKColor color = SKColors.Black;
    private float thickness;

    /// <summary>
    /// A new stroke is black, thickness 0, with an edge paint.
    /// </summary>
    public SCStroke()
    {
        StrokeEdge = GetPaint();
    }

    public SCStroke(SKColor color, float width)
    {
        this.color = color;
        thickness = width;
        StrokeEdge = GetPaint();
    }

    public SCStroke(SCStroke stroke)
    {
        color = stroke.color;
        thickness = stroke.thickness;
        DashPattern = stroke.DashPattern == null ? null : new SCDashPattern(stroke.DashPattern);
        StrokeFill = stroke.StrokeFill;
        // The edge paint is rebuilt from the copied colour and thickness rather than shared; a
        // stroke without an edge stays without one.
        StrokeEdge = stroke.StrokeEdge == null ? null : GetPaint();
    }

    public SKColor Color
    {
        get => color;
        set { color = value; if (StrokeEdge != null) StrokeEdge = GetPaint(); }
    }

    public float Thickness
    {
        get => thickness;
        set { thickness = value; if (StrokeEdge != null) StrokeEdge = GetPaint(); }
    }

    public bool Refresh { get; set; }

    public SCDashPattern? DashPattern { get; set; }

    public SCStrokeFill? StrokeFill { get; set; }

    public bool HasStrokeFill => StrokeFill != null;

    // Paint of the outline; null when only the stroke fill is output.
    public SKPaint? StrokeEdge { get; set; }

    public bool HasStrokeEdge => StrokeEdge != null;

    // The stroke fill pattern for the outline clip.
    public SKPath GetPath(SKPath clip) => StrokeFill?.GetPath(clip) ?? new SKPath();

    /// <summary>
    /// Each call returns a new paint, which belongs to the caller.
    /// </summary>
    public SKPaint GetPaint() => new SKPaint
    {
        IsAntialias = true,
        Color = color,
        StrokeWidth = thickness,
        Style = SKPaintStyle.Stroke,
    };

    public void Draw(SKCanvas canvas, SKPath path)
    {
        if (StrokeEdge != null)
        {
            var edge = DashPattern == null ? path : new SCPath(path).ToSKPathDashed(DashPattern, 1);
            canvas.DrawPath(edge, StrokeEdge);
        }

        if (HasStrokeFill)
            canvas.DrawPath(GetPath(path), GetPaint());
    }

    public async Task<SCStroke> ReadStrokeEdge(Stream reader)
    {
        await reader.StartBlockRead();
        color = await color.Read(reader);
        thickness = await reader.GetSingle();
        // The edge flag comes after colour and thickness, so GetPaint uses the values just read.
        StrokeEdge = await reader.GetS3Bool() ? GetPaint() : null;
        if (await reader.GetS3Bool())
        {
            // The dash count comes first, then that many lengths, then the dash offset.
            var dashes = new float[await reader.GetInt32()];
            for (int i = 0; i < dashes.Length; i++)
                dashes[i] = await reader.GetSingle();
            DashPattern = new SCDashPattern(dashes, await reader.GetSingle(), 1);
        }
        if (await reader.GetS3Bool())
        {
            var type = (SCFillType)await reader.GetInt32();
            var spacing = await reader.GetSingle();
            var angle = await reader.GetSingle();
            SKPath? pattern = null;
            if (await reader.GetS3Bool())
            {
                pattern = new SKPath();
                await pattern.Read(reader);
            }
            // Nine matrix values, in the order Write emits from Matrix.Values.
            var m = new float[9];
            for (int i = 0; i < 9; i++)
                m[i] = await reader.GetSingle();
            StrokeFill = new SCStrokeFill(type, spacing, angle, pattern, new SKMatrix(m));
        }
        reader.EndBlock();
        return this;
    }

    public async Task Write(Stream writer)
    {
        var startpos = await writer.StartBlockWrite();
        color.Write(writer);
        await writer.WriteSingle(thickness);
        await writer.WriteBool(StrokeEdge != null);
        await writer.WriteBool(DashPattern != null);
        if (DashPattern != null)
        {
            // The fields are written in the order ReadStrokeEdge expects: colour, thickness, edge
            // flag, dashes, then the stroke fill with its optional pattern and nine matrix values.
            await writer.WriteInt(DashPattern.pattern.Length);
            foreach (var d in DashPattern.pattern)
                await writer.WriteSingle(d);
            await writer.WriteSingle(DashPattern.dashOffset);
        }
        await writer.WriteBool(StrokeFill != null);
        if (StrokeFill != null)
        {
            await writer.WriteInt((int)StrokeFill.FillType);
            await writer.WriteSingle(StrokeFill.Spacing);
            await writer.WriteSingle(StrokeFill.Angle);
            await writer.WriteBool(StrokeFill.Pattern != null);
            if (StrokeFill.Pattern != null)
                await StrokeFill.Pattern.Write(writer);
            foreach (var v in StrokeFill.Matrix.Values)
                await writer.WriteSingle(v);
        }
        await writer.EndBlock(startpos);
    }
}
