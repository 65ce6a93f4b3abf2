/*
 * Builds letter and text shapes. A letter shape gets its glyph outline at font size 1, plus size
 * metrics scaled by its matrix. A text shape is built from one letter shape per character of its
 * string, and FormatText is then run on it.
 */
using System;
using System.Linq;
using SkiaSharp;
using TalnoZo.Text;

namespace TalnoZo.Path;

public static class SCShapeCreate
{
    /// <summary>
    /// LetterStyle is required. The shape is marked as a letter even when character 0 returns
    /// early, which leaves its path and metrics untouched.
    /// </summary>
    public static void CreateLetterShape(SCShape shape)
    {
        if (shape.LetterStyle == null)
        {
            throw new Exception("Cannot create letter as no letter style is supplied.");
        }

        shape.IsLetterShape = true;
        shape.ShapeType = SCShapeType.Letter;

        // A character of 0 is used for unused characters in a font e.g. cursive letters
        // and certain punctuation sets so we quit if we find one.
        if (shape.LetterStyle.Character == 0)
        {
            return;
        }

        using var textPaint = new SKPaint
        {
            Typeface = shape.LetterStyle.GetTypeFace(),
            TextSize = 1 // This is how we get correct internal scaling (as fallout of poor Skia API design).
        };

        var lstr = Convert.ToChar(shape.LetterStyle.Character).ToString();
        var adv = (!string.IsNullOrEmpty(lstr) ? textPaint.GetGlyphWidths(lstr) : Array.Empty<float>()).ElementAtOrDefault<float>(0);
        // Character 10 gets no outline and a zero advance.
        if (shape.LetterStyle.Character != 10)
        {
            shape.Path = new SCPath(textPaint.GetTextPath(lstr, 0, 0));
        }
        else
        {
            adv = 0.0f;
        }

        // An identity matrix is replaced by a 25.4 scale, and Dimension, Ascent and Descent are
        // all multiplied by the final matrix scale. Example: an advance of 0.5 gives a width of
        // 0.5 × 25.4 = 12.7.
        if (shape.Matrix.IsIdentity)
        {
            shape.Matrix = SKMatrix.CreateScale(25.4f, 25.4f);
        }

        shape.LetterStyle.Metrics = textPaint.FontMetrics;
        shape.LetterStyle.Dimension = new SKSize(adv * shape.Matrix.ScaleX, textPaint.FontSpacing * shape.Matrix.ScaleY);
        shape.LetterStyle.Ascent = textPaint.FontMetrics.Ascent * shape.Matrix.ScaleY;
        shape.LetterStyle.Descent = textPaint.FontMetrics.Descent * shape.Matrix.ScaleY;
    }

    public static SCShape CreateLetterShape(
        int letter,
        SCPaint textPaint,
        SCShapeLetterStyle? letterStyle = null,
        SKMatrix? matrix = null)
    {
        var shape = new SCShape
        {
            Paint = textPaint,
            LetterStyle = letterStyle ?? SCShapeLetterStyle.Default,
            Matrix = matrix ?? SKMatrix.Identity,
        };

        // Overwrites Character on the style object. A letterStyle passed in by the caller is
        // changed and shared with the shape, while Default yields a fresh instance.
        shape.LetterStyle.Character = letter;
        CreateLetterShape(shape);
        return shape;
    }

    public static SCShape CreateTextShape(string text, SCPaint? textPaint = null)
    {
        var shape = new SCShape
        {
            IsTextShape = true,
            TextStyle = new SCShapeTextStyle
            {
                Text = text,
                WrapWidth = 200,
            },
        };

        // One child per UTF-16 code unit of text, all using the same paint.
        for (int i = 0; i < text.Length; i++)
        {
            var letterShape = CreateLetterShape(text[i], textPaint ?? SCShape.DefaultTextPaint);
            shape.AddChild(letterShape);
        }

        shape.FormatText();

        return shape;
    }
}
