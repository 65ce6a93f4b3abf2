/*
 * Keeps a photo-scan block as opaque bytes. Read copies the whole block into store, and Write puts
 * those bytes back unchanged, so the contents are never parsed. FastWrite and FastRead hand ptr
 * and this class's Read or Write to the stream helpers.
 */
using TalnoZo.File;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{

    public class S3_ScenePhotoScan
    {
        bool changed = false;
        long ptr;

        byte[] store;

        public S3_ScenePhotoScan()
        {
            
        }

        public async Task<S3_ScenePhotoScan> Read(Stream reader)
        {
            S3_Debug.Group("ScenePhotoScan - not implemented");

            // ptr is taken before CopyBlock moves the position, so it marks the start of the
            // block.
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
            await writer.FastWrite(changed, ptr, Write, 'P', 'H');
        }

        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
    }
}
