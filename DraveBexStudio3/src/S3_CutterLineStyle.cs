using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Cutter line style of a shape's line: one int, 0 for the default style (what a new shape writes).
    /// </summary>
    public class S3_CutterLineStyle
    {
        private int style = 0;

        public S3_CutterLineStyle() { }

        public async Task<S3_CutterLineStyle> Read(Stream reader)
        {
            style = await reader.ReadInt32();
            return this;
        }

        public async Task Write(Stream writer)
        {
            await writer.WriteInt(style);
        }
    }
}
