/*
 * A single-colour fill. It turns its colour into an SKPaint for drawing and reads or writes that
 * colour as part of the fill data.
 */
using SkiaSharp;
using System.IO;
using System.Threading.Tasks;

namespace TalnoZo.Path
{
    public class SCFillSolid : SCFill
    {
        public SCFillSolid()
        {
        }
        public SCFillSolid(SKColor color)
        {
            this.color = color;
        }
        public override SCFill Clone()
        {
            return CloneSolid();
        }
        private SCFillSolid CloneSolid()
        {
            // Only the colour is carried into the copy.
            var copy = new SCFillSolid()
            {
                color = this.color
            };
            return copy;
        }
        public override SKPaint GetPaint()
        {
            // A transparent fill gets a paint with only its colour set; any other colour gets an
            // antialiased fill-style paint. Each call returns a new paint.
            if (color == SKColors.Transparent)
                return new SKPaint
                {
                    Color = color
                };
            else
                return new SKPaint
                {
                    IsAntialias = true,
                    Color = color,
                    Style = SKPaintStyle.Fill
                };
        }
        public override async Task Read(Stream reader) { color = await color.Read(reader); }
        /// <summary>
        /// Base-class data is written before the colour.
        /// </summary>
        public override async Task Write(Stream reader) { await base.Write(reader); color.Write(reader); }
    }
}
