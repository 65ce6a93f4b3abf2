/*
 * Describes a parallelogram by a centre point and two half-edge vectors, and adds stream read and
 * write methods to SkiaSharp rectangles, points, paths, matrices and colours. FromSKRect seeds the
 * parallelogram from a rectangle and Transform carries it through a matrix. After FromSKRect the
 * corners are origin ± vecX ± vecY. Each Write extension has a matching Read that must consume the
 * same fields in the same order. The struct Read methods take their receiver by value, so callers
 * must keep the returned value. A path is stored as a verb count, then verb-tagged groups of
 * points, ended by a Done tag.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.File;

namespace TalnoZo.Path;

public class SCParallelogram
{
    /// <summary>
    /// Centre of the shape when set by FromSKRect; Transform maps it as a point, so translation
    /// applies to it.
    /// </summary>
    private SKPoint origin;
    /// <summary>
    /// Half-edge vectors; Transform maps them with MapVector, so translation is ignored and only
    /// scale, rotation and skew change them.
    /// </summary>
    private SKPoint vecX;
    private SKPoint vecY;

    public SCParallelogram()
    {
    }

    /// <summary>
    /// The three SKPoint fields are value types, so the copy is independent of bounds.
    /// </summary>
    public SCParallelogram(SCParallelogram bounds)
    {
        origin = bounds.origin;
        vecX = bounds.vecX;
        vecY = bounds.vecY;
    }

    public SCParallelogram(SKPoint origin, SKPoint vecX, SKPoint vecY)
    {
        this.origin = origin;
        this.vecX = vecX;
        this.vecY = vecY;
    }

    /// <summary>
    /// Example: rect (0,0,20,10) gives origin (10,5), vecX (10,0) and vecY (0,5), so origin ± vecX
    /// ± vecY gives back the four corners.
    /// </summary>
    public void FromSKRect(SKRect rect)
    {
        vecX = new SKPoint((rect.Width / 2), 0);
        vecY = new SKPoint(0, (rect.Height / 2));
        origin = new SKPoint(rect.MidX, rect.MidY);
    }

    /// <summary>
    /// Example: a translate of (5,0) moves origin (10,5) to (15,5) while vecX stays (10,0).
    /// </summary>
    public void Transform(SKMatrix matrix)
    {
        var x = MathF.Sqrt((vecX.X * vecX.X) + (vecX.Y * vecX.Y));
        var y = MathF.Sqrt((vecY.X * vecY.X) + (vecY.Y * vecY.Y));

        origin = matrix.MapPoint(origin);
        vecX = matrix.MapVector(vecX);
        vecY = matrix.MapVector(vecY);
    }

    public SKPoint Origin
    {
        get => origin;
        set => origin = value;
    }

    public SKPoint VecX
    {
        get => vecX;
        set => vecX = value;
    }

    public SKPoint VecY
    {
        get => vecY;
        set => vecY = value;
    }
}

public static class SKExtensions
{
    /// <summary>
    /// Grows rect in place (it is passed by ref) so that it also contains point. Example: rect
    /// (0,0,10,10) with point (15,-2) becomes (0,-2,15,10). Each axis tests its low edge first, so
    /// at most one edge per axis moves per call.
    /// </summary>
    public static void Update(this ref SKRect rect, SKPoint point)
    {
        if (point.X < rect.Left)
        {
            rect.Left = point.X;
        }
        else if (point.X > rect.Right)
        {
            rect.Right = point.X;
        }

        if (point.Y < rect.Top)
        {
            rect.Top = point.Y;
        }
        else if (point.Y > rect.Bottom)
        {
            rect.Bottom = point.Y;
        }
    }

    public static SKPoint Centre(this SKRect rect) =>
        new SKPoint(rect.MidX, rect.MidY);

    #region File Methods

    /// <summary>
    /// Writes the four edges as singles in Left, Top, Right, Bottom order, the same order Read
    /// below consumes.
    /// </summary>
    public static async Task Write(this SKRect rect, Stream writer)
    {
        await writer.WriteSingle(rect.Left); // Left
        await writer.WriteSingle(rect.Top); // Top
        await writer.WriteSingle(rect.Right); // Right
        await writer.WriteSingle(rect.Bottom); // Bottom
    }

    /// <summary>
    /// rect is a copy, so the values read exist only in the returned rectangle; any SKRect can
    /// serve as the receiver.
    /// </summary>
    public static async Task<SKRect> Read(this SKRect rect, Stream reader)
    {
        rect.Left = await reader.GetSingle(); // Left
        rect.Top = await reader.GetSingle(); // Top
        rect.Right = await reader.GetSingle(); // Right
        rect.Bottom = await reader.GetSingle(); // Bottom
        return rect;
    }

    // Write an SKPoint to file.
    public static async Task Write(this SKPoint point, Stream writer)
    {
        await writer.WriteSingle(point.X); // X
        await writer.WriteSingle(point.Y); // Y
    }

    // Read an SKPoint from file; returns the point read.
    public static async Task<SKPoint> Read(this SKPoint point, Stream reader)
    {
        point.X = await reader.GetSingle(); // X
        point.Y = await reader.GetSingle(); // Y
        return point;
    }

    public static async Task Write(this SKPath path, Stream writer)
    {
        // Four slots hold the largest verb, Cubic: the raw iterator puts the current point in slot
        // 0 and up to three new points after it.
        var points = new SKPoint[4];

        // Write out the count of verbs for quick allocation in the reader.
        await writer.WriteInt(path.VerbCount); // Count

        using var iterator = path.CreateRawIterator();

        // Each verb is written as an int tag followed only by the points it adds. Slot 0 is
        // written only for Move, because the reader takes the start point from the previous verb.
        for (SKPathVerb pathVerb; (pathVerb = iterator.Next(points)) != SKPathVerb.Done;)
        {
            await writer.WriteInt((int)pathVerb);

            switch (pathVerb)
            {
                case SKPathVerb.Move:
                    await points[0].Write(writer);
                    break;
                case SKPathVerb.Line:
                    await points[1].Write(writer);
                    break;
                case SKPathVerb.Quad:
                    await points[1].Write(writer);
                    await points[2].Write(writer);
                    break;
                case SKPathVerb.Conic:
                    await points[1].Write(writer);
                    await points[2].Write(writer);
                    // The conic weight follows its two points, the same order in which Read passes
                    // them to ConicTo.
                    await writer.WriteSingle(iterator.ConicWeight());
                    break;
                case SKPathVerb.Cubic:
                    await points[1].Write(writer);
                    await points[2].Write(writer);
                    await points[3].Write(writer);
                    break;
                case SKPathVerb.Close:
                    break;
            }
        }

        // End marker.
        await writer.WriteInt((int)SKPathVerb.Done);
    }

    // Read an SKPath from file, recreating the path.
    public static async Task Read(this SKPath path, Stream reader)
    {
        // The leading verb count is read and discarded; the loop stops on a Done tag instead.
        await reader.GetInt32(); // Count

        // Seeded with Move only so that the loop is entered; the first tag read replaces it.
        var pathVerb = SKPathVerb.Move;
        while (pathVerb != SKPathVerb.Done)
        {
            pathVerb = (SKPathVerb)await reader.GetInt32();

            switch (pathVerb)
            {
                case SKPathVerb.Move:
                    path.MoveTo(await reader.ReadSKPoint());
                    break;
                case SKPathVerb.Line:
                    path.LineTo(await reader.ReadSKPoint());
                    break;
                case SKPathVerb.Cubic:
                    // C# evaluates arguments left to right, so the three points are read in the
                    // order Write wrote them.
                    path.CubicTo(await reader.ReadSKPoint(), await reader.ReadSKPoint(), await reader.ReadSKPoint());
                    break;
                case SKPathVerb.Quad:
                    path.QuadTo(await reader.ReadSKPoint(), await reader.ReadSKPoint());
                    break;
                case SKPathVerb.Conic:
                    path.ConicTo(await reader.ReadSKPoint(), await reader.ReadSKPoint(), await reader.ReadSingle());
                    break;
                case SKPathVerb.Close:
                    path.Close();
                    break;
            }
        }
    }

    /// <summary>
    /// Writes the element count first, which is nine for SKMatrix.Values, then each value as a
    /// single.
    /// </summary>
    public static async Task Write(this SKMatrix matrix, Stream writer)
    {
        await writer.WriteInt(matrix.Values.Length);

        for (int i = 0; i < matrix.Values.Length; i++)
        {
            await writer.WriteSingle(matrix.Values[i]);
        }
    }

    /// <summary>
    /// Reads count values into the receiver's Values array and assigns it back. The receiver is a
    /// copy, so callers must use the returned matrix.
    /// </summary>
    public static async Task<SKMatrix> Read(this SKMatrix matrix, Stream reader)
    {
        int count = await reader.GetInt32();
        var values = matrix.Values;

        for (int i = 0; i < count; i++)
        {
            values[i] = await reader.ReadSingle();
        }
        matrix.Values = values;
        return matrix;
    }

    /// <summary>
    /// Writes four raw bytes in red, green, blue, alpha order; this is the only synchronous writer
    /// here.
    /// </summary>
    public static void Write(this SKColor color, Stream writer)
    {
        writer.WriteByte(color.Red);
        writer.WriteByte(color.Green);
        writer.WriteByte(color.Blue);
        writer.WriteByte(color.Alpha);
    }

    // Read an SKColor written by Write; returns the colour read.
    public static async Task<SKColor> Read(this SKColor color, Stream reader)
    {
        // The bytes are passed in the same red, green, blue, alpha order as the SKColor
        // constructor expects; the receiver value is not used.
        var c = await reader.ReadBytesAsync(4);
        return new SKColor(c[0], c[1], c[2], c[3]);
    }

    #endregion
}
