/*
 * Stores a panel shape block as an opaque byte array, so it can be saved back exactly as read
 * through CopyBlock and WriteStore.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_InternalShapePanel : S3_InternalShape
    {
        bool changed;
        long ptr;
        byte[] store;

        public S3_InternalShapePanel()
        {

        }

        public override async Task Read(Stream reader)
        {
            // Reading the position first records the block start before CopyBlock advances the
            // stream. FastWriteInternalShape and FastReadInternalShape pass ptr to the cache
            // calls.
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
            await writer.FastWrite(changed, ptr, Write);
        }
        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapePanel - not implemented");

            S3_Debug.GroupEnd();
        }
    }
}
