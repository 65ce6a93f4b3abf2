/*
 * Keeps a conical warp as an opaque byte block. Read copies the whole block without parsing it,
 * and Write emits the same bytes back through WriteStore, so a round trip leaves the data
 * unchanged. The stream position before the copy is kept in ptr for the fast save and load paths.
 */
namespace DraveBex.Studio3
{
    using SkiaSharp;
    using TalnoZo.File;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    public class S3_InternalShapeWarpConical : S3_InternalShape
    {
        private bool changed;
        private long ptr;
        private byte[] store;

        public S3_InternalShapeWarpConical()
        {
        }

        public override async Task Read(Stream reader)
        {
            // The position is recorded before CopyBlock advances the stream.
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
            S3_Debug.Group("InternalShapeWarpConical - not implemented");
            S3_Debug.GroupEnd();
        }
    }
}
