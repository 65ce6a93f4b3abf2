/*
 * Holds an auto-parameter shape whose whole payload is one string inside a length-delimited block.
 * Read saves the block start in internalShapePtr. The fast-read and fast-write paths then pass
 * that position to the stream helpers along with Read or Write.
 */
using System;
using System.IO;
using CsvHelper;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_InternalShapeAutoParams : S3_InternalShape
    {
        public string AutoParams { get => properties; set => properties = value; }
        /// <summary>
        /// Starts as an empty string, so Write and ToString have a value before any Read.
        /// </summary>
        private string properties = "";

        public S3_InternalShapeAutoParams() : base()
        {
        }

        public override async Task Read(Stream reader) {

            this.internalShapePtr = await reader.StartBlockRead();
            properties = await reader.S3String();
            Print();

            reader.EndBlock();
        }

        public override async Task Write(Stream writer) {
            long startpos = await writer.StartBlockWrite();

            await writer.S3String(properties);

            await writer.EndBlock(startpos);
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapeAutoParams");

            S3_Debug.Property("properties", properties);

            S3_Debug.GroupEnd();
        }

        public override async Task FastWriteInternalShape(Stream writer) {
            await writer.FastWrite(this.afm, internalShapePtr, this.Write, 'A', 'p');
        }
        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile) {
            if (await fastfile.FastRead(cachefile, internalShapePtr, this.Read)) return;
        }

        /// <summary>
        /// The shape's text form is exactly its stored parameter string.
        /// </summary>
        public override string ToString() {
            return properties;
        }
    }
}
