/*
 * Reads and writes one auto-polygon shape as a length-delimited block holding a type byte, the
 * base class's shared shape properties and an S3_AutoParams parameter set, in that order. Write
 * mirrors Read field by field. The AutoParams property reads and sets the parameter dictionary
 * through the S3_AutoParams instance.
 */
using DraveBex.Studio3;
using TalnoZo.File;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_InternalShapeAutoPolygon : S3_InternalShape
    {
        private bool changed;

        private S3_AutoParams autoparams = new S3_AutoParams();

        public S3_InternalShapeAutoPolygon() : base()
        {
        }

        public override async Task Read(Stream reader) {

            this.internalShapePtr = await reader.StartBlockRead();
            byte typeByte = await reader.ReadByteAsync();
            // The raw byte is cast with no range check, so a byte outside the declared members
            // yields an unnamed S3_InternalTypes value.
            this.internalType = (S3_InternalTypes)typeByte;
            await base.ReadProps(reader);

            await autoparams.Read(reader);
            Print();

            reader.EndBlock();

        }

        public override async Task Write(Stream writer) {
            long startpos = await writer.StartBlockWrite();

            // Type byte 9 is written whatever internalType value Read stored.
            await writer.WriteByteAsync((byte)9);

            await base.WriteProps(writer, S3_ShapeType.vector);

            await autoparams.Write(writer);

            await writer.EndBlock(startpos);
        }



        public override async Task FastWriteInternalShape(Stream writer) {
            await writer.FastWrite(this.changed, internalShapePtr, this.Write, 'A', 'P');
        }
        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile) {
            if (await fastfile.FastRead(cachefile, internalShapePtr, this.Read)) return;
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapeAutoPolygon");
            S3_Debug.GroupEnd();
        }


        public Dictionary<string, string> AutoParams { get => autoparams.AutoParams; set => autoparams.AutoParams = value; }

    }
}
