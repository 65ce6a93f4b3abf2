/*
 * Tests the S3 file model end to end. Scenes of S3 shapes are written into memory streams with
 * WriteToBinaryStream, reopened with Open, and compared by type, path, properties and textures.
 * Other tests cover byte-for-byte resaving, empty scenes, merging a second file through an offset
 * argument, hand-built version 4 and tiled picture streams, the font match table, refusal of
 * foreign streams, and short path attachment blocks. The helpers Shape, Rect, Scene, Write and
 * Image build the inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DraveBex.Studio3;
using SkiaSharp;
using TalnoZo.File;
using Xunit;

// The block codec (005) keeps one static block stack for every stream, so tests that read or write blocks must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Geo.Tests
{
    public class Studio3FileTests
    {
        /// <summary>
        /// Creates a shape whose internal shape comes from GetInstance for the given type, always
        /// with a translation of 5, 7. A path is set only when one is passed, so groups, letters,
        /// text and auto shapes start without one.
        /// </summary>
        static S3_Shape Shape(S3_InternalTypes type, SKPath path = null, S3_ShapeType shapeType = S3_ShapeType.vector)
        {
            var shape = new S3_Shape { InternalShape = new S3_InternalShape().GetInstance(type), InternalShapeType = type, ShapeType = shapeType, Matrix = SKMatrix.CreateTranslation(5, 7) };
            if (path != null)
                shape.InternalShape.SetBezierPath(path);
            return shape;
        }

        static SKPath Rect(float l, float t, float r, float b) { var p = new SKPath(); p.AddRect(new SKRect(l, t, r, b)); return p; }

        /// <summary>
        /// Builds five shapes in the order rect, group, text, round rectangle, freehand;
        /// WrittenSceneReadsBack indexes the read shapes by this order.
        /// </summary>
        static S3_ShapeA Scene()
        {
            var group = Shape(S3_InternalTypes.it_group);
            ((S3_InternalShapeGroup)group.InternalShape).Group = new S3_ShapeA { Shapes = { Shape(S3_InternalTypes.it_polygonGeneral, Rect(0, 0, 2, 2)), Shape(S3_InternalTypes.it_polygonLine, Rect(3, 3, 4, 9)) } };

            // The letter carries the character A, a family at size 12, and its own 1 by 2 BezPath.
            var letter = Shape(S3_InternalTypes.it_letter, null, S3_ShapeType.letter);
            ((S3_InternalShapePolyLetter)letter.InternalShape).Character = 'A';
            letter.InternalShape.ShapeProperties.ShapePropertiesLetter = new S3_ShapePropertiesLetter { Family = "DejaVu Sans", TextSize = 12 };
            letter.BezPath = Rect(0, 0, 1, 2);
            var text = Shape(S3_InternalTypes.it_text, null, S3_ShapeType.text);
            ((S3_InternalShapeText)text.InternalShape).Group = new S3_ShapeA { Shapes = { letter } };
            text.InternalShape.ShapeProperties.ShapePropertiesText = new S3_ShapePropertiesText();

            // The round rectangle has no path of its own, only the auto parameters from p1 to p2.
            var round = Shape(S3_InternalTypes.it_autoRoundRect);
            ((S3_InternalShapeAutoRoundRect)round.InternalShape).AutoParams = new Dictionary<string, string> { { "subtype", "roundrect" }, { "p1", "0,0" }, { "p2", "10,5" } };

            var curve = new SKPath();
            curve.MoveTo(0, 0);
            // The cubic peaks halfway at 0.375 × 5 + 0.375 × 5 = 3.75, and the quad that follows
            // dips halfway to 0.5 × -3 = -1.5; these are the tight bounds checked after reading.
            curve.CubicTo(1, 5, 4, 5, 5, 0);
            curve.QuadTo(6, -3, 10, 0);
            var rect = Shape(S3_InternalTypes.it_polygonRect, Rect(10, 20, 30, 50));
            rect.Name = "rect";
            // The rect carries every optional property at once: a two-colour gradient fill with
            // filltype 2, a 2, 1 dash, layer Cut, filter parameters, mask type 4 with a pattern,
            // and a hatch effect.
            rect.InternalShape.ShapeProperties = new S3_ShapeProperties(new S3_ShapePropertiesProps
            {
                filltype = 2, fillType = new S3_GradientColourA(new List<SKColor> { SKColors.Red, SKColors.Blue }),
                dash = new S3_DashStyle(new[] { 2f, 1f }, 0), layer = "Cut", filter_param = new[] { 1f, 2f }, masktype = 4, mask = new S3_Pattern(),
                effects = new S3_ShapePropertiesEffectsA(new List<Dictionary<string, string>> { new() { { "Type", "Hatch" }, { "spacing", "2" } } }),
            });
            // The freehand shape gets the curve both as its internal path and as its BezPath.
            var free = Shape(S3_InternalTypes.it_polygonFreehand, curve);
            free.BezPath = curve;
            return new S3_ShapeA { Shapes = { rect, group, text, round, free } };
        }

        /// <summary>
        /// Writes the shapes with a 20 by 30 thumbnail and rewinds the stream to 0, so callers can
        /// open it directly.
        /// </summary>
        static async Task<MemoryStream> Write(S3_ShapeA shapes, Dictionary<string, SKImage> images)
        {
            var ms = new MemoryStream();
            using var thumb = new SKBitmap(20, 30);
            await new S3_StudioFile().WriteToBinaryStream(ms, shapes, images, thumb);
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Returns a solid blue image of the given size, used as a texture.
        /// </summary>
        static SKImage Image(int w, int h) { using var b = new SKBitmap(w, h); b.Erase(SKColors.Blue); return SKImage.FromBitmap(b); }

        // In the S3 model: shapes written as a v5 file read back with their types, curves, children, letters, params, fills, dashes and effects.
        [Fact]
        public async Task WrittenSceneReadsBack()
        {
            var written = Scene();
            var ms = await Write(written, new Dictionary<string, SKImage>());
            var file = new S3_StudioFile();
            // The same stream is first checked as a Studio file and then opened.
            Assert.True(await file.IsStudioFile(ms));
            await file.Open(ms);
            Assert.Equal(S3_StudioFile.studioFileError.OK, file.FileError);
            var read = file.GetScene();

            Assert.Equal(written.Shapes.Select(s => s.InternalShapeType), read.Shapes.Select(s => s.InternalShapeType));
            Assert.Equal("rect", read.Shapes[0].Name);
            var props = read.Shapes[0].GetShapeProperties();
            Assert.Equal(new[] { SKColors.Red, SKColors.Blue }, ((S3_GradientColourA)props.FillType).GradientColours.Select(c => c.colour.AsSKColor()));
            Assert.Equal(new[] { 2f, 1f }, props.DashStyle.dashes);
            Assert.Equal(("Cut", "Hatch", "2"), (props.Layer, props.ShapePropertyEffects[0]["Type"], props.ShapePropertyEffects[0]["spacing"]));
            Assert.Equal(SKMatrix.CreateTranslation(5, 7), read.Shapes[0].Matrix);
            // Only the first four shapes are compared point by point; the freehand shape is
            // checked by its tight bounds below.
            for (int i = 0; i < 4; i++)
                Assert.Equal(written.Shapes[i].GetSKPath().Points, read.Shapes[i].GetSKPath().Points);
            var children = ((S3_InternalShapeGroup)read.Shapes[1].InternalShape).Group.Shapes;
            Assert.Equal(new[] { new SKRect(0, 0, 2, 2), new SKRect(3, 3, 4, 9) }, children.Select(c => c.GetSKPath().Bounds));
            var tight = read.Shapes[4].GetSKPath().TightBounds;
            // Rounding to three decimals absorbs float error in the curve extrema 3.75 and -1.5.
            Assert.Equal(new[] { 0, -1.5f, 10, 3.75f }, new[] { tight.Left, tight.Top, tight.Right, tight.Bottom }.Select(v => MathF.Round(v, 3)));

            var letter = ((S3_InternalShapeText)read.Shapes[2].InternalShape).Group.Shapes.Single();
            Assert.Equal('A', ((S3_InternalShapePolyLetter)letter.InternalShape).Character);
            Assert.Equal("DejaVu Sans", letter.GetShapeProperties().ShapePropertiesLetter.Family);
            Assert.Equal(new SKRect(0, 0, 1, 2), letter.GetSKPath().Bounds);
            Assert.Equal("10,5", ((S3_InternalShapeAutoRoundRect)read.Shapes[3].InternalShape).AutoParams["p2"]);

            // A copy of a shape is edited apart from it.
            var bounds = read.Shapes[0].Bounds;
            // The copy constructor takes the read rect; its name, bounds, storage and path are
            // then changed on the copy alone.
            var copy = new S3_Shape(read.Shapes[0]) { Name = "copy", Bounds = new SKRect(1, 1, 2, 2) };
            copy.Storage["k"] = "v";
            copy.InternalShape.SetBezierPath(Rect(0, 0, 1, 1));
            Assert.Equal(("rect", bounds, false), (read.Shapes[0].Name, read.Shapes[0].Bounds, read.Shapes[0].Storage.ContainsKey("k")));
            Assert.Equal(new SKRect(10, 20, 30, 50), read.Shapes[0].GetSKPath().Bounds);
        }

        // An opened file saved again gives the same bytes, and the settings set on it are kept.
        [Fact]
        public async Task ReopenedFileSavesSameBytesAndKeepsSettings()
        {
            var first = await Write(Scene(), new Dictionary<string, SKImage> { { "tex1", Image(8, 4) } });
            var file = new S3_StudioFile();
            await file.Open(first);
            var again = new MemoryStream();
            using var thumb = new SKBitmap(20, 30);
            await file.WriteToBinaryStream(again, file.GetScene(), file.GetTextures(), thumb);
            // Saving the opened scene and textures again must reproduce the first file exactly.
            Assert.Equal(first.ToArray(), again.ToArray());

            // Tray, media size and mat size are set after opening and must survive another save
            // and open.
            file.TrayID = "tray2";
            file.MediaSize = "300,400";
            file.MatSize = "305,610";
            var saved = new MemoryStream();
            await file.WriteToBinaryStream(saved, file.GetScene(), file.GetTextures(), thumb);
            saved.Position = 0;
            var reread = new S3_StudioFile();
            await reread.Open(saved);
            Assert.Equal(("tray2", "300,400", "305,610"), (reread.TrayID, reread.MediaSize, reread.MatSize));
        }

        // An empty design saves and reopens empty; the scene block keeps the nesting after the empty shape list and the print bleed written after its optional parts.
        [Fact]
        public async Task EmptySceneAndPrintBleedReadBack()
        {
            var file = new S3_StudioFile();
            var written = await Write(new S3_ShapeA(), new Dictionary<string, SKImage>());
            await file.Open(written);
            Assert.Equal(S3_StudioFile.studioFileError.OK, file.FileError);
            Assert.Equal(0, file.GetScene().Count);
            // With no textures written, GetTextures gives null rather than an empty dictionary.
            Assert.Null(file.GetTextures());

            // Its scene, lacking the optional parts, goes through the fast file and back.
            var fast = new MemoryStream();
            await file.FastWrite(fast);
            fast.Position = 0;
            // FastRead must consume exactly what FastWrite produced, ending at the stream's
            // length.
            await file.FastRead(fast, written);
            Assert.Equal(fast.Length, fast.Position);

            // Shapes merged into a scene read without any are kept.
            var noShapes = new S3_Scene();
            Assert.False(noShapes.ContainsObjects());
            // Merging a scene that holds one shape into an empty scene makes the empty one report
            // objects.
            noShapes.Merge(new S3_Scene(new S3_SceneProps { shapes = new S3_ShapeA { Shapes = { new S3_Shape() } } }));
            Assert.True(noShapes.ContainsObjects());

            var ms = new MemoryStream();
            // A scene is written directly with an empty shape list, a nesting part and a print
            // bleed, then read as version 5.
            await new S3_Scene(new S3_SceneProps { print_bleed = 2.5f, shapes = new S3_ShapeA(), nesting = new S3_SceneNesting() }).Write(ms);
            ms.Position = 0;
            var read = (await new S3_Scene().Read(ms, 5)).props;
            Assert.Equal((0, true, 2.5f), (read.shapes.Count, read.has_nesting, read.print_bleed));
        }

        // A second file opened with an offset is merged into the one loaded: shapes and textures of both.
        [Fact]
        public async Task SecondFileMergesIntoLoadedOne()
        {
            var file = new S3_StudioFile();
            await file.Open(await Write(Scene(), new Dictionary<string, SKImage> { { "tex1", Image(8, 4) } }));
            var second = new S3_ShapeA { Shapes = { Shape(S3_InternalTypes.it_polygonRect, Rect(100, 100, 120, 130)) } };
            // The second argument 1 makes Open merge into the loaded scene, so 5 + 1 gives 6
            // shapes, with the new one at index 5.
            await file.Open(await Write(second, new Dictionary<string, SKImage> { { "tex2", Image(2, 2) } }), 1);

            Assert.Equal(S3_StudioFile.studioFileError.OK, file.FileError);
            Assert.Equal(6, file.GetScene().Count);
            Assert.Equal(new SKRect(100, 100, 120, 130), file.GetScene().Shapes[5].GetSKPath().Bounds);
            Assert.Equal(new[] { "tex1", "tex2" }, file.GetTextures().Keys.OrderBy(k => k));
        }

        // A shape with no internal shape, and a group with no shapes in it, save and read back.
        [Fact]
        public async Task ShapesWithNothingInsideSaveAndReadBack()
        {
            var file = new S3_StudioFile();
            await file.Open(await Write(new S3_ShapeA { Shapes = { new S3_Shape { Matrix = SKMatrix.CreateTranslation(5, 7) }, Shape(S3_InternalTypes.it_group) } }, new Dictionary<string, SKImage>()));
            Assert.Equal(S3_StudioFile.studioFileError.OK, file.FileError);
            Assert.Null(file.GetScene().Shapes[0].InternalShape);
            Assert.Null(((S3_InternalShapeGroup)file.GetScene().Shapes[1].InternalShape).Group);
        }

        // A second file of version 4 opened with an offset is merged into the one loaded: shapes and textures of both.
        [Fact]
        public async Task Version4FileMergesIntoLoadedOne()
        {
            var file = new S3_StudioFile();
            await file.Open(await Write(Scene(), new Dictionary<string, SKImage> { { "tex1", Image(8, 4) } }));
            var v4 = new MemoryStream();
            // A version 4 stream is built by hand: header, a flag, the scene, a flag, then the
            // textures section.
            await v4.WriteString("silhouette04;");
            await v4.S3Bool(true);
            await new S3_Scene(new S3_SceneProps { shapes = new S3_ShapeA { Shapes = { Shape(S3_InternalTypes.it_polygonRect, Rect(100, 100, 120, 130)) } } }).Write(v4);
            await v4.S3Bool(true);
            long texturesAt = v4.Position;
            // Two ints are written as placeholders at texturesAt, ahead of one picture block
            // holding a name, a 2 by 2 size, a zero byte, the PNG length and the PNG bytes.
            await v4.WriteInt(0);
            await v4.WriteInt(0);
            await v4.S3Bool(true);
            var pic = await v4.StartBlockWrite();
            await v4.S3String("tex2");
            await v4.WriteInt(2);
            await v4.WriteInt(2);
            var png = Image(2, 2).Encode().ToArray();
            await v4.WriteByteAsync(0);
            await v4.WriteInt(png.Length);
            await v4.WriteBytesAsync(png);
            await v4.EndBlock(pic);
            v4.Position = texturesAt;
            // The first placeholder is overwritten with the negated length from texturesAt to the
            // end of the stream.
            await v4.WriteInt(-(int)(v4.Length - texturesAt));
            // The textures save as they were read.
            v4.Position = texturesAt;
            var textures = new MemoryStream();
            // Reading the textures from texturesAt and writing them again must yield the tail of
            // the stream unchanged.
            await (await new S3_TexturePicA().Read(v4)).Write(textures);
            Assert.Equal(v4.ToArray()[(int)texturesAt..], textures.ToArray());
            v4.Position = 0;
            await file.Open(v4, 1);

            Assert.Equal(S3_StudioFile.studioFileError.OK, file.FileError);
            Assert.Equal(6, file.GetScene().Count);
            Assert.Equal(new SKRect(100, 100, 120, 130), file.GetScene().Shapes[5].GetSKPath().Bounds);
            Assert.Equal(new[] { "tex1", "tex2" }, file.GetTextures().Keys.OrderBy(k => k));
        }

        // A tiled picture holding a version of one tile saves the same bytes it was read from.
        [Fact]
        public async Task TiledPictureWithVersionSavesAsRead()
        {
            var ms = new MemoryStream();
            using var bitmap = new SKBitmap(2, 2);
            // A 2 by 2 tiled picture is written first. Its last eight bytes are then overwritten
            // with 1, and a version block is appended holding two zeros and one tile block (three
            // values, a flag, a format string, sizes 4 and 4, and four pixel bytes).
            await new S3_TiledPicture("pic", bitmap).Write(ms);
            ms.Position = ms.Length - 8;
            await ms.WriteULong(1);
            var version = await ms.StartBlockWrite64();
            await ms.WriteULong(0);
            await ms.WriteULong(0);
            var tile = await ms.StartBlockWrite64();
            foreach (ulong v in new ulong[] { 1, 2, 3 })
                await ms.WriteULong(v);
            await ms.S3Bool(true);
            await ms.S3String64("rgba");
            await ms.WriteULong(4);
            await ms.WriteULong(4);
            await ms.WriteBytesAsync(new byte[] { 200, 1, 2, 255 });
            await ms.EndBlock64(tile);
            await ms.EndBlock64(version);
            // EndBlock64 is given 0, where the picture's data starts, so that block takes in the
            // appended version.
            await ms.EndBlock64(0);
            ms.Position = 0;
            var again = new MemoryStream();
            // Reading back with ReadInit and writing again must give the same bytes.
            await (await new S3_TiledPicture().ReadInit(ms)).Write(again);
            Assert.Equal(ms.ToArray(), again.ToArray());
        }

        // A match table naming an installed family loads whole: a later row resolves through its match.
        class MatchTable : System.Reflection.Assembly
        {
            /// <summary>
            /// Whatever resource name is asked for, this returns the same two-row table of family
            /// and match.
            /// </summary>
            public override Stream GetManifestResourceStream(string name) => new MemoryStream(Encoding.ASCII.GetBytes("DejaVu Sans,Roboto\nNoSuchFamily,DejaVu Serif\n"));
        }

        [Fact]
        public async Task MatchTableWithInstalledFamilyLoads()
        {
            var fonts = new S3_FontManager();
            fonts.GetAvailableFonts(new MatchTable());
            // NoSuchFamily is not installed, so the lookup goes through its row's match, which
            // comes after a row naming an installed family.
            Assert.Equal("DejaVu Serif", (await fonts.FindTypeface("NoSuchFamily", "")).FamilyName);
        }

        // A stream that is not a Studio file, or one of a later version, is refused.
        [Fact]
        public async Task OtherStreamsAreRefused()
        {
            var header = (await Write(new S3_ShapeA(), new Dictionary<string, SKImage>())).ToArray();
            // Byte 11 of a valid empty file is replaced with the character 6, and this sits beside
            // a foreign text header and 64 zero bytes as inputs that must each be refused.
            header[11] = (byte)'6';
            foreach (var bytes in new[] { Encoding.ASCII.GetBytes("GRAPHTEC PRT& and some more bytes"), new byte[64], header })
            {
                var file = new S3_StudioFile();
                var ms = new MemoryStream(bytes);
                Assert.False(await file.IsStudioFile(ms));
                await file.Open(ms);
                Assert.Equal(S3_StudioFile.studioFileError.notUnderstood, file.FileError);
                // A refused stream leaves the error notUnderstood and no scene.
                Assert.Null(file.GetScene());
            }
        }

        // A path attachment block of an older file, which ends before the optional fields, leaves the reader in step with the enclosing block.
        [Fact]
        public async Task ShortPathAttachBlockIsLeftWhole()
        {
            var ms = new MemoryStream();
            var outer = await ms.StartBlockWrite();
            var start = await ms.StartBlockWrite();
            // The inner block holds 29 zero bytes, shorter than the optional fields, and the outer
            // block follows it with the int 42.
            await ms.WriteAsync(new byte[29]);
            await ms.EndBlock(start);
            await ms.WriteInt(42);
            await ms.EndBlock(outer);
            ms.Position = 0;
            await ms.StartBlockRead();
            await new S3_PathAttach().Read(ms);
            // If PathAttach read past its own block, GetInt32 would return the default -1 instead
            // of 42.
            Assert.Equal(42, await ms.GetInt32(-1));
            ms.EndBlock();
        }
    }
}
