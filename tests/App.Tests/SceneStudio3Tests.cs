/*
 * Round-trips scenes through the Studio3 format. Two rectangles keep their bounds, the app's
 * embedded free designs are counted and one of them opens, and bytes that are not a Studio3 file
 * make OpenStudio3 throw.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SceneElements;
using SkiaSharp;
using Xunit;
using static App.Tests.SceneTestShapes;

namespace App.Tests
{
    /// <summary>
    /// In the "mainscene" collection, whose definition turns off parallel runs.
    /// </summary>
    [Collection("mainscene")]
    public class SceneStudio3Tests
    {
        [Fact]
        public async Task Studio3SavedByTheSceneOpensWithTheSameShapes()
        {
            var scene = new Scene();
            scene.Shapes.AddChild(Rect(10, 10, 30, 30));
            scene.Shapes.AddChild(Rect(50, 60, 80, 90));
            var stream = new MemoryStream();
            await scene.SaveStudio3(stream, new SKBitmap(100, 100));

            var opened = new Scene();
            // Reads from a fresh stream over the saved bytes, so reading starts at position zero.
            await opened.OpenStudio3(new MemoryStream(stream.ToArray()));

            var bounds = opened.Shapes.Children.Select(s => s.Bounds).ToList();
            Assert.Equal(2, bounds.Count);
            // Bounds are compared after rounding to two decimals, so small float drift from the
            // round trip does not fail the case.
            Assert.Equal(new SKRect(10, 10, 30, 30), Round(bounds[0]));
            Assert.Equal(new SKRect(50, 60, 80, 90), Round(bounds[1]));
        }

        // The free designs ship as resources of the app; each opens in the scene.
        [Fact]
        public async Task FreeDesignsOpenInTheScene()
        {
            var asm = typeof(Scene).Assembly;
            var designs = new ValdaNex.EmbeddedDesigns(new System.Resources.ResourceManager("DraveBex.Resources.Design", asm),
                new System.Resources.ResourceManager("DraveBex.Resources.DesignThumb", asm));
            Assert.Equal(15, designs.Entries.Count);
            await new Scene().OpenStudio3(designs.GetDesign("flowers"));
        }

        [Fact]
        public async Task OpenRejectsWhatIsNotAStudio3File()
        {
            // The input is 64 zero bytes; an exception of any type passes.
            await Assert.ThrowsAnyAsync<System.Exception>(() => new Scene().OpenStudio3(new MemoryStream(new byte[64])));
        }

        static SKRect Round(SKRect r) => new SKRect(System.MathF.Round(r.Left, 2), System.MathF.Round(r.Top, 2), System.MathF.Round(r.Right, 2), System.MathF.Round(r.Bottom, 2));
    }
}
