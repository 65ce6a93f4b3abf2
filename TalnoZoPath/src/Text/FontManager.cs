/*
 * Collects font families from folders registered by key, from the system font manager and, if
 * asked, from the Google Fonts web catalogue, then keys them by name in a case-insensitive Cache.
 * AddFolder has to be called before ResetAndCacheFamilies for that folder to be read. Each family
 * type resolves a style to a face its own way: system families ask SkiaSharp, folder families load
 * their files once and pick the nearest style, and Google families download a variant on first use
 * and keep it. FontFamilyBase draws a thumbnail of the family name with the Normal face, but only
 * when it is first asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;

namespace TalnoZo.Text.FontManager;

// Registry of the font families the app offers: system fonts, font files in folders added by key, and
// optionally the Google Fonts catalogue (skipped without a network).
public class FontManager
{
    private const string GoogleFontsUrl = "https://www.googleapis.com/webfonts/v1/webfonts?key=YOUR_API_KEY";

    /// <summary>
    /// Maps a source key to its directory; calling AddFolder again with the same key replaces the
    /// directory.
    /// </summary>
    private readonly Dictionary<string, string> folders = new();

    public Dictionary<string, IFontFamily> Cache { get; } = new(StringComparer.OrdinalIgnoreCase);

    public void AddFolder(string dir, string key)
    {
        folders[key] = dir;
    }

    // Rebuilds Cache. A family name keeps its first source: the folders, then the system, then Google.
    public async Task ResetAndCacheFamilies(bool useGoogleFonts)
    {
        var families = new List<IFontFamily>();
        foreach (var (key, dir) in folders)
            families.AddRange(await Task.Run(() => ReadFolder(dir, key)));
        families.AddRange(SKFontManager.Default.FontFamilies.Select(name => new SystemFontFamily(name)));
        if (useGoogleFonts)
            families.AddRange(await ReadGoogleFonts());

        // All sources are read before the lock, so Cache is locked only while it is cleared and
        // refilled.
        lock (Cache)
        {
            Cache.Clear();
            // TryAdd keeps the first family of each name, ignoring case, so a folder family
            // "Arial" hides a system family "arial".
            foreach (var family in families)
                Cache.TryAdd(family.Name, family);
        }
    }

    private static IEnumerable<IFontFamily> ReadFolder(string dir, string key)
    {
        if (!Directory.Exists(dir))
            return Enumerable.Empty<IFontFamily>();

        var files = new List<(string family, string file)>();
        foreach (var file in Directory.EnumerateFiles(dir))
        {
            var ext = System.IO.Path.GetExtension(file).ToLowerInvariant();
            if (ext != ".ttf" && ext != ".otf")
                continue;
            // The typeface is used only to read its family name and is disposed here;
            // FileFontFamily loads the files again when a face is needed.
            using var typeface = SKTypeface.FromFile(file);
            if (typeface != null)
                files.Add((typeface.FamilyName, file));
        }
        // Files that report the same family name become one family, e.g. two files both reporting
        // "Foo" give one FileFontFamily holding both paths.
        return files.GroupBy(f => f.family).Select(g => new FileFontFamily(g.Key, key, g.Select(f => f.file).ToList()));
    }

    private static async Task<IEnumerable<IFontFamily>> ReadGoogleFonts()
    {
        var families = new List<IFontFamily>();
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
            using var doc = JsonDocument.Parse(await client.GetStringAsync(GoogleFontsUrl));
            // If a property is missing the exception is caught, but families added before that
            // item stay in the result.
            foreach (var item in doc.RootElement.GetProperty("items").EnumerateArray())
            {
                var files = item.GetProperty("files").EnumerateObject().ToDictionary(f => f.Name, f => f.Value.GetString());
                families.Add(new GoogleFontFamily(item.GetProperty("family").GetString(), files));
            }
        }
        catch (Exception)
        {
            // No network or no catalogue: the Google families are left out.
        }
        return families;
    }
}

public abstract class FontFamilyBase : IFontFamily
{
    protected FontFamilyBase(string name, string sourceKey)
    {
        Name = name;
        SourceKey = sourceKey;
        // Lazy runs DrawThumbnail at most once, on the first read of Value.
        Thumbnail = new Lazy<Task<SKBitmap>>(() => Task.Run(DrawThumbnail));
    }

    public string Name { get; }

    public string SourceKey { get; }

    public Lazy<Task<SKBitmap>> Thumbnail { get; }

    public abstract Task<SKTypeface> GetTypeface(SKFontStyle style);

    private async Task<SKBitmap> DrawThumbnail()
    {
        var typeface = await GetTypeface(SKFontStyle.Normal);
        if (typeface == null)
            return null;

        using var paint = new SKPaint { Typeface = typeface, TextSize = 32, IsAntialias = true, Color = SKColors.Black };
        // Width is the measured text rounded up plus 8 pixels, leaving 4 on each side; the height
        // is fixed at 48.
        var bitmap = new SKBitmap((int)Math.Ceiling(paint.MeasureText(Name)) + 8, 48);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Transparent);
        // Ascent is negative, so this centres the glyph box on y 24: with ascent -30 and descent 8
        // the baseline falls at 24 + 11 = 35.
        canvas.DrawText(Name, 4, 24 - (paint.FontMetrics.Ascent + paint.FontMetrics.Descent) / 2, paint);
        return bitmap;
    }

    // Distance between two styles, for picking the nearest face of a family.
    protected static int StyleDistance(SKFontStyle a, SKFontStyle b) =>
        Math.Abs(a.Weight - b.Weight) + 100 * Math.Abs(a.Width - b.Width) + (a.Slant == b.Slant ? 0 : 1000);
}

public class SystemFontFamily : FontFamilyBase
{
    public SystemFontFamily(string name) : base(name, "system")
    {
    }

    public override Task<SKTypeface> GetTypeface(SKFontStyle style) =>
        Task.FromResult(SKFontManager.Default.MatchFamily(Name, style) ?? SKTypeface.FromFamilyName(Name, style));
}

// A family made of font files in a folder.
public class FileFontFamily : FontFamilyBase
{
    private readonly List<string> files;
    private List<SKTypeface> faces;

    public FileFontFamily(string name, string sourceKey, List<string> files) : base(name, sourceKey)
    {
        this.files = files;
    }

    public override Task<SKTypeface> GetTypeface(SKFontStyle style)
    {
        // Locking on files means concurrent first calls load the faces only once.
        lock (files)
            faces ??= files.Select(SKTypeface.FromFile).Where(t => t != null).ToList();
        // Weight counts 1 per unit, width 100 per step and a slant mismatch 1000. For a 700
        // upright request, a 400 upright face (300) beats a 700 italic one (1000). With no faces
        // the result is null.
        return Task.FromResult(faces.OrderBy(t => StyleDistance(t.FontStyle, style)).FirstOrDefault());
    }
}

// A Google Fonts family: variant name ("regular", "700italic" ...) to file address; faces are fetched on use.
public class GoogleFontFamily : FontFamilyBase
{
    private readonly Dictionary<string, string> files;
    private readonly Dictionary<string, SKTypeface> faces = new();

    public GoogleFontFamily(string name, Dictionary<string, string> files) : base(name, "google")
    {
        this.files = files;
    }

    public override async Task<SKTypeface> GetTypeface(SKFontStyle style)
    {
        var italic = style.Slant != SKFontStyleSlant.Upright ? "italic" : "";
        // Weight 400 upright gives "regular", 400 italic gives "italic", and 700 italic gives
        // "700italic".
        var variant = style.Weight == 400 ? (italic == "" ? "regular" : italic) : style.Weight + italic;
        // Falls back to "regular", then to any key; an empty map gives null.
        if (!files.ContainsKey(variant))
            variant = files.ContainsKey("regular") ? "regular" : files.Keys.FirstOrDefault();
        if (variant == null)
            return null;

        lock (faces)
        {
            if (faces.TryGetValue(variant, out var face))
                return face;
        }
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
            // The downloaded bytes are wrapped in a MemoryStream for SKTypeface.FromStream.
            var face = SKTypeface.FromStream(new MemoryStream(await client.GetByteArrayAsync(files[variant])));
            lock (faces)
                faces[variant] = face;
            return face;
        }
        catch (Exception)
        {
            // Nothing is stored in faces on failure, so the next call tries the download again.
            return null;
        }
    }
}
