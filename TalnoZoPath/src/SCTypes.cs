using System;
using SkiaSharp;

namespace TalnoZo.Path;

// Pattern made by a stroke fill (SCPathFill). The mask names come from Studio3 effects (ConverterSF2SC):
// Rhinestones, HorizontalLineMask and CrossHatchMask are the same patterns under their Studio3 names,
// VerticalLineMask is a stripe turned by 90 degrees (SCStrokeFill).
public enum SCFillType
{
    Offset,
    RhinestoneLinear,
    PatternVector,
    Spiral,
    Grid,
    Stripe,
    Circles,
    Wavy,
    VerticalLineMask,
    Rhinestones = RhinestoneLinear,
    HorizontalLineMask = Stripe,
    CrossHatchMask = Grid,
}

// Kind of SCFill, written to file as a byte.
public enum FillType : byte
{
    None,
    Solid,
    Gradient,
    Image,
}

// Internal shape ids; the values equal S3_InternalTypes because ConverterSF2SC casts between them (8-bit field).
public enum SCInternalTypes
{
    Outline = 2,
    Group = 5,
    Letter = 6,
    Text = 7,
    WarpGen = 40,
}

// Shape type; the values equal S3_ShapeType (4-bit field).
public enum SCShapeType
{
    Vector = 0,
    Text = 1,
    Letter = 2,
}

// Reorder moves; the app names them Front/Back/Forward/Backward.
public enum SCShapeOrder
{
    SendToFront,
    SendToBack,
    SendForward,
    SendBackward,
    Front = SendToFront,
    Back = SendToBack,
    Forward = SendForward,
    Backward = SendBackward,
}

// Cut type of a shape (2-bit field: bit 5 cuts the path, bit 6 cuts the edge).
public enum SCPathCutType
{
    cut_none = 0,
    cut_normal_selection = 1,
    cut_edge_selection = 2,
}

// The path and the point that a touch selected (-1, -1 when none).
public class PathSelectInfo
{
    public PathSelectInfo(int groupIndex, int pointIndex)
    {
        GroupIndex = groupIndex;
        PointIndex = pointIndex;
    }

    public int GroupIndex { get; }

    public int PointIndex { get; }
}

// Shape effect helpers; the converter imports it statically.
public static class SCShapeEffect
{
}

public static class MathFuncs
{
    // Signed angle in radians that turns v2 onto v1.
    public static float GetAngle(SKPoint v1, SKPoint v2)
    {
        var a = MathF.Acos((v1.X * v2.X + v1.Y * v2.Y) / (v1.Length * v2.Length));
        if (float.IsNaN(a))
        {
            return 0;
        }

        return (v1.X * v2.Y - v1.Y * v2.X < 0 ? 1 : -1) * a;
    }
}
