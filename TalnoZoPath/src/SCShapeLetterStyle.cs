/*
 * Holds the font settings and measured size of a single letter and resolves a SkiaSharp typeface
 * for it through a one-entry cache. Changing Family or FontStyle, directly or through Style,
 * Weight, Width or Slant, marks the cache dirty. Only CacheFontFromManager fills the cache and
 * clears that flag, and GetTypeFace returns the cached typeface only while the cache is clean.
 * Metrics, Dimension, Ascent and Descent are plain stored values that this class never computes.
 */
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.Text.FontManager;

namespace TalnoZo.Path;

public class SCShapeLetterStyle
{
    private string family = "Default";
    private SKFontStyle fontStyle = new();
    private int character;
    private float textScale = 25.4f;
    private float textSize = 72f;
    private bool underline;
    private bool isCacheDirty = true;
    private SKTypeface? cachedTypeface;

    public int Character
    {
        get => character;
        set => character = value;
    }

    public char Char => (char)Character;

    public string Family
    {
        get => family;
        set
        {
            family = value;
            isCacheDirty = true;
        }
    }

    /// <summary>
    /// The text is split on spaces and parsed into FontStyle. A null value leaves the style
    /// unchanged, and the size parsed from the text is discarded.
    /// </summary>
    public string Style
    {
        get => SCPathText.ConvertToS3Style(fontStyle);
        set
        {
            if (value != null)
            {
                int size;
                FontStyle = SCPathText.SetStyleAttributes(value.Split(' '), out size);
            }
        }
    }

    public SKFontStyle FontStyle
    {
        get => fontStyle;
        set
        {
            fontStyle = value;
            isCacheDirty = true;
        }
    }

    /// <summary>
    /// Weight, Width and Slant each rebuild FontStyle while keeping the other two parts, so their
    /// setters also mark the cache dirty.
    /// </summary>
    public int Weight
    {
        get => fontStyle.Weight;
        set => FontStyle = new SKFontStyle(value, fontStyle.Width, fontStyle.Slant);
    }

    public int Width
    {
        get => fontStyle.Width;
        set => FontStyle = new SKFontStyle(fontStyle.Weight, value, fontStyle.Slant);
    }

    public SKFontStyleSlant Slant
    {
        get => fontStyle.Slant;
        set => FontStyle = new SKFontStyle(fontStyle.Weight, fontStyle.Width, value);
    }

    public bool Underline
    {
        get => underline;
        set => underline = value;
    }

    public float TextScale
    {
        get => textScale;
        set => textScale = value;
    }

    public float TextSize
    {
        get => textSize;
        set => textSize = value;
    }

    public bool IsFakeLF { get; set; }

    public SKFontMetrics Metrics { get; set; }

    public SKSize Dimension { get; set; }

    public float Ascent { get; set; }

    public float Descent { get; set; }

    /// <summary>
    /// Returns a new instance on every access, so callers may modify it freely.
    /// </summary>
    public static SCShapeLetterStyle Default => new()
    {
        Family = SKTypeface.Default.FamilyName,
        FontStyle = SKFontStyle.Normal,
        // Scaling of 25.4 mm per inch.
        TextScale = 25.4f,
        // Large size used to position glyphs one EM at a time. 
        TextSize = 72f,
    };

    public SCShapeLetterStyle()
    {
    }

    /// <summary>
    /// A null family or style is passed through as given. A null family makes GetTypeFace return
    /// the default typeface, and a null style keeps the default font style.
    /// </summary>
    public SCShapeLetterStyle(int chr, string? fFamily = null, string? fStyle = null)
    {
        Character = chr;
        Family = fFamily!;
        Style = fStyle!;
    }

    /// <summary>
    /// Also copies the cache state, so the copy shares the same cached typeface object and stays
    /// clean if the source was clean.
    /// </summary>
    public SCShapeLetterStyle(SCShapeLetterStyle letterStyle)
    {
        Character = letterStyle.Character;
        Family = letterStyle.Family;
        FontStyle = letterStyle.FontStyle;
        Underline = letterStyle.Underline;
        TextScale = letterStyle.TextScale;
        TextSize = letterStyle.TextSize;
        IsFakeLF = letterStyle.IsFakeLF;

        // Cached fields
        Metrics = letterStyle.Metrics;
        Dimension = letterStyle.Dimension;
        Ascent = letterStyle.Ascent;
        Descent = letterStyle.Descent;
        isCacheDirty = letterStyle.isCacheDirty;
        cachedTypeface = letterStyle.cachedTypeface;
    }

    /// <summary>
    /// When the cache is dirty or empty, each call does a fresh FromFamilyName lookup, and the
    /// result is not stored.
    /// </summary>
    public SKTypeface GetTypeFace()
    {
        // Return the internal family if there is no external font specified.
        if (Family == null)
        {
            return SKTypeface.Default;
        }

        // Return the cached font to save redoing typeface lookups.
        if (!isCacheDirty && cachedTypeface is not null)
        {
            return cachedTypeface;
        }

        return SKTypeface.FromFamilyName(family, fontStyle);
    }

    // Changes asynchronous font lookups into synchronous ones where possible.
    // Should only be used where the next operation is to immediately create
    // a letter shape from the letter style.
    public async Task CacheFontFromManager(FontManager fm)
    {
        if (Family == null)
        {
            return;
        }

        // A family missing from the manager's cache leaves the flag dirty, so GetTypeFace keeps
        // doing direct lookups.
        if (isCacheDirty && fm.Cache.TryGetValue(Family, out var font))
        {
            cachedTypeface = await font.GetTypeface(fontStyle);
            isCacheDirty = false;
        }
    }
}
