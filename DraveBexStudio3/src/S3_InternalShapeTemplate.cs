/*
 * Read records the stream offset of the block and its bytes, which Write and the fast-path helpers
 * then reuse, so Read must run before any of them.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    /* Template internal shape
     * The block is stored unparsed and written back as it was read.
    */
    public class S3_InternalShapeTemplate : S3_InternalShape
    {
        private bool changed = false;
        private long ptr = 0;

        byte[] store;

        public S3_InternalShapeTemplate() { }

        public override async Task Read(Stream reader)
        {
            // Captured before CopyBlock moves the stream past the block.
            ptr = reader.Position;
            store = await reader.CopyBlock();
            Print();
        }


        public override async Task Write(Stream writer)
        {
            await WriteStore(writer, store);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            // Unlike the other internal shapes here, FastWrite also gets two extra char arguments.
            await writer.FastWrite(changed, ptr, Write, 'T', 'e');
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await StreamExtension.FastRead(fastfile, cachefile, ptr, Read);
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapeTemplate - not implemented");
            S3_Debug.GroupEnd();
        }
    }
}
