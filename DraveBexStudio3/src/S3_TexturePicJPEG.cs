/*
 * Reads an embedded fill picture: a type byte, a 32-bit length, and that many encoded image bytes,
 * which SkiaSharp decodes into bitmap. Type 3 adds a block holding a target bit depth and an
 * optional 5×5 transform. Only in that case is ptr set, and FastRead later hands ptr to the
 * stream's FastRead along with Read.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;
// Read fillpic as JPEG
namespace DraveBex.Studio3
{
    class S3_TexturePicJPEG
    {
        bool changed = false;
        long ptr = 0;
        public SKBitmap bitmap;
        private int targetBitsPerPixel = 0;
        private S3_Matrix5x5 transform = new S3_Matrix5x5();

        public S3_TexturePicJPEG() { }
        public async Task<S3_TexturePicJPEG> Read(Stream reader)
        {
            // Fill PIC
            byte type = await reader.ReadByteAsync();
            int srcSize = await reader.ReadInt32();
            // Rejects negative sizes and sizes that run past the end of the stream. With 100 bytes
            // left, a size of 150 throws before any bytes are read. Math.Max keeps the remainder
            // at zero if Position is already past Length.
            if (srcSize < 0 || srcSize > Math.Max(0L, reader.Length - reader.Position))
                throw new InvalidDataException("Picture size exceeds remaining data.");
            byte[] picture_data = await reader.ReadBytesAsync(srcSize);
            if (type == 3)
            {
                ptr = await reader.StartBlockRead();
                // Additional data
                // Target bits per pixel
                targetBitsPerPixel = await reader.ReadInt32();
                // Pattern transform matrix
                if (await reader.S3Bool())
                {
                    await transform.Read(reader);
                }
                reader.EndBlock();
            }
            bitmap = SKBitmap.Decode(picture_data);

            return this;
        }
        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
    }
}
