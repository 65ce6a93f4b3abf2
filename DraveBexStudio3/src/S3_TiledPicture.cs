/*
 * Serializes one tiled picture inside a 64-bit block: an id string, an index block, the full image
 * as length-prefixed encoded bytes, a version count and that many version blocks. ReadInit decodes
 * the source bytes into bitmap and loads each version. Write re-encodes bitmap as PNG, so source
 * bytes in another format come back as PNG. The block start returned on reading is kept in ptr,
 * and FastRead and FastWrite pass it with Read or Write to the stream helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SkiaSharp;

using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;

namespace DraveBex.Studio3
{
    public class S3_TiledPicture : S3_FillType
    {
        bool changed = false;
        long ptr = 0;
        string id = "";
        public SKBitmap bitmap = new SKBitmap();
        S3_TiledPictureIndex index = new S3_TiledPictureIndex();
        List<S3_TiledPicturePicture> version = new List<S3_TiledPicturePicture>();

        public S3_TiledPicture() { }
        /// <summary>
        /// Builds a picture from an image in memory. The index takes its size and name from id and
        /// bitmap, and the version list starts empty, so Write emits a version count of zero.
        /// </summary>
        public S3_TiledPicture(string id, SKBitmap bitmap)
        {
            this.id = id;
            this.bitmap = bitmap;
            this.index = new S3_TiledPictureIndex(id, ref bitmap);
            this.version = new List<S3_TiledPicturePicture>();
        }
        public override async Task Read(Stream reader) // read method
        {
            await ReadInit(reader);
        }

        public async Task<S3_TiledPicture> ReadInit(Stream reader)
        {
            ptr = await reader.StartBlock64();
            Group("TiledPicture");
            string name = await reader.S3String64();
            // The name's bytes under Encoding.Default are decoded again as UTF-8 to form id.
            // TiledPictureA stores this picture under that id as its key.
            id = UTF8Encoding.UTF8.GetString(UTF8Encoding.Default.GetBytes(name));
            Property("id", id);
            index = await new S3_TiledPictureIndex().Read(reader);
            byte[] source_data = await reader.ReadBytes64len();
            UInt64 num_versions_raw = await reader.ReadUInt64();
            long remaining = Math.Max(0L, reader.Length - reader.Position);
            // Each version takes at least one byte, so a count above the bytes left cannot fit.
            // With 40 bytes left, a count of 41 throws before the loop starts.
            if (num_versions_raw > (UInt64)remaining)
                throw new InvalidDataException("Version count exceeds remaining data.");
            int num_versions = (int)num_versions_raw;
            Property("num_versions", num_versions.ToString());
            // Both branches decode source_data only when it is non-empty. With no bytes, bitmap
            // keeps whatever it held before, which for a fresh instance is the empty SKBitmap from
            // the field initializer.
            if (num_versions > 0)
            {
                if (source_data.Length > 0) {
                    bitmap = SKBitmap.Decode(source_data);
                }
                for (int i = 0; i < num_versions; ++i)
                {
                    S3_TiledPicturePicture picture = await new S3_TiledPicturePicture().Read(reader);
                    version.Add(picture);
                }
            }
            else
            {
                if (source_data.Length > 0) {
                    bitmap = SKBitmap.Decode(source_data);
                }
            }
            GroupEnd();
            reader.EndBlock();
            return this;
        }

        public override async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite64();
            await writer.S3String64(id);
            await index.Write(writer);

            using (MemoryStream memStream = new MemoryStream())
            {
                using (SKManagedWStream wstream = new SKManagedWStream(memStream))
                {
                    // Encode the bitmap
                    // note - will write via wstream
                    bitmap.Encode(wstream, SKEncodedImageFormat.Png, 90);

                    // get the raw array that we can use to insert into the pdx

                    byte[] source_data = memStream.ToArray();

                    // 64-bit length prefixed array
                    await writer.WriteULong((UInt64)source_data.Length);
                    await writer.WriteBytesAsync(source_data);
                }
            }
            // Unlike the tile and picture counts elsewhere, the version count is written as is,
            // not minus one, which matches how ReadInit reads it.
            await writer.WriteULong((UInt64)version.Count); // write sub_picture count
            if (version.Count > 0)
            {
                foreach (S3_TiledPicturePicture tiledpic in version)
                {
                    await tiledpic.Write(writer);
                }
            }

            await writer.EndBlock64(startpos);
        }

        public override SKImage AsImage()
        {
            return SKImage.FromBitmap(bitmap);
        }

        public override string ToString()
        {
            return id;
        }

        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write);
        }
        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
    }

}
