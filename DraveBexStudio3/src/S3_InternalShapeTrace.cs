/*
 * Treats a trace internal shape as an opaque block. The bytes copied by Read are what Write emits,
 * and the offset Read records is what both fast paths pass to the stream helpers, so Read has to
 * run first.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    /* Trace internal shape
    * 
    */
    public class S3_InternalShapeTrace : S3_InternalShape
    {
        private bool changed = false;
        private long ptr = 0;
        byte[] store;

        public S3_InternalShapeTrace() { }

        /* Stores the whole block unparsed */
        public override async Task Read(Stream reader)
        {
            // Recorded before CopyBlock advances past the block, so it is the block's start.
            ptr = reader.Position;
            store = await reader.CopyBlock();
            Print();
        }

        /* Writes the stored block back unchanged */
        public override async Task Write(Stream writer)
        {
            await WriteStore(writer, store);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write);
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {

            await StreamExtension.FastRead(fastfile, cachefile, ptr, Read);
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapeTrace - not implemented");
            S3_Debug.GroupEnd();
        }
    }
}
