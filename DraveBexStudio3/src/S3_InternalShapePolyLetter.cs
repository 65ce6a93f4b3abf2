/*
 * A letter shape that stores one character code as an int after the shared shape properties and
 * writes those properties with the letter shape type. Read and Write follow the same order: block
 * start, type byte, properties, character, block end. The copy constructor copies the character on
 * top of what the base constructor copies.
 */
using TalnoZo;
using TalnoZo.File;
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace DraveBex.Studio3
{
    public class S3_InternalShapePolyLetter : S3_InternalShape
    {
        /// <summary>
        /// Read fills this from the stored byte and Print displays it, but Write ignores it and
        /// always writes it_letter.
        /// </summary>
        S3_InternalTypes type;
        bool changed = false;
        int chr;
        public SKPath tempPath = new SKPath();

        public S3_InternalShapePolyLetter()
        {
        }
        public S3_InternalShapePolyLetter(S3_InternalShapePolyLetter copyThis) : base(copyThis)
        {
            this.chr = copyThis.chr;
        }

        public override async Task Read(Stream reader)
        {
            internalShapePtr = await reader.StartBlockRead();

            byte typeByte = await reader.ReadByteAsync();
            type = (S3_InternalTypes)typeByte;

            await ReadProps(reader);

            // This is read as a 32-bit integer to mirror WriteInt in Write, and it stays a number
            // (for example 65) rather than being turned into a char.
            chr = await reader.ReadInt32();

            Print();
            reader.EndBlock();
        }

        public override async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();
            await writer.WriteByteAsync((byte)S3_InternalTypes.it_letter);

            await base.WriteProps(writer, S3_ShapeType.letter);

            await writer.WriteInt(chr);

            await writer.EndBlock(startpos);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            await writer.FastWrite(changed, internalShapePtr, Write, 'P', 'L');
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, internalShapePtr, Read);
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapePolyLetter");
            S3_Debug.Property("type", type.ToString());
            S3_Debug.Property("char", chr.ToString());
            S3_Debug.GroupEnd();
        }

        public int Character
        {
            get {
                return chr;
            }
            set
            {
                chr = value;
            }
        }
    }
}
