/*
 * Reads, writes and returns a single S3_Color, which is the whole data of a solid fill.
 */
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Solid fill (fill type 1): one colour.
    /// </summary>
    public class S3_FillColor : S3_FillType
    {
        private S3_Color color = new S3_Color();

        public S3_FillColor() { }

        public S3_FillColor(S3_Color color)
        {
            this.color = color;
        }

        public override async Task Read(Stream reader)
        {
            // Read replaces the held colour with a new instance rather than filling in the old
            // one.
            color = await new S3_Color().Read(reader);
        }

        public override async Task Write(Stream writer)
        {
            await color.Write(writer);
        }

        /// <summary>
        /// Returns the held instance, not a copy.
        /// </summary>
        public override S3_Color GetColor()
        {
            return color;
        }
    }
}
