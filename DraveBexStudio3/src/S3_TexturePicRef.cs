/*
 * Reads and writes a texture picture reference as a single S3 string id, logged as a TexturePicRef
 * group while reading. ToString returns the id unchanged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;
using SkiaSharp;
// textpic Ref
namespace DraveBex.Studio3
{
    // reference to an already created Texturepic
    public class S3_TexturePicRef : S3_FillType
    {
        // Image ID
        string id = "";

        public S3_TexturePicRef() { }
        /// <summary>
        /// Returns this after Read, so a new instance can be read and used in one expression.
        /// </summary>
        public async Task<S3_TexturePicRef> ReadInit(Stream reader)
        {
            await Read(reader);
            return this;
        }
        public override async Task Read(Stream reader)
        {
            Group("TexturePicRef");
            id = await reader.S3String();
            GroupEnd();
        }

        public override async Task Write(Stream writer)
        {
            await writer.S3String(id);
        }

        public override string ToString()
        {
            return id;
        }
    }
}
