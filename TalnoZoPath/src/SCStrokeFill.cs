using SkiaSharp;

namespace TalnoZo.Path;

// A pattern that fills the inside of a stroked outline (SCPathFill): its type, spacing, angle (or rhinestone
// size), and for PatternVector the tile path with its matrix.
public class SCStrokeFill
{
    public SCStrokeFill(SCFillType fillType, float spacing, float angle, SKPath pattern = null, SKMatrix? m = null)
    {
        FillType = fillType;
        Spacing = spacing;
        Angle = angle;
        Pattern = pattern;
        Matrix = m ?? SKMatrix.Identity;
    }

    public SCFillType FillType { get; set; }

    public float Spacing { get; set; }

    public float Angle { get; set; }

    public SKPath? Pattern { get; set; }

    public SKMatrix Matrix { get; set; }

    public SKPath GetPath(SKPath clip)
    {
        SKPath? tile = null;
        if (Pattern != null)
        {
            tile = new SKPath(Pattern);
            tile.Transform(Matrix);
        }

        // VerticalLineMask is the stripe turned upright.
        return FillType == SCFillType.VerticalLineMask
            ? SCPathFill.Fill(clip, tile, Spacing, Angle + 90, SCFillType.Stripe, false)
            : SCPathFill.Fill(clip, tile, Spacing, Angle, FillType, false);
    }
}
