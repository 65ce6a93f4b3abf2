using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.File;

namespace TalnoZo.Path;

// Base class for all kinds of fill.
public abstract class SCFill
{
    protected long ptr;

    // Fundamentals.
    // Type of fill.
    private FillType type = FillType.Solid;

    // Fill colour for Solid fills.
    protected SKColor color = SKColors.Black;

    // Bitmap name reference for Image fills.
    protected string bitmapRef = "";

    protected SCFill()
    {
    }

    public FillType Type
    {
        get => type;
        set => type = value;
    }

    public SKColor Color
    {
        get => type == FillType.None ? SKColors.Transparent : color;
        set
        {
            type = value != SKColors.Transparent ? FillType.Solid : FillType.None;
            color = value;
        }
    }

    public string BitmapRef
    {
        get => bitmapRef;
        set => bitmapRef = value;
    }

    public abstract SCFill Clone();

    // Clone to another fill object.
    public void CloneBase(SCFill fill)
    {
        fill.type = type;
        fill.color = color;
        fill.bitmapRef = bitmapRef;
    }

    // Set Refresh flag.
    public bool Refresh { get; set; }

    // Write fill to file.
    public virtual async Task Write(Stream writer)
    {
        await writer.WriteByteAsync((byte)type); // Type
    }

    // Read fill from file.
    public virtual Task Read(Stream reader)
    {
        return Task.CompletedTask;
    }

    public async Task<SCFill?> ReadFillType(Stream reader)
    {
        // Get current fill type.
        byte b = await reader.ReadByteAsync(); // Type
        type = (FillType)b; // We trust file to have been created correctly...

        // Create new object of current fill type.
        SCFill? fill = null;
        switch (type)
        {
            case FillType.Solid:
                fill = new SCFillSolid();
                break;
            case FillType.Gradient:
                fill = new SCFillGradient();
                break;
            case FillType.Image:
                fill = new SCFillImage();
                break;
        }

        // Read rest of data from fill, regardless of type.
        if (fill != null)
        {
            await fill.Read(reader);
        }

        // Return fill, null if currently no fill.
        return fill;
    }

    // Generic drawing (mainly for compound paths).
    public virtual void Draw(SKCanvas canvas, SKPath clip, SKMatrix matrix,
        Dictionary<string, SKImage>? ImageDict)
    {
        clip.FillType = SKPathFillType.EvenOdd;
        using var paint = GetPaint();
        canvas.DrawPath(clip, paint);
        paint.Shader?.Dispose();
    }

    public virtual SKPath GetPath(SKPath clip)
    {
        return new SKPath();
    }

    // Get current operational paint.
    public virtual SKPaint GetPaint() => new();

    // Set image.
    public virtual void SetImage(string bitmapRef, SKMatrix matrix, SKMatrix uvmatrix)
    {
    }
}

/// <summary>
/// Gradient fill class.
/// </summary>
public class SCFillGradient : SCFill
{
    // Gradient.
    private SKPoint gradientStart = new(0, 0);
    private SKPoint gradientEnd = new(256, 0);
    private List<SKColor> gradientColors = new();
    private SKMatrix matrix = SKMatrix.Identity;

    public SCFillGradient()
    {
        Type = FillType.Gradient;
    }

    public SCFillGradient(SKPoint start, SKPoint end, SKMatrix matrix, List<SKColor> colors) : this()
    {
        Set(start, end, matrix, colors);
    }

    // Properties.
    public SKPoint Start
    {
        get => gradientStart;
        set => gradientStart = value;
    }

    public SKPoint End
    {
        get => gradientEnd;
        set => gradientEnd = value;
    }

    public List<SKColor> GradientColors
    {
        get => gradientColors;
        set => gradientColors = value;
    }

    public override SCFill Clone() => CloneGradient();

    // Clone to another gradient object.
    private SCFillGradient CloneGradient()
    {
        var fill = new SCFillGradient();
        CloneBase(fill);
        fill.gradientColors = new List<SKColor>(gradientColors);
        fill.gradientStart = gradientStart;
        fill.gradientEnd = gradientEnd;
        fill.matrix = matrix;
        return fill;
    }

    // Get current operational gradient paint.
    public override SKPaint GetPaint() => new()
    {
        Shader = GetShader()
    };

    public override void Draw(SKCanvas canvas, SKPath clip, SKMatrix parentmatrix,
        Dictionary<string, SKImage>? imageDict)
    {
        // Combine this fill's matrix with that passed for path.
        SKMatrix matrix = this.matrix.PostConcat(parentmatrix);

        var mid = new SKPoint(clip.Bounds.MidX, clip.Bounds.MidY);
        float rad = (new SKPoint(clip.Bounds.Left, clip.Bounds.Top) - mid).Length;
        var dir = new SKPoint(matrix.Values[0], -matrix.Values[1]);
        float dist = dir.Length;

        dir = new SKPoint(dir.X / dist * rad, dir.Y / dist * rad);
        gradientStart = new SKPoint(mid.X - dir.X, mid.Y - dir.Y);
        gradientEnd = new SKPoint(mid.X + dir.X, mid.Y + dir.Y);

        // Draw using the updated gradient.
        base.Draw(canvas, clip, matrix, imageDict);
    }

    // Set gradient details.
    public void Set(SKPoint start, SKPoint end, SKMatrix matrix, List<SKColor> colors)
    {
        gradientStart = start;
        gradientEnd = end;
        this.matrix = matrix;
        gradientColors = colors;
    }

    public SKColor GetColor(int index)
    {
        return gradientColors[index];
    }

    // Change colour of gradient stop.
    public void ChangeColor(int index, SKColor color)
    {
        if (index >= 0 && index < gradientColors.Count)
        {
            gradientColors[index] = color;
        }
    }

    public SKShader GetShader()
    {
        return SKShader.CreateLinearGradient(gradientStart,
            gradientEnd,
            gradientColors.ToArray(),
            null,
            SKShaderTileMode.Repeat);
    }

    // Read gradient from file.
    public override async Task Read(Stream reader)
    {
        // Start reading data block.
        ptr = await reader.StartBlockRead();

        // Read base class.
        await base.Read(reader);

        // this
        Start = await Start.Read(reader);
        End = await End.Read(reader);
        // Private fields
        int m_count = await reader.GetInt32();
        for (int i = 0; i < m_count; i++)
        {
            gradientColors.Add(await new SKColor().Read(reader)); // gradient colors
        }

        // End with this.
        reader.EndBlock();
    }

    // Write gradient to file.
    public override async Task Write(Stream writer)
    {
        // Write base class: the type, which ReadFillType reads ahead of the block.
        await base.Write(writer);

        // Start writing data block.
        long startpos = await writer.StartBlockWrite();

        // this.
        await Start.Write(writer);
        await End.Write(writer);
        // Private fields
        await writer.WriteInt(gradientColors.Count); // count
        foreach (var color in gradientColors)
        {
            color.Write(writer); // gradient colors
        }

        // End writing data block.
        await writer.EndBlock(startpos);
    }
}
