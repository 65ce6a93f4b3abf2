/*
 * Parses and rebuilds a rhinestone internal shape block: a type byte, the shared shape properties,
 * an origin vertex, a radius and a type id string. Read and Write handle these fields in the same
 * order, so a block read and written back keeps its layout. The fast paths reuse Read and Write as
 * callbacks, together with the block offset that Read recorded.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;


namespace DraveBex.Studio3
{
    public class S3_InternalShapeRhinestone : S3_InternalShape
    {
        private bool changed = false;
        private long ptr = 0;

        private S3_Vertex origin = new S3_Vertex();
        private float radius;
        private string typeid = "";

        public S3_InternalShapeRhinestone()
        {
        }

        public override async Task Read(Stream reader)
        {
            internalShapePtr = await reader.StartBlockRead();
            // ptr mirrors the block start returned by StartBlockRead and is the offset the fast
            // paths hand on.
            ptr = internalShapePtr;
            internalType = (S3_InternalTypes)await reader.ReadByteAsync();
            await ReadProps(reader); 
            await origin.Read(reader);
            radius = await reader.ReadSingle();
            typeid = await reader.S3String();
            Print();
            reader.EndBlock();
        }

        public override async Task Write(Stream writer)
        {
            long startpos = await  writer.StartBlockWrite();
            await writer.WriteByteAsync((byte)internalType);
            // Properties are written with the vector shape type in every case.
            await WriteProps(writer, S3_ShapeType.vector);
            await origin.Write(writer);
            await writer.WriteSingle(radius);
            await writer.S3String(typeid);
            await writer.EndBlock(startpos);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write);
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            // Same call as the extension form used for FastRead elsewhere, written as a static
            // call.
            await StreamExtension.FastRead(fastfile, cachefile, ptr, Read);
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapeRhinestone");
            S3_Debug.Property("type", internalType.ToString());
            S3_Debug.Property("origin", origin.ToString());
            S3_Debug.Property("radius", radius.ToString());
            S3_Debug.Property("typeid", typeid);
            S3_Debug.GroupEnd();
        }
    }
}
