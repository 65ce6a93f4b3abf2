/*
 * Tests how a Scene turns its selected shapes into cut data for a 304.8 square medium. It covers
 * edge versus normal cutting of overlapping shapes, shapes off the medium or set not to cut,
 * inner-first ordering and mirroring, and rhinestone shapes cut after a Studio3 round trip.
 * SceneWith and Group build the input; Chunks decodes each byte array from GetCutData as ASCII
 * text.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SceneElements;
using SkiaSharp;
using TalnoZo.Path;
using Xunit;
using static App.Tests.SceneTestShapes;

namespace App.Tests
{
    public class SceneCutDataTests
    {
        static readonly SKRect Media = new SKRect(0, 0, 304.8f, 304.8f);

        static Scene SceneWith(SCPathCutType cutType, params SCShape[] shapes)
        {
            var scene = new Scene();
            foreach (var s in shapes)
                scene.Shapes.AddChild(s);
            // All shapes are selected before the cut type is set, since the type is set for the
            // selection.
            scene.Shapes.SetSelections(true);
            scene.SetCutType(Media, 0, SKMatrix.Identity, cutType);
            return scene;
        }

        static string[] Chunks(Scene scene, bool ipt = false) =>
            scene.GetCutData(Media, SKPoint.Empty, 0, ipt, false).Select(Encoding.ASCII.GetString).ToArray();

        [Fact]
        public void EdgeCutCutsTheOutlineOfOverlappingPathsOnce()
        {
            // The two overlapping rectangles in one group give one chunk under edge cutting and
            // two under normal cutting.
            Assert.Single(Chunks(SceneWith(SCPathCutType.cut_edge_selection, Group(Rect(10, 10, 30, 30), Rect(20, 20, 40, 40)))));
            Assert.Equal(2, Chunks(SceneWith(SCPathCutType.cut_normal_selection, Group(Rect(10, 10, 30, 30), Rect(20, 20, 40, 40)))).Length);
        }

        [Fact]
        public void ShapesOffTheMediaOrNotCutGiveNoData()
        {
            // This rectangle lies wholly beyond the 304.8 edge of Media, so index 0 has no cut
            // data.
            var scene = SceneWith(SCPathCutType.cut_edge_selection, Rect(400, 400, 420, 420));
            Assert.False(scene.HasAnyCutData(0));
            scene = SceneWith(SCPathCutType.cut_none, Rect(10, 10, 30, 30));
            Assert.Empty(Chunks(scene));
        }

        [Fact]
        public void IntelligentPathCutsInnerContoursFirstAndMirrorFlipsX()
        {
            var scene = SceneWith(SCPathCutType.cut_edge_selection, Rect(10, 10, 100, 100), Rect(40, 40, 50, 50));
            // Without the flag, the first chunk starts at the outer rectangle (10 × 20 = 200);
            // with it, on the next line, it starts at the inner one (40 × 20 = 800).
            Assert.StartsWith("M200,200\u0003", Chunks(scene)[0]);
            Assert.StartsWith("M800,800\u0003", Chunks(scene, ipt: true)[0]);
            scene.IsMirrored = true;
            Assert.Contains("M200,", Chunks(scene)[0]);
            // When mirrored, the second coordinate of the start becomes (304.8 − 10) × 20 = 5896,
            // while "M200," stays.
            Assert.Contains("," + (int)System.Math.Round((304.8f - 10) * 20) + "\u0003", Chunks(scene)[0]);
        }

        // A rhinestone design opened from a Studio3 file is cut as the 210 stones the mat shows.
        [Fact]
        public async Task RhinestonesOfAStudio3FileAreCut()
        {
            var scene = new Scene();
            var rect = Rect(0, 0, 100, 50);
            rect.ShapeEffects.Add(new() { { "Type", "Rhinestones" }, { "rhinestone_radius", "2" }, { "rhinestone_gap", "1" }, { "rhinestone_style", "lfill" } });
            scene.Shapes.AddChild(rect);
            var stream = new MemoryStream();
            await scene.SaveStudio3(stream, new SKBitmap(10, 10));
            var opened = new Scene();
            // The scene that is cut is the one reopened from the saved bytes, not the one built
            // above.
            await opened.OpenStudio3(new MemoryStream(stream.ToArray()));
            opened.Shapes.SetSelections(true);
            opened.SetCutType(Media, 0, SKMatrix.Identity, SCPathCutType.cut_normal_selection);
            Assert.Equal(210, Chunks(opened).Length);
        }

        static SCShape Group(params SCShape[] children)
        {
            // A shape becomes a group through its internal type; the children are added beneath
            // it.
            var group = new SCShape { InternalShapeType = (uint)SCInternalTypes.Group };
            foreach (var c in children)
                group.AddChild(c);
            return group;
        }
    }
}
