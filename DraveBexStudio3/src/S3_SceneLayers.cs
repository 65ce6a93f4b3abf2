using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Scene layers block, kept whole as read and written back unchanged.
    /// </summary>
    public class S3_SceneLayers
    {
        public async Task<S3_SceneLayers> Read(Stream reader)
        {
            S3_Debug.Group("SceneLayers");
            ptr = reader.Position;
            store = await reader.CopyBlock();
            S3_Debug.GroupEnd();
            return this;
        }
        public async Task Write(Stream writer)
        {
            await writer.WriteBytesAsync(store);
        }
        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write, 'L', 'A');
        }
        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
        //parameters
        private bool changed;
        private long ptr;
        private byte[] store;
    }
}

namespace DraveBex.Studio3.Layers
{
    // Named by a using of S3_ShapeProperties.cs; nothing in it is called yet.
}
