using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.File;

namespace TalnoZo.Path;

// One point of an SCPath with the verb that ends on it. Curves store their control points as points with
// Controller set; a conic stores its weight as a verb-less third point (w, 0).
public class SCPoint
{
    private SKPathVerb verb = SKPathVerb.Done; // Done: no verb, e.g. a conic weight.
    private SKPoint point;
    private bool controller;
    private int depth;

    public SCPoint(SKPoint p, bool ctl = false)
    {
        point = p;
        controller = ctl;
    }

    public SCPoint(SKPathVerb verb, SKPoint p, int depth = 0, bool ctl = false)
    {
        this.verb = verb;
        point = p;
        this.depth = depth;
        controller = ctl;
    }

    public SCPoint(SKPathVerb verb, SKPoint p, bool ctl) : this(verb, p, 0, ctl)
    {
    }

    public SKPoint Point
    {
        get => point;
        set => point = value;
    }

    public SKPathVerb GetPathVerb => verb;

    public bool Controller => controller;

    public bool Selected { get; set; }

    public bool TouchControl1 { get; set; }

    public bool TouchControl2 { get; set; }

    public int CutForce { get; set; }

    public bool IsCubic => verb == SKPathVerb.Cubic;

    public bool IsQuad => verb == SKPathVerb.Quad;

    public bool IsCurve => IsCubic || IsQuad || verb == SKPathVerb.Conic;

    // An on-curve point that can be selected: not a control point, a close or a conic weight.
    public bool IsValidPoint => !controller && verb != SKPathVerb.Close && verb != SKPathVerb.Done;

    public SCPoint Clone() => (SCPoint)MemberwiseClone();

    public void Clear()
    {
        Selected = false;
        TouchControl1 = false;
        TouchControl2 = false;
    }

    // Reads or writes the point, as the stream allows.
    public async Task ReadWrite(Stream stream)
    {
        verb = (SKPathVerb)await stream.ByteRW((byte)verb);
        point = await stream.SKPointRW(point);
        controller = await stream.ByteRW((byte)(controller ? 1 : 0)) == 1;
        depth = (int)await stream.IntegerRW(depth);
        CutForce = (int)await stream.IntegerRW(CutForce);
    }

    // Draws the handle: a disc of c3 ringed with c1, and a dot of c2 while a control handle is touched.
    public void DrawPoint(SKCanvas canvas, float r, SKColor c1, SKColor c2, SKColor c3)
    {
        using var paint = new SKPaint { IsAntialias = true, Color = c3, Style = SKPaintStyle.Fill };
        canvas.DrawCircle(point, r, paint);
        paint.Color = c1;
        paint.Style = SKPaintStyle.Stroke;
        canvas.DrawCircle(point, r, paint);
        if (TouchControl1 || TouchControl2)
        {
            paint.Color = c2;
            paint.Style = SKPaintStyle.Fill;
            canvas.DrawCircle(point, r / 3, paint);
        }
    }

    // Selects the point when the touch is within dist of it.
    public bool TouchPoint(SKPoint touch, float dist)
    {
        if (SKPoint.Distance(point, touch) > dist)
        {
            return false;
        }

        Selected = true;
        return true;
    }
}
