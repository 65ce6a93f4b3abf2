/*
 * Checks the bitmap tracer on a drawn image. The image is a 100 by 80 white bitmap holding a black
 * ring (outer radius 25 and inner radius 10, centred at 40, 40) and a 3 by 3 grey square at 90,
 * 70. The same bitmap is traced several times with different third and fourth arguments.
 */
using SkiaSharp;
using TalnoZo.Path;
using Xunit;

namespace Geo.Tests
{
    public class PathTraceTests
    {
        // A dark ring and a speck on white: the ring is traced with its hole, the speck is despeckled,
        // and a positive precision traces the light areas instead.
        [Fact]
        public void TraceOutlinesDarkAreas()
        {
            using var bitmap = new SKBitmap(100, 80);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                using var paint = new SKPaint { Color = SKColors.Black };
                canvas.DrawCircle(40, 40, 25, paint);
                paint.Color = SKColors.White;
                canvas.DrawCircle(40, 40, 10, paint);
                paint.Color = new SKColor(110, 110, 110);
                canvas.DrawRect(90, 70, 3, 3, paint);
            }
            var tracer = new SCTracer();

            // With 20 as the third argument the 3 by 3 grey speck is dropped, and -127 traces the
            // dark areas.
            var ring = tracer.TraceAsSKPath(bitmap, SCTraceAction.TraceColor, 20, -127);
            Assert.True(ring.Contains(40, 20));
            Assert.False(ring.Contains(40, 40));
            Assert.False(ring.Contains(91.5f, 71.5f));
            // The outer edge of the ring lies at 40 minus 25 and 40 plus 25, that is 15 and 65,
            // with one unit of slack either way.
            Assert.InRange(ring.Bounds.Left, 14, 16);
            Assert.InRange(ring.Bounds.Right, 64, 66);
            Assert.True(ring.PointCount < 200); // staircases simplified

            // With 0 as the third argument the speck is kept.
            Assert.True(tracer.TraceAsSKPath(bitmap, SCTraceAction.TraceColor, 0, -127).Contains(91.5f, 71.5f));
            Assert.False(tracer.TraceAsSKPath(bitmap, SCTraceAction.TraceColor, 0, -100).Contains(91.5f, 71.5f)); // grey is above 100

            // A positive fourth argument traces the light areas: the ring's hole and the white
            // background, but not the ring itself.
            var light = tracer.TraceAsSKPath(bitmap, SCTraceAction.TraceColor, 20, 127);
            Assert.True(light.Contains(40, 40));
            Assert.True(light.Contains(5, 5));
            Assert.False(light.Contains(40, 20));
        }
    }
}
