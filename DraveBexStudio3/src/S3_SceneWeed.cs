/*
 * Read notes where the block begins and copies it. That offset and the changed flag are what
 * FastWrite and FastRead pass on, along with Write or Read as the callback. Write needs the bytes
 * from an earlier Read, and Read returns the instance for chaining.
 */
using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Scene weed block, kept whole as read and written back unchanged.
    /// </summary>
    public class S3_SceneWeed
    {
        public async Task<S3_SceneWeed> Read(Stream reader)
        {
            S3_Debug.Group("SceneWeed");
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
            await writer.FastWrite(changed, ptr, Write, 'W', 'E');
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
