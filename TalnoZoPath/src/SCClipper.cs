/*
 * Converts Skia paths to Clipper2's integer Path64 form and back, scaling coordinates by a shared
 * precision factor, and rotates integer paths in place. SKPathToPaths64 flattens curves first
 * through SCPath, so only line points reach Clipper, one Path64 per contour; Paths64toSKPath
 * rebuilds each polygon as a move followed by lines.
 */
using System;
using Clipper2Lib;
using SkiaSharp;

namespace TalnoZo.Path;

// Conversion between Skia paths and Clipper2 integer paths (coordinates scaled by ClipperExtension.Precision).
public static class SCClipper
{
    // Same order as Clipper2's JoinType, which SCPathFill casts it to.
    public enum CLJoinType
    {
        Miter,
        Square,
        Bevel,
        Round,
    }

    public static Paths64 SKPathToPaths64(SKPath path)
    {
        var paths = new Paths64();
        foreach (var contour in new SCPath(path).Flatten().Contours)
        {
            var p = new Path64(contour.Count);
            foreach (var pt in contour.Points)
                p.Add(ClipperExtension.Point64S(pt.X, pt.Y));
            paths.Add(p);
        }
        return paths;
    }

    public static SKPath Paths64toSKPath(Paths64 paths, bool closed)
    {
        var path = new SKPath();
        foreach (var p in paths)
        {
            // Empty polygons are skipped instead of leaving a bare move.
            if (p.Count == 0)
                continue;
            path.MoveTo(ToSKPoint(p[0]));
            for (int i = 1; i < p.Count; i++)
                path.LineTo(ToSKPoint(p[i]));
            if (closed)
                path.Close();
        }
        return path;
    }

    private static SKPoint ToSKPoint(Point64 p) =>
        new SKPoint((float)(p.X / ClipperExtension.Precision), (float)(p.Y / ClipperExtension.Precision));
}

public static class ClipperExtension
{
    /// <summary>
    /// With 1000 a coordinate keeps three decimal places: 1.5 becomes 1500 and comes back as 1.5.
    /// It is a mutable static, so changing it affects conversions both ways.
    /// </summary>
    public static double Precision = 1000.0;

    public static Point64 Point64S(float x, float y) => new Point64(x * Precision, y * Precision);

    // Rotates the paths in place by degrees about centre.
    public static void Rotate(Paths64 paths, float degrees, Point64 centre)
    {
        double a = degrees * Math.PI / 180.0, cos = Math.Cos(a), sin = Math.Sin(a);
        foreach (var path in paths)
        {
            for (int i = 0; i < path.Count; i++)
            {
                // Rotates each point about centre: with 90 degrees and centre (0,0), (10,0) goes
                // to (0,10).
                double x = path[i].X - centre.X, y = path[i].Y - centre.Y;
                path[i] = new Point64(centre.X + x * cos - y * sin, centre.Y + x * sin + y * cos);
            }
        }
    }
}
