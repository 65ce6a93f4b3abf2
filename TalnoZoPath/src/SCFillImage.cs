/*
 * Fills a path with a bitmap. The fill stores a key into an image dictionary plus two matrices.
 * When drawn, it clips the canvas to the path, looks the key up in the dictionary the caller
 * passes in, and covers the whole clip with a repeating image shader placed by the UV matrix
 * combined with the parent matrix.
 */
using SkiaSharp;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using static TalnoZo.File.StreamExtension;

namespace TalnoZo.Path
{
    public class SCFillImage : SCFill
    {
        private SKMatrix matrix;
        private SKMatrix uvmatrix;
        public SKMatrix Matrix { get { return matrix; } set { matrix = value; } }
        public SKMatrix UVMatrix { get { return uvmatrix; } set { uvmatrix = value; } }
        public SCFillImage()
        {
        }
        public SCFillImage(string bitmap, SKMatrix matrix, SKMatrix uvmatrix)
        {
            SetImage(bitmap, matrix, uvmatrix);
        }
        public override SCFill Clone()
        {
            return CloneImage();
        }
        private SCFillImage CloneImage()
        {
            // CloneBase copies the base-class state first; both matrices are structs, so plain
            // assignment gives the copy its own values.
            var copy = new SCFillImage();
            CloneBase(copy);
            copy.matrix = matrix;
            copy.uvmatrix = uvmatrix;
            return copy;
        }
        public override void SetImage(string bitmapRef, SKMatrix matrix, SKMatrix uvmatrix)
        {
            this.bitmapRef = bitmapRef;
            this.matrix = matrix;
            this.uvmatrix = uvmatrix;
        }
        public override void Draw(SKCanvas canvas, SKPath clip, SKMatrix parentmatrix, Dictionary<string, SKImage> ImageDict)
        {
            // Save pairs with the Restore at the end, so the clip to the path does not leak into
            // later drawing.
            canvas.Save();
            canvas.ClipPath(clip, SKClipOperation.Intersect);

            SKImage image = null;
            // If the dictionary is null or lacks the key, image stays null and nothing is painted,
            // but Save and Restore still balance.
            ImageDict?.TryGetValue(bitmapRef, out image);

            if (image != null)
            {
                // PostConcat applies the UV matrix first and the parent matrix after it, so the
                // image is positioned in the shape's own space and then follows the shape.
                var localmatrix = uvmatrix.PostConcat(parentmatrix);
                using (SKShader shader = SKShader.CreateImage(image, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, localmatrix))
                using (SKPaint tpaint = new SKPaint()
                {
                    Shader = shader,
                    IsAntialias = true,
                    FilterQuality = SKFilterQuality.High
                })
                {
                    // DrawPaint would fill the entire canvas; the clip set above limits it to the
                    // path.
                    canvas.DrawPaint(tpaint);
                }
            }
            canvas.Restore();
        }
        public override Task Read(Stream reader) { return Task.CompletedTask; }
        public override Task Write(Stream writer) { return Task.CompletedTask; }
    }
}
