using System;
using System.Collections.Generic;
using SkiaSharp;

namespace TalnoZo.Path;

public enum SCTraceAction
{
    TraceColor,
}

// Turns a bitmap into the outlines of its dark (or light) areas, in pixel coordinates.
public class SCTracer
{
    private static readonly int[] dx = { 1, 0, -1, 0 }; // right, down, left, up
    private static readonly int[] dy = { 0, 1, 0, -1 };

    // precision: its magnitude is the brightness threshold (0-255); negative traces the pixels darker than it,
    // positive (inverted) the pixels at least as bright. despeckle: outlines enclosing fewer pixels are dropped.
    public SKPath TraceAsSKPath(SKBitmap bitmap, SCTraceAction action, int despeckle, int precision)
    {
        if (bitmap == null)
            return null;

        int w = bitmap.Width, h = bitmap.Height, threshold = Math.Abs(precision);
        var pixels = bitmap.Pixels;
        var inside = new bool[w * h];
        for (int i = 0; i < inside.Length; i++)
        {
            var c = pixels[i];
            float a = c.Alpha / 255f;
            float lum = (0.299f * c.Red + 0.587f * c.Green + 0.114f * c.Blue) * a + 255 * (1 - a); // over white
            inside[i] = precision < 0 ? lum < threshold : lum >= threshold;
        }

        var path = new SKPath { FillType = SKPathFillType.EvenOdd };
        foreach (var contour in TraceContours(inside, w, h))
        {
            if (MathF.Abs(Area(contour)) < despeckle)
                continue;
            var points = Simplify(contour, 1f);
            if (points.Count < 3)
                continue;
            path.MoveTo(points[0]);
            for (int i = 1; i < points.Count; i++)
                path.LineTo(points[i]);
            path.Close();
        }
        return path;
    }

    // Follows the pixel edges between inside and outside, keeping the inside on the right, and returns each
    // closed boundary as its corner points.
    private static List<List<SKPoint>> TraceContours(bool[] inside, int w, int h)
    {
        bool In(int x, int y) => x >= 0 && y >= 0 && x < w && y < h && inside[y * w + x];
        int vw = w + 1;
        var edges = new byte[vw * (h + 1)]; // outgoing edge directions per pixel corner, one bit each
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                if (!inside[y * w + x])
                    continue;
                if (!In(x, y - 1)) edges[y * vw + x] |= 1;
                if (!In(x + 1, y)) edges[y * vw + x + 1] |= 2;
                if (!In(x, y + 1)) edges[(y + 1) * vw + x + 1] |= 4;
                if (!In(x - 1, y)) edges[(y + 1) * vw + x] |= 8;
            }
        }

        var contours = new List<List<SKPoint>>();
        for (int start = 0; start < edges.Length; start++)
        {
            while (edges[start] != 0)
            {
                var points = new List<SKPoint>();
                int v = start, last = -1;
                int d = (edges[v] & 1) != 0 ? 0 : (edges[v] & 2) != 0 ? 1 : (edges[v] & 4) != 0 ? 2 : 3;
                do
                {
                    edges[v] &= (byte)~(1 << d);
                    if (d != last)
                        points.Add(new SKPoint(v % vw, v / vw));
                    last = d;
                    v += dx[d] + dy[d] * vw;
                    // At a corner shared by two diagonal inside pixels, turn right to keep them apart.
                    int right = (d + 1) % 4, left = (d + 3) % 4;
                    d = (edges[v] & (1 << right)) != 0 ? right : (edges[v] & (1 << d)) != 0 ? d : left;
                } while (v != start && edges[v] != 0);
                contours.Add(points);
            }
        }
        return contours;
    }

    private static float Area(List<SKPoint> p)
    {
        float a = 0;
        for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
            a += p[j].X * p[i].Y - p[i].X * p[j].Y;
        return a / 2;
    }

    // Douglas-Peucker on a closed outline, split at the point farthest from the first.
    private static List<SKPoint> Simplify(List<SKPoint> p, float tolerance)
    {
        int n = p.Count, far = 0;
        if (n < 4)
            return p;
        for (int i = 1; i < n; i++)
            if (SKPoint.DistanceSquared(p[i], p[0]) > SKPoint.DistanceSquared(p[far], p[0]))
                far = i;

        var keep = new bool[n + 1];
        keep[0] = keep[far] = keep[n] = true;
        var ranges = new Stack<(int, int)>();
        ranges.Push((0, far));
        ranges.Push((far, n));
        while (ranges.Count > 0)
        {
            var (a, b) = ranges.Pop();
            int best = -1;
            float max = tolerance;
            for (int i = a + 1; i < b; i++)
            {
                float dist = SCPathTools.LinePointDistance(p[a], p[b % n], p[i]);
                if (dist > max)
                {
                    max = dist;
                    best = i;
                }
            }
            if (best < 0)
                continue;
            keep[best] = true;
            ranges.Push((a, best));
            ranges.Push((best, b));
        }

        var result = new List<SKPoint>();
        for (int i = 0; i < n; i++)
            if (keep[i])
                result.Add(p[i]);
        return result;
    }
}
