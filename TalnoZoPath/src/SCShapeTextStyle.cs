/*
 * Stores the settings a text shape uses for wrapping, placement, colours and spacing; it does no
 * layout itself. Text size and vertical spacing default to 1, justification defaults to Left, and
 * wrapping is off.
 */
using SkiaSharp;

namespace TalnoZo.Path;

public class SCShapeTextStyle
{
    private float wrapWidth;
    private float wrapHeight;
    private SKPoint origin;
    private SKColor backColour;
    private SKColor borderColour;
    private float textsize = 1f;
    private float vspacing = 1f;
    private string justify = "Left";

    public SCShapeTextStyle()
    {
    }

    /// <summary>
    /// Builds the typeface from family with an empty style string, and builds a new paint with the
    /// given fill colour, stroke colour and stroke width. Text and the wrap sizes keep their
    /// defaults.
    /// </summary>
    public SCShapeTextStyle(string family, SKColor fillColor, SKColor strokeColor, float strokeWidth, float textSize)
    {
        Typeface = SCPathText.CreateTypeface(family, "");
        Paint = new SCPaint();
        Paint.FillColor = fillColor;
        Paint.StrokeColor = strokeColor;
        Paint.StrokeWidth = strokeWidth;
        textsize = textSize;
    }

    public string? Text { get; set; }

    public float WrapWidth
    {
        get => wrapWidth;
        set => wrapWidth = value;
    }

    public float WrapHeight
    {
        get => wrapHeight;
        set => wrapHeight = value;
    }

    public SKTypeface? Typeface { get; set; }

    public SCPaint? Paint { get; set; }

    public float TextSize
    {
        get => textsize;
        set => textsize = value;
    }

    public float VSpacing
    {
        get => vspacing;
        set => vspacing = value;
    }

    /// <summary>
    /// The setter accepts null and stores it, so the getter can return null.
    /// </summary>
    public string? Justify
    {
        get => justify;
        set => justify = value!;
    }

    public SKPoint Origin
    {
        get => origin;
        set => origin = value;
    }

    public SKColor BackColour
    {
        get => backColour;
        set => backColour = value;
    }

    public SKColor BorderColour
    {
        get => borderColour;
        set => borderColour = value;
    }

    public bool Reverse { get; set; }

    public bool Wrap { get; set; } = false;
}
