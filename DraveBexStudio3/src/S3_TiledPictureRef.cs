/*
 * Reads and writes a reference to a tiled picture as one S3 string holding its id, which ToString
 * returns.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;
using SkiaSharp;
// TiledPicaRef
namespace DraveBex.Studio3
{
    // Reference to an existing TiledPicture
    public class S3_TiledPictureRef : S3_FillType
    {
        // Id
        String id = "";

        public S3_TiledPictureRef() { }
        // id of the tiled picture
        public S3_TiledPictureRef(string id)
        {
            this.id = id;
        }
        public override async Task Read(Stream reader)
        {
            await ReadInit(reader);
        }
        public async Task<S3_TiledPictureRef> ReadInit(Stream reader)
        {
            // TiledPictureRef
            string name = await reader.S3String();
            // Converts the name the same way TiledPicture.ReadInit forms its id, so the text here
            // is formed like the key TiledPictureA stores pictures under.
            id = UTF8Encoding.UTF8.GetString(UTF8Encoding.Default.GetBytes(name));
            return this;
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
