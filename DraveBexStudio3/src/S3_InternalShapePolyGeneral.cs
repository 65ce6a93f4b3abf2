/*
 * A general polygon shape that hands its body to ReadPathType and WritePathType, writes
 * it_polygonGeneral as its type and reports canDraw as true.
 */
using TalnoZo.File;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_InternalShapePolyGeneral : S3_InternalShape
    {
        bool changed = false;
        public S3_InternalShapePolyGeneral()
        {
        }

        public override async Task Read(Stream reader)
        {
            S3_Debug.Group("InternalShapePolyGeneral");
            await ReadPathType(reader);
            // GroupEnd comes after the awaited read, so messages that ReadPathType logs appear
            // inside this group.
            S3_Debug.GroupEnd();
        }

        public override async Task Write(Stream writer)
        {
            await WritePathType(writer, S3_InternalTypes.it_polygonGeneral);
        }

        public override bool canDraw
        {
            get { return true; }
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            await writer.FastWrite(changed, internalShapePtr, this.Write,'P', 'G');
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            // This passes Read to FastRead with the stored block pointer and is the counterpart of
            // the FastWrite call above.
            await fastfile.FastRead(cachefile, internalShapePtr, Read);
        }
    }

}
