/*
 * Reads and writes a group shape: its shape properties, a flag, and, if the flag is set, a nested
 * S3_ShapeA holding the grouped shapes. Read wraps ReadGroupInit, which frames the block.
 * ReadGroupWithShapeProperties and WriteGroup handle only the properties and the nested shape. The
 * fast cache path hands off to the nested shape's own FastWrite and FastRead.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_InternalShapeGroup : S3_InternalShape
    {
        S3_ShapeA group;

        public S3_ShapeA Group { get => group; set => group = value; }

        /// <summary>
        /// Keeps its current value, 1 for a new group, when the block ends before the trailing
        /// flags.
        /// </summary>
        float alpha = 1f;
        long ptr;

        public S3_InternalShapeGroup()
        {
            internalType = S3_InternalTypes.it_group;
        }

        public override async Task Read(Stream reader)
        {
            await ReadGroupInit(reader);
        }
        public async Task ReadGroupInit(Stream reader)
        {
            internalShapePtr = await reader.StartBlockRead();
            // The version byte is read only to move past it and is not kept.
            await reader.ReadByteAsync();   // sver

            S3_Debug.Group("Group");

            await ReadGroupWithShapeProperties(reader);

            // The two flags and alpha are read only if the block has data left, and the flags are
            // discarded.
            if (reader.CheckLimits(1))
            {
                await reader.S3Bool(); // is shape
                await reader.S3Bool(); // is clip mask
                alpha = await reader.ReadSingle(); // alpha
            }

            S3_Debug.Property("alpha", alpha.ToString());

            S3_Debug.GroupEnd();

            reader.EndBlock();
        }

        public async Task ReadGroupWithShapeProperties(Stream reader)
        {
            await base.ReadProps(reader);

            if (await reader.S3Bool())
            {
                group = await new S3_ShapeA().Read(reader); // second smart shape
            }
        }

        public override bool canDraw => true;
        public override async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            // Writes the group type byte, then the properties and nested shape. No trailing flags
            // or alpha are written.
            await writer.WriteByteAsync(5);
            await WriteGroup(writer, S3_ShapeType.vector);
            await writer.EndBlock(startpos);
        }

        public async Task WriteGroup(Stream writer, S3_ShapeType ptype)
        {
            await WriteProps(writer, ptype); // double line, fill, stroke etc

            await writer.S3Bool(group != null); // is shape
            if (group != null)
                await group.Write(writer);
        }

        #region cache

        public override async Task FastWriteInternalShape(Stream writer)
        {
            await group.FastWrite(writer);
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            group = new S3_ShapeA();
            await group.FastRead(fastfile, cachefile);
        }

        #endregion
    }
}
