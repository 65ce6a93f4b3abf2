using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DraveBex.Studio3;
using SkiaSharp;
using TalnoZo.File.Studio3;
using TalnoZo.Path;
using Xunit;

namespace Geo.Tests
{
    public class Studio3ConverterTests
    {
        static SCShape Rect(SKRect r, SKColor fill) => new SCShape(new SCPath(SCPathCreate.Rect(r)), fill, SKColors.Black, 0.5f);

        static SCShape Design()
        {
            var root = new SCShape();
            var rect = Rect(new SKRect(10, 20, 30, 50), SKColors.Red);
            rect.Name = "rect";
            rect.Matrix = SKMatrix.CreateTranslation(5, 7);
            rect.s3flags = (int)S3_ShapePropertiesFlags.PROPERTIES_FLAG_NO_PRINT;
            root.AddChild(rect);

            var group = new SCShape();
            group.AddChild(Rect(new SKRect(0, 0, 2, 2), SKColors.Green));
            var picture = Rect(new SKRect(3, 3, 4, 9), SKColors.Blue);
            picture.Paint.SetFillImage("tex1", SKMatrix.Identity, SKMatrix.CreateScale(2, 2));
            group.AddChild(picture);
            root.AddChild(group);

            root.AddChild(SCShapeCreate.CreateTextShape("Hi"));

            var round = Rect(new SKRect(0, 0, 10, 5), SKColors.Yellow);
            round.InternalShapeType = (uint)S3_InternalTypes.it_autoRoundRect;
            round.AutoParams = new Dictionary<string, string> { { "subtype", "roundrect" }, { "p1", "0,0" }, { "p2", "10,5" }, { "x", "1" }, { "y", "1" } };
            root.AddChild(round);

            var grow = Rect(new SKRect(40, 40, 60, 45), SKColors.Yellow);
            grow.InternalShapeType = (uint)S3_InternalTypes.it_autoGrow;
            root.AddChild(grow);
            return root;
        }

        static async Task<MemoryStream> Save(SCShape design, Dictionary<string, SKImage> images)
        {
            var ms = new MemoryStream();
            using var thumb = new SKBitmap(20, 30);
            await new S3_StudioFile().WriteToBinaryStream(ms, ConverterSF2SC.ExportStudio3(design, false, SKMatrix.Identity), images, thumb);
            ms.Position = 0;
            return ms;
        }

        // One shape with an effect, written as a Studio3 file, read back and imported.
        static async Task<SCShape> Reread(SKPath path, Dictionary<string, string> effect)
        {
            var root = new SCShape();
            root.AddChild(new SCShape(new SCPath(path), SKColors.Transparent, SKColors.Black, 0.1f) { ShapeEffects = { effect } });
            var file = new S3_StudioFile();
            await file.Open(await Save(root, new Dictionary<string, SKImage>()));
            return ConverterSF2SC.ImportStudio3(file.GetScene(), file.GetTextures()).Single();
        }

        static List<SCLinearContour> Contours(SCShape shape) => new SCPath(shape.GetTransformedPath(SKMatrix.Identity, true)).Flatten().Contours;

        static Dictionary<string, string> Stones => new() { { "Type", "Rhinestones" }, { "rhinestone_radius", "2" }, { "rhinestone_gap", "1" }, { "rhinestone_style", "lfill" } };

        // A polygon read from a file keeps the edge that closes it, and rhinestones fill it as they fill it made in code.
        [Fact]
        public async Task RhinestonesFillAPolygonReadFromAFile()
        {
            var rect = await Reread(SCPathCreate.Rect(new SKRect(0, 0, 100, 50)), Stones);
            Assert.Equal(SCPathCreate.Rect(new SKRect(0, 0, 100, 50)).Points, rect.Path.Path.Points);
            Assert.Equal(210, Contours(rect).Count);
        }

        // Rhinestone rows are cut against the curve of a round outline of four cubics, not its control points:
        // every stone (size 4) has its centre within the radius.
        [Fact]
        public async Task RhinestonesStayInsideACurve()
        {
            var stones = Contours(await Reread(SCPathCreate.RoundRect(new SKRect(-25, -25, 25, 25), 25, 25), Stones));
            Assert.InRange(stones.Count, 70, 80);
            Assert.All(stones, c => Assert.True(new SKPoint(c.Points.Min(p => p.X) + 2, c.Points.Min(p => p.Y) + 2).Length <= 25.01f));
        }

        // Each row of stones is cut against each contour: a 60 x 60 frame with a 20 x 20 hole holds 12 rows of 13, less 3 in 4 of them.
        [Fact]
        public async Task RhinestonesFillAFrame()
        {
            var frame = SCPathCreate.Rect(new SKRect(0, 0, 60, 60));
            frame.AddPath(SCPathCreate.Rect(new SKRect(20, 20, 40, 40)));
            Assert.Equal(144, Contours(await Reread(frame, Stones)).Count);
        }

        // A hatch turned by an angle still covers the whole shape, its corners included.
        [Fact]
        public async Task TurnedHatchCoversTheShape()
        {
            var hatch = await Reread(SCPathCreate.Rect(new SKRect(0, 0, 40, 40)), new() { { "Type", "Hatch" }, { "spacing", "4" }, { "theta", (MathF.PI / 4).ToString() } });
            hatch.Paint.Stroke.StrokeEdge = null;
            var length = Contours(hatch).Sum(c => c.Points.Zip(c.Points.Skip(1)).Sum(s => SKPoint.Distance(s.First, s.Second)));
            Assert.InRange(length, 390, 410); // 40 x 40 at 4 apart
        }

        // A file whose effect has a value left empty opens, and the effect is still drawn.
        [Fact]
        public async Task EffectWithAnEmptyValueOpens()
        {
            var hatch = await Reread(SCPathCreate.Rect(new SKRect(0, 0, 40, 40)), new() { { "Type", "Hatch" }, { "spacing", "4" }, { "offset", "" } });
            Assert.Equal("", hatch.ShapeEffects.Single()["offset"]);
            hatch.Paint.Stroke.StrokeEdge = null;
            Assert.InRange(Contours(hatch).Count, 9, 11);
        }

        // A design exported and written as a Studio3 file is opened and imported back as the same shapes.
        [Fact]
        public async Task DesignSurvivesStudio3File()
        {
            using var bitmap = new SKBitmap(8, 4);
            var file = new S3_StudioFile();
            await file.Open(await Save(Design(), new Dictionary<string, SKImage> { { "tex1", SKImage.FromBitmap(bitmap) } }));
            var shapes = ConverterSF2SC.ImportStudio3(file.GetScene(), file.GetTextures());

            Assert.Equal(new uint[] { 2, 5, 7, 8, 12 }, shapes.Select(s => s.InternalShapeType));
            var rect = shapes[0];
            Assert.Equal(("rect", SKMatrix.CreateTranslation(5, 7), (int)S3_ShapePropertiesFlags.PROPERTIES_FLAG_NO_PRINT), (rect.Name, rect.Matrix, rect.s3flags));
            Assert.Equal(new SKRect(10, 20, 30, 50), rect.Path.Path.Bounds);
            Assert.Equal((SKColors.Red, SKColors.Black, 0.5f), (rect.Paint.FillColor, rect.Paint.StrokeColor, rect.Paint.StrokeWidth));

            Assert.Equal(new[] { new SKRect(0, 0, 2, 2), new SKRect(3, 3, 4, 9) }, shapes[1].Children.Select(c => c.Path.Path.Bounds));
            Assert.Equal(SKColors.Green, shapes[1].Children[0].Paint.FillColor);
            var fill = Assert.IsType<SCFillImage>(shapes[1].Children[1].Paint.Fill);
            Assert.Equal(("tex1", SKMatrix.CreateScale(2, 2)), (fill.BitmapRef, fill.UVMatrix));

            var text = shapes[2];
            Assert.True(text.IsTextShape);
            Assert.Equal("Hi", new string(text.Children.Where(c => c.LetterStyle.Character != 0).Select(c => c.LetterStyle.Char).ToArray()));
            Assert.All(text.Children, c => Assert.Equal(c.LetterStyle.Character > ' ', c.Path.Path.PointCount > 0));

            Assert.Equal("10,5", shapes[3].AutoParams["p2"]);
            Assert.Equal(new SKRect(0, 0, 10, 5), shapes[3].Path.Path.Bounds);
            Assert.Equal(new SKRect(40, 40, 60, 45), shapes[4].Path.Path.Bounds);
            Assert.Equal(new SKSizeI(8, 4), file.GetTextures()["tex1"].Info.Size);
        }

        // On a phone set to a comma-decimal language the numbers in the file are read with a point, so a hatch 2.5 apart
        // is cut 2.5 apart and a round rectangle to 10.5, 5.5 keeps its size.
        [Fact]
        public async Task FileNumbersAreReadWithAPointUnderACommaLocale()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var hatch = await Reread(SCPathCreate.Rect(new SKRect(0, 0, 40, 40)), new() { { "Type", "Hatch" }, { "spacing", "2.5" } });
                hatch.Paint.Stroke.StrokeEdge = null;
                var length = Contours(hatch).Sum(c => c.Points.Zip(c.Points.Skip(1)).Sum(s => SKPoint.Distance(s.First, s.Second)));
                Assert.InRange(length, 620, 660); // 40 x 40 at 2.5 apart

                var root = new SCShape();
                var round = Rect(new SKRect(0, 0, 10.5f, 5.5f), SKColors.Yellow);
                round.InternalShapeType = (uint)S3_InternalTypes.it_autoRoundRect;
                round.AutoParams = new Dictionary<string, string> { { "subtype", "roundrect" }, { "p1", "0,0" }, { "p2", "10.5,5.5" }, { "x", "1" }, { "y", "1" } };
                root.AddChild(round);
                var file = new S3_StudioFile();
                await file.Open(await Save(root, new Dictionary<string, SKImage>()));
                Assert.Equal(new SKRect(0, 0, 10.5f, 5.5f), ConverterSF2SC.ImportStudio3(file.GetScene(), file.GetTextures()).Single().Path.Path.Bounds);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
