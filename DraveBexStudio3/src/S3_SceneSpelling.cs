/*
 * Keeps a spelling block as raw bytes. Read notes the stream position in ptr and copies the block
 * into store, and Write puts store back unchanged. FastWrite and FastRead pass ptr and these
 * methods to the stream helpers.
 */
using TalnoZo.File;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{

    public class S3_SceneSpelling
    {
        bool changed = false;
        long ptr;

        byte[] store;

        public S3_SceneSpelling()
        {
            
        }

        public async Task<S3_SceneSpelling> Read(Stream reader)
        {
            // ptr is taken before CopyBlock moves the position, so it marks the start of the
            // block.
            ptr = reader.Position;
            S3_Debug.Group("SceneSpelling - not implemented");
            S3_Debug.GroupEnd();

            store = await reader.CopyBlock();
            return this;
        }

        public async Task Write(Stream writer)
        {
            await writer.WriteBytesAsync(store);
        }

        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write, 'S', 'P');
        }

        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
    }
}
