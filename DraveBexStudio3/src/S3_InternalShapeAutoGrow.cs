/*
 * Keeps an auto-grow shape as an unparsed byte copy of its block. Read stores the block bytes and
 * Write emits them again through WriteStore, so the block is written back byte for byte without
 * its fields being interpreted.
 */
using System;
using System.IO;
using CsvHelper;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_InternalShapeAutoGrow : S3_InternalShape
    {
        byte[] store;
        public S3_InternalShapeAutoGrow() : base()
        {
        }

        public override async Task Read(Stream reader) {
            // Until this runs, store keeps its default value of null.
            store = await reader.CopyBlock();
            Print();
        }
        public override async Task Write(Stream writer) {
            await WriteStore(writer, store);
        }
        public override async Task FastWriteInternalShape(Stream writer) {
            await writer.FastWrite(this.afm, internalShapePtr, this.Write, 'A', 'G');
        }
        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile) {
            if (await fastfile.FastRead(cachefile, internalShapePtr, this.Read)) return;
        }
        private void Print() {
            S3_Debug.Group("InternalShapeAutoGrow - not implemented");
            S3_Debug.GroupEnd();
        }
    }
}
