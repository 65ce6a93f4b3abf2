/*
 * Turns quadratic, cubic and conic curves into line points and measures point-to-segment distance.
 * Each Flatten method picks a step count from the control polygon length, samples the curve at
 * evenly spaced t values strictly between the ends, then appends the exact end point, so the start
 * point is never repeated. SCTracer's simplification measures with LinePointDistance.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace TalnoZo.Path;

// Curve flattening and distances. Flattening is the number of line segments per unit of control polygon
// length (as SCPath.DrawQuad and DrawCubic count them); each call appends the points after cur and leaves
// cur on the end point.
public static class SCPathTools
{
    /// <summary>
    /// At least one step, and lengths under 1 count as 1: length 10 with flattening 0.5 gives 5
    /// steps, four sampled points plus the end point.
    /// </summary>
    private static int Steps(float length, float flattening) => Math.Max(1, (int)(MathF.Max(1, length) * flattening));

    public static void FlattenCubic(ref List<SKPoint> l, ref SKPoint cur, SKPoint c1, SKPoint c2, SKPoint p, float flattening)
    {
        int steps = Steps((c1 - cur).Length + (c2 - c1).Length + (p - c2).Length, flattening);
        for (int i = 1; i < steps; i++)
        {
            float t = (float)i / steps, u = 1 - t;
            float b0 = u * u * u, b1 = 3 * t * u * u, b2 = 3 * t * t * u, b3 = t * t * t;
            l.Add(new SKPoint(b0 * cur.X + b1 * c1.X + b2 * c2.X + b3 * p.X, b0 * cur.Y + b1 * c1.Y + b2 * c2.Y + b3 * p.Y));
        }
        l.Add(p);
        cur = p;
    }

    public static void FlattenQuadratic(ref List<SKPoint> l, ref SKPoint cur, SKPoint c, SKPoint p, float flattening)
    {
        int steps = Steps((c - cur).Length + (p - c).Length, flattening);
        for (int i = 1; i < steps; i++)
            l.Add(QuadraticBlend((float)i / steps, cur, c, p));
        l.Add(p);
        cur = p;
    }

    public static void FlattenConic(ref List<SKPoint> l, ref SKPoint cur, SKPoint c, SKPoint p, float w, float flattening)
    {
        int steps = Steps((c - cur).Length + (p - c).Length, flattening);
        for (int i = 1; i < steps; i++)
        {
            float t = (float)i / steps, u = 1 - t;
            // Rational quadratic: the weight scales the middle term and d renormalises, so w=1
            // traces the same points as FlattenQuadratic.
            float b0 = u * u, b1 = 2 * w * t * u, b2 = t * t, d = b0 + b1 + b2;
            l.Add(new SKPoint((b0 * cur.X + b1 * c.X + b2 * p.X) / d, (b0 * cur.Y + b1 * c.Y + b2 * p.Y) / d));
        }
        l.Add(p);
        cur = p;
    }

    public static SKPoint QuadraticBlend(float t, SKPoint p1, SKPoint p2, SKPoint p3)
    {
        float u = 1 - t;
        return new SKPoint(u * u * p1.X + 2 * u * t * p2.X + t * t * p3.X, u * u * p1.Y + 2 * u * t * p2.Y + t * t * p3.Y);
    }

    // Distance from p to the segment a-b.
    public static float LinePointDistance(SKPoint a, SKPoint b, SKPoint p)
    {
        var ab = b - a;
        float len2 = ab.X * ab.X + ab.Y * ab.Y;
        // Projection onto the segment, clamped to its ends; a zero-length segment measures to a.
        // For a(0,0), b(10,0), p(15,3), t clamps to 1 and the distance is about 5.83.
        float t = len2 == 0 ? 0 : Math.Clamp(((p.X - a.X) * ab.X + (p.Y - a.Y) * ab.Y) / len2, 0, 1);
        return SKPoint.Distance(p, new SKPoint(a.X + ab.X * t, a.Y + ab.Y * t));
    }
}
