using System;
using System.Threading.Tasks;
using SkiaSharp;

namespace TalnoZo.Text.FontManager;

// A font family from one source: "system", "google", or the key of a folder given to FontManager.AddFolder.
public interface IFontFamily
{
    static IFontFamily Default { get; } = new SystemFontFamily(SKTypeface.Default.FamilyName);

    string Name { get; }

    string SourceKey { get; }

    // The family name drawn in its own regular face; null when the face can't be had.
    Lazy<Task<SKBitmap>> Thumbnail { get; }

    Task<SKTypeface> GetTypeface(SKFontStyle style);
}
