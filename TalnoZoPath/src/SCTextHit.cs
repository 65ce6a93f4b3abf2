/*
 * Tracks a caret position inside a text shape whose children are letter shapes. Index is an
 * insertion point among those children. IsShapeLeft chooses whether the caret sits on the right
 * edge of the letter before Index or on the left edge of the letter at Index, and it falls back to
 * the other side when that letter is absent. UpdateTextBounds and UpdateCaret refresh the cached
 * bounds and caret path and need TextShape to be set; CreateAtEnd calls them in that order.
 */
using System.Linq;
using System.Text;
using SkiaSharp;

namespace TalnoZo.Path;

public class SCTextHit
{
    public SCShape? TextShape { get; set; }

    // Set when the caret is updated.
    public SCShape? LetterShape { get; set; }

    // Cached bounds.
    public SKRect LocalTextBB { get; set; }
    public SKRect LocalLetterBB { get; set; }

    // Caret (cursor) in text that is transformed to match style.
    public SKPath? Caret { get; set; }

    public int Index { get; set; }

    public bool IsShapeLeft { get; set; }

    public SKMatrix Matrix { get; set; }

    /// <summary>
    /// Joins every child's character, including hidden or deleted children; a child with no letter
    /// style adds nothing.
    /// </summary>
    public override string ToString()
    {
        if (TextShape is null || !TextShape.NotDeletedAndVisible)
        {
            return string.Empty;
        }

        var chars = new StringBuilder();

        for (int i = 0; i < TextShape.Children.Count; i++)
        {
            chars.Append(TextShape.Children[i].LetterStyle?.Char);
        }

        return chars.ToString();
    }

    /// <summary>
    /// Counts the visible children before Index. Example: Index 3 with child 1 hidden gives 2. An
    /// out-of-range Index, or a hidden or deleted text shape, returns Index unchanged.
    /// </summary>
    public int GetVisibleIndex()
    {
        if (TextShape is null ||
            !TextShape.NotDeletedAndVisible ||
            Index < 0 ||
            Index >= TextShape.Children.Count)
        {
            return Index;
        }

        int visIndex = 0;

        for (int i = Index - 1; i >= 0; i--)
        {
            var shape = TextShape.Children[i];
            if (shape != null && shape.NotDeletedAndVisible)
            {
                visIndex++;
            }
        }

        return visIndex;
    }

    public void UpdateTextBounds(SKMatrix parentMatrix)
    {
        if (!TextShape!.NotDeletedAndVisible)
        {
            // Deleted or not visible so no caret size.
            return;
        }

        LocalTextBB = SCShape.GetLocalTextBounds(TextShape);
    }

    public void UpdateCaret(SKMatrix parentMatrix)
    {
        if (!TextShape!.NotDeletedAndVisible)
        {
            // Deleted or not visible so no caret size.
            return;
        }

        // Move caret into parent space.
        var matrix = parentMatrix.PostConcat(TextShape.Matrix);

        // The caret and the letter bounds are both mapped through parentMatrix post-concatenated
        // with the text shape's matrix, so LocalLetterBB is in that combined space.
        if (IsShapeLeft)
        {
            // ElementAtOrDefault returns null when Index - 1 is -1 or past the end, and that null
            // is what triggers the fallback to the letter at Index.
            var shape = TextShape.Children.ElementAtOrDefault(Index - 1);
            if (shape != null)
            {
                var letterBounds = SCShape.GetLocalLetterBounds(shape);
                var start = new SKPoint(letterBounds.Right, letterBounds.Top);
                var end = new SKPoint(letterBounds.Right, letterBounds.Bottom);
                LetterShape = shape;
                var caretMatrix = parentMatrix.PostConcat(TextShape.Matrix);
                LocalLetterBB = caretMatrix.MapRect(letterBounds);
                Caret = SCPathCreate.Line(start, end, matrix);
            }
            else
            {
                shape = TextShape.Children.ElementAtOrDefault(Index)!;
                if (shape != null)
                {
                    var letterBounds = SCShape.GetLocalLetterBounds(shape);
                    var start = new SKPoint(letterBounds.Left, letterBounds.Top);
                    var end = new SKPoint(letterBounds.Left, letterBounds.Bottom);
                    LetterShape = shape;
                    var caretMatrix = parentMatrix.PostConcat(TextShape.Matrix);
                    LocalLetterBB = caretMatrix.MapRect(letterBounds);
                    Caret = SCPathCreate.Line(start, end, matrix);
                }
                else
                {
                    // With no letter on either side, Caret is cleared, but LetterShape and
                    // LocalLetterBB keep their previous values.
                    Caret = default;
                }
            }
        }
        else
        {
            var shape = TextShape.Children.ElementAtOrDefault(Index)!;
            if (shape != null)
            {
                var letterBounds = SCShape.GetLocalLetterBounds(shape);
                var start = new SKPoint(letterBounds.Left, letterBounds.Top);
                var end = new SKPoint(letterBounds.Left, letterBounds.Bottom);
                LetterShape = shape;
                var caretMatrix = parentMatrix.PostConcat(TextShape.Matrix);
                LocalLetterBB = caretMatrix.MapRect(letterBounds);
                Caret = SCPathCreate.Line(start, end, matrix);
            }
            else
            {
                shape = TextShape.Children.ElementAtOrDefault(Index - 1)!;
                if (shape != null)
                {
                    var letterBounds = SCShape.GetLocalLetterBounds(shape);
                    var start = new SKPoint(letterBounds.Right, letterBounds.Top);
                    var end = new SKPoint(letterBounds.Right, letterBounds.Bottom);
                    LetterShape = shape;
                    var caretMatrix = parentMatrix.PostConcat(TextShape.Matrix);
                    LocalLetterBB = caretMatrix.MapRect(letterBounds);
                    Caret = SCPathCreate.Line(start, end, matrix);
                }
                else
                {
                    Caret = default;
                }
            }
        }
    }

    /// <summary>
    /// Index is set to the text length, which equals the child count when the shape came from
    /// CreateTextShape. With IsShapeLeft false there is no letter at Index, so the caret falls back
    /// to the right edge of the last letter.
    /// </summary>
    public static SCTextHit CreateAtEnd(SCShape textShape, SKMatrix parentMatrix)
    {
        var hit = new SCTextHit
        {
            TextShape = textShape,
            Index = textShape.TextStyle?.Text?.Length ?? 0,
        };

        // Bounds are refreshed before the caret, the same order a caller building a hit by hand
        // should follow.
        hit.UpdateTextBounds(parentMatrix);
        hit.UpdateCaret(parentMatrix);
        return hit;
    }
}
