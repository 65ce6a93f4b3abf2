/*
 * Reads and writes a rectangle polygon through the inherited path routines, and tags written data
 * as it_polygonRect. Fast save and load use internalShapePtr to find the block.
 */
namespace DraveBex.Studio3
{
    using TalnoZo.File;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    public class S3_InternalShapePolyRect : S3_InternalShape
    {
        public S3_InternalShapePolyRect()
        {
        }

        public override async Task Read(Stream reader)
        {
            S3_Debug.Group("InternalShapePolyRect");
            // The path read is wrapped in a debug group named after this shape.
            await ReadPathType(reader);
            S3_Debug.GroupEnd();
        }

        public override async Task Write(Stream writer)
        {
            await WritePathType(writer, S3_InternalTypes.it_polygonRect);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            // Unlike the other polygon shapes, this passes afm as the first argument, along with
            // the tag characters 'P' and 'R'.
            await writer.FastWrite(afm, internalShapePtr, Write, 'P', 'R');
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, internalShapePtr, Read);
        }

        public override bool canDraw
        {
            get
            {
                return true;
            }
        }
    }
}
