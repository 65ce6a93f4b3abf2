/*
 * Maps Skia font styles to and from space-separated style words. Both directions share the weight
 * and width tables; weight 400 and width 5 have no word and are the defaults, so an upright style
 * with both prints as "Regular". CreateTypeface splits a style string on spaces and asks Skia for
 * the family with the parsed style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace TalnoZo.Path;

// Font style words as Studio3 writes them ("Bold Italic", "Light Condensed", "Regular").
public static class SCPathText
{
    private static readonly Dictionary<string, int> weights = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Thin"] = 100, ["ExtraLight"] = 200, ["Light"] = 300, ["Medium"] = 500,
        ["SemiBold"] = 600, ["Bold"] = 700, ["ExtraBold"] = 800, ["Black"] = 900,
    };

    private static readonly Dictionary<string, int> widths = new(StringComparer.OrdinalIgnoreCase)
    {
        ["UltraCondensed"] = 1, ["ExtraCondensed"] = 2, ["Condensed"] = 3, ["SemiCondensed"] = 4,
        ["SemiExpanded"] = 6, ["Expanded"] = 7, ["ExtraExpanded"] = 8, ["UltraExpanded"] = 9,
    };

    public static string ConvertToS3Style(SKFontStyle style)
    {
        var words = new List<string>();
        // A weight or width not in the tables, such as 450, adds no word; weight 700 with an
        // italic slant gives "Bold Italic".
        words.AddRange(weights.Where(w => w.Value == style.Weight).Select(w => w.Key));
        words.AddRange(widths.Where(w => w.Value == style.Width).Select(w => w.Key));
        if (style.Slant != SKFontStyleSlant.Upright)
            words.Add(style.Slant.ToString());
        return words.Count == 0 ? "Regular" : string.Join(" ", words);
    }

    // Reads style words, case-insensitive; a number gives the size. Unknown words are ignored.
    public static SKFontStyle SetStyleAttributes(string[] words, out int size)
    {
        // Start from the defaults; for repeated words of one kind the last one wins, and a null
        // style string reaches here as one empty word.
        int weight = 400, width = 5;
        var slant = SKFontStyleSlant.Upright;
        size = 0;
        foreach (var word in words.Where(w => !string.IsNullOrWhiteSpace(w)).Select(w => w.Trim()))
        {
            if (weights.TryGetValue(word, out var wt))
                weight = wt;
            else if (widths.TryGetValue(word, out var wd))
                width = wd;
            else if (Enum.TryParse<SKFontStyleSlant>(word, true, out var sl) && !int.TryParse(word, out _))
                slant = sl;
            else if (int.TryParse(word, out var n))
                size = n;
        }
        return new SKFontStyle(weight, width, slant);
    }

    public static SKTypeface CreateTypeface(string family, string style)
    {
        return SKTypeface.FromFamilyName(family, SetStyleAttributes((style ?? "").Split(' '), out _));
    }
}
