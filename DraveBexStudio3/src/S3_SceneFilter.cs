/*
 * Keeps the scene filter block as raw bytes. Read notes the block's start offset and copies the
 * block, and Write emits the copy unchanged. The fast paths pass that offset, the changed flag and
 * Write or Read to the stream helpers.
 */
using System.IO;
using System.Threading.Tasks;
using System;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_SceneFilter 
    {
        public async Task<S3_SceneFilter> Read(Stream reader) 
        {
            S3_Debug.Group("SceneFilter");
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
            await writer.FastWrite(changed, ptr, Write, 'F', 'I');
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
