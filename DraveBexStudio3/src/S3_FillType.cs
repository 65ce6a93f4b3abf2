using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Base of what a shape is filled or masked with: a colour, a gradient, a pattern, a texture or
    /// tiled picture, or a reference to one. Each reads and writes its own data after the fill type
    /// byte of the shape properties.
    /// </summary>
    public abstract class S3_FillType
    {
        public abstract Task Read(Stream reader);

        public abstract Task Write(Stream writer);

        public virtual SKImage AsImage()
        {
            return null;
        }

        public virtual S3_Color GetColor()
        {
            return null;
        }
    }
}
