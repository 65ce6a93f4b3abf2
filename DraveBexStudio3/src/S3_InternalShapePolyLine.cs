/*
 * Reads and writes a polyline shape by passing the stream to the inherited path reader and writer,
 * and tags written data as it_polygonLine. Fast save and load go through the stream's FastWrite
 * and FastRead extensions, keyed by internalShapePtr.
 */
namespace DraveBex.Studio3
{
    using TalnoZo.File;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    internal class S3_InternalShapePolyLine : S3_InternalShape
    {
        private bool changed;

        public S3_InternalShapePolyLine()
        {
        }

        public override bool canDraw
        {
            get
            {
                return true;
            }
        }

        public override async Task Read(Stream reader)
        {
            S3_Debug.Group("InternalShapePolyLine");
            // The debug group brackets the path read so that its logged properties nest under this
            // shape's name.
            await ReadPathType(reader);
            S3_Debug.GroupEnd();
        }

        public override async Task Write(Stream writer)
        {
            await WritePathType(writer, S3_InternalTypes.it_polygonLine);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            // Passes the changed flag, the block pointer, Write as the callback, and the tag
            // characters 'P' and 'L'.
            await writer.FastWrite(changed, internalShapePtr, Write, 'P', 'L');
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, internalShapePtr, Read);
        }
    }
}
