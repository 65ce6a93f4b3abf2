/*
 * Reads and writes an automatic rounded-rectangle vector shape as one block made of a type byte,
 * the shared shape properties and then the parameters held in autoparams. Read records the block
 * start in internalShapePtr, and FastWriteInternalShape and FastReadInternalShape later pass that
 * pointer to FastWrite and FastRead. The AutoParams property exposes the dictionary inside
 * autoparams directly.
 */
using TalnoZo.File;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_InternalShapeAutoRoundRect : S3_InternalShape
    {
        bool changed = false;
        /// <summary>
        /// Read takes these parameters after the shared properties, and Write puts them in the same
        /// place, so the two orders must stay in step.
        /// </summary>
        S3_AutoParams autoparams = new S3_AutoParams();

        public S3_InternalShapeAutoRoundRect()
        {
        }

        public override async Task Read(Stream reader)
        {
            internalShapePtr = await reader.StartBlockRead();

            byte typeByte = await reader.ReadByteAsync();
            // The byte is kept as it was read, but Write always emits it_autoRoundRect, so after a
            // round trip the stored type is always that value.
            internalType = (S3_InternalTypes)typeByte;

            await ReadProps(reader);
            await autoparams.Read(reader);

            // Print runs only after every field is read, so the debug group shows the parsed
            // parameters.
            Print();
            reader.EndBlock();
        }

        public override bool canDraw
        {
            get { return true; }
        }

        public override async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();
            await writer.WriteByteAsync((byte)S3_InternalTypes.it_autoRoundRect);

            await base.WriteProps(writer, S3_ShapeType.vector);

            await autoparams.Write(writer);

            await writer.EndBlock(startpos);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            // Write is passed as the callback, so the fast path serialises the shape the same way
            // a full save does.
            await writer.FastWrite(changed, internalShapePtr, Write, 'A', 'R');
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, internalShapePtr, Read);
        }
        private void Print()
        {
            S3_Debug.Group("InternalShapeAutoRoundRect");
            autoparams.Print();
            S3_Debug.GroupEnd();
        }
        public Dictionary<string, string> AutoParams
        {
            get
            {
                return autoparams.AutoParams;
            }
            set
            {
                autoparams.AutoParams = value;
            }
        }
    }
}
