/*
 * Tests text shapes and fonts. It builds a text shape from a string, checks where each letter is
 * placed and how touches on the shape turn into caret positions, and caches font families from the
 * system and from an added folder. It also maps style words to font styles and back. The font test
 * runs its steps in order against one FontManager instance, writing a font file into a temporary
 * folder and deleting that folder at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.Path;
using TalnoZo.Text.FontManager;
using Xunit;

namespace Geo.Tests
{
    public class PathTextTests
    {
        // A text shape lays its letter glyphs out left to right, a line feed starts a new line, and the
        // caret sits after the last letter or on the side of the letter that is touched.
        [Fact]
        public void TextLayoutAndCaretHits()
        {
            var text = SCShapeCreate.CreateTextShape("Hi\nA");
            // Child 2 is the line feed, so the letter A that starts the second line is child 3.
            var (h, i, a) = (text.Children[0], text.Children[1], text.Children[3]);
            Assert.All(new[] { h, i, a }, l => Assert.True(l.Path.Count > 0));
            Assert.Equal(0, h.Matrix.TransX);
            Assert.Equal(h.LetterStyle.Dimension.Width, i.Matrix.TransX, 3);
            Assert.Equal(0, a.Matrix.TransX);
            // A goes back to x 0 and drops one letter height below the first line.
            Assert.Equal(h.LetterStyle.Dimension.Height, a.Matrix.TransY, 3);

            var end = SCTextHit.CreateAtEnd(text, SKMatrix.Identity);
            // A sits at x 0, so a caret placed after the last letter has its left edge at A's
            // width.
            Assert.Equal(a.LetterStyle.Dimension.Width, end.Caret.Bounds.Left, 3);
            Assert.Equal("Hi\nA", end.ToString());

            var scene = new SCShape();
            scene.AddChild(text);
            var hBox = SCShape.GetLocalLetterBounds(h);
            // A touch just inside H's right edge lands on its right half, which gives caret index
            // 1 with IsShapeLeft true; a touch just inside the left edge gives index 0 with
            // IsShapeLeft false.
            var hit = scene.TouchText(new SKPoint(hBox.Right - 1, hBox.MidY), SKMatrix.Identity);
            Assert.Same(text, hit.TextShape);
            Assert.Equal(1, hit.Index);
            Assert.True(hit.IsShapeLeft);
            hit = scene.TouchText(new SKPoint(hBox.Left + 1, hBox.MidY), SKMatrix.Identity);
            Assert.Equal(0, hit.Index);
            Assert.False(hit.IsShapeLeft);
            Assert.True(scene.IsTouchingText(new SKPoint(hBox.MidX, hBox.MidY), SKMatrix.Identity));
            // A point far from any letter gives a null hit rather than a hit on the nearest
            // letter.
            Assert.Null(scene.TouchText(new SKPoint(-100, -100), SKMatrix.Identity));
        }

        // The font manager lists system families and the families of an added folder (which win over a
        // system family of the same name); letters recreated through it take the folder's nearest face.
        [Fact]
        public async Task FontManagerFamiliesGiveLetterFaces()
        {
            var fonts = new FontManager();
            await fonts.ResetAndCacheFamilies(false);
            var family = SKTypeface.Default.FamilyName;
            Assert.Equal("system", fonts.Cache[family].SourceKey);
            var thumb = await fonts.Cache[family].Thumbnail.Value;
            // The thumbnail must have drawn something, so at least one pixel has alpha above 128.
            Assert.Contains(thumb.Pixels, p => p.Alpha > 128);

            // The bold face of the default family is copied byte for byte into a new temporary
            // folder, so the folder holds a family with the same name as a system one.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var bold = SKFontManager.Default.MatchFamily(family, SKFontStyle.Bold);
            using (var src = bold.OpenStream(out _))
            using (var dst = File.Create(System.IO.Path.Combine(dir, "bold.ttf")))
            {
                var bytes = new byte[src.Length];
                src.Read(bytes, bytes.Length);
                dst.Write(bytes);
            }
            fonts.AddFolder(dir, "cloud");
            // A folder that does not exist is added as well, and the reload that follows still
            // completes.
            fonts.AddFolder(System.IO.Path.Combine(dir, "missing"), "other");
            await fonts.ResetAndCacheFamilies(false);
            Assert.Equal("cloud", fonts.Cache[family].SourceKey);
            // The folder holds only the bold face, so asking for the normal style returns that
            // bold face as the nearest match.
            Assert.True((await fonts.Cache[family].GetTypeface(SKFontStyle.Normal)).IsBold);

            var text = SCShapeCreate.CreateTextShape("W");
            var regular = text.Children[0].LetterStyle.Dimension.Width;
            await text.RecreateTextAsync("WW", fonts);
            using var paint = new SKPaint { Typeface = bold, TextSize = 1 };
            Assert.Equal(2, text.Children.Count);
            // The expected width is the bold face's advance for W at text size 1, multiplied by
            // 25.4, so it differs from the width measured earlier with the regular face.
            Assert.Equal(paint.MeasureText("W") * 25.4f, text.Children[1].LetterStyle.Dimension.Width, 3);
            Assert.NotEqual(regular, text.Children[1].LetterStyle.Dimension.Width, 3);
            // The temporary folder and the copied font are removed so repeated runs start clean.
            Directory.Delete(dir, true);
        }

        // Studio3 style words map to font styles and back.
        [Fact]
        public void StyleWordsRoundTrip()
        {
            // Splitting on single spaces leaves an empty word between "bold" and "Italic", yet the
            // words still give weight 700, italic slant and size 12, and lowercase "bold" is
            // matched as well.
            var style = SCPathText.SetStyleAttributes("bold  Italic 12".Split(' '), out int size);
            Assert.Equal((700, SKFontStyleSlant.Italic, 12), (style.Weight, style.Slant, size));
            Assert.Equal("Bold Italic", SCPathText.ConvertToS3Style(style));
            Assert.Equal("Regular", SCPathText.ConvertToS3Style(SKFontStyle.Normal));
            // A single empty word leaves the weight at normal.
            Assert.Equal(SKFontStyleWeight.Normal, (SKFontStyleWeight)SCPathText.SetStyleAttributes(new[] { "" }, out _).Weight);
        }
    }
}
