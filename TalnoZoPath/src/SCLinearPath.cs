using System.Collections.Generic;
using SkiaSharp;

namespace TalnoZo.Path;

// A path flattened to polylines, one contour per sub-path.
public class SCLinearPath
{
    public List<SCLinearContour> Contours { get; } = new();

    public void Add(List<SKPoint> points)
    {
        Contours.Add(new SCLinearContour(points));
    }
}

public class SCLinearContour
{
    public SCLinearContour(List<SKPoint> points)
    {
        Points = points;
    }

    public List<SKPoint> Points { get; }

    public int Count => Points.Count;

    // Flatten closes a contour by repeating its first point.
    public bool Closed => Points.Count > 2 && Points[0] == Points[Points.Count - 1];
}
