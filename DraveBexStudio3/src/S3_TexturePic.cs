/*
 * Loads, keeps and re-saves the texture pictures embedded in a file, and exposes them as SkiaSharp
 * images. S3_TexturePicA reads a size-prefixed block of flagged entries, peeks each entry's id,
 * and stores one S3_TexturePic per distinct id; its Write emits the same layout. Each
 * S3_TexturePic records its id and size, reads JPEG data for some type bytes, and keeps the raw
 * bytes after its header so Write can copy them back unchanged. AsImageDict and AsTiledPictures
 * hand the resulting bitmaps to drawing code.
 */
using SkiaSharp;
using TalnoZo.File;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_TexturePicA
    {

        /// <summary>
        /// Keyed by texture id; Merge keeps the first picture read for each id.
        /// </summary>
        private Dictionary<string, S3_TexturePic> textures = new Dictionary<string, S3_TexturePic>();

        public S3_TexturePicA()
        {
        }

        public async Task<S3_TexturePicA> Read(Stream reader)
        {
            // Read starts from an empty dictionary, while Merge alone adds to what is already
            // loaded.
            textures.Clear();
            await Merge(reader);
            return this;
        }


        public async Task Merge(Stream reader)
        {
            long blockstart = reader.Position;

            // by convention they are "block" format with negative size
            int i = await reader.ReadInt32();
            // The stored negative size is flipped, so a stored -120 gives 120, and the stream
            // later seeks to blockstart + 120.
            int blocksize = -i;
            S3_Debug.Group("TexturePicA");
            // Now read the number of texture pictures that need to be read
            i = await reader.ReadInt32();
            int iTextureCount = i;

            // The count is the last index, so a stored 1 means two slots; each slot begins with a
            // presence flag.
            for (int t = 0; t <= iTextureCount; t++)
            {
                bool have = await reader.S3Bool();
                if (have)
                {
                    // ReadTextureID returns the stream to where it was, so the picture below is
                    // read from its own start.
                    string id = await ReadTextureID(reader);

                    S3_Debug.Property("texture", t.ToString());
                    S3_Debug.Property("id", id);

                    if (!textures.ContainsKey(id))
                    {
                        S3_TexturePic tp = await new S3_TexturePic().ReadInit(reader);
                        textures.Add(id, tp);
                    }
                    else
                    {
                        // A duplicate id is still read in full so the stream moves past it, and
                        // the result is dropped.
                        await new S3_TexturePic().ReadInit(reader);
                    }
                }
            }

            S3_Debug.GroupEnd();
            // Seeking by the stored size leaves the stream at the block end even if the entries
            // did not consume exactly that much.
            reader.Seek(blockstart + blocksize, SeekOrigin.Begin);
        }

        public async Task Write(Stream writer)
        {

            long startpos = await writer.StartBlockWrite();
            // Writes Count - 1 to match Merge's last-index convention.
            await writer.WriteInt(this.textures.Count - 1);
            foreach (KeyValuePair<string, S3_TexturePic> ptd in this.textures)
            {
                await writer.S3Bool(true);
                await ptd.Value.Write(writer);
            }

            // Goes back to startpos, writes the length negated (the form Merge reads), then
            // returns to the end.
            var endpos = writer.Position;
            writer.Position = startpos;
            var len = (int)(endpos - startpos);
            await writer.WriteInt(-len);
            writer.Position = endpos;
        }

        public int Count
        {
            get
            {
                return textures.Count;
            }
        }

        public async Task<string> ReadTextureID(Stream reader)
        {

            // Reads past one int to reach the id string, then MoveTo returns to zpos so that
            // S3_TexturePic.Read begins at the same place.
            long zpos = reader.Position;
            int readint = await reader.ReadInt32();
            string s = await reader.S3String();
            reader.MoveTo(zpos);
            return s;
        }

        public Dictionary<string, SKImage> AsImageDict()
        {
            Dictionary<string, SKImage> di = new Dictionary<string, SKImage>();
            foreach(KeyValuePair<string,S3_TexturePic> kv in textures)
            {
                // AsImage yields null for a picture without a bitmap, so values in the result may
                // be null.
                di.Add(kv.Key, kv.Value.AsImage());
            }
            return di;
        }

        public S3_TiledPictureA AsTiledPictures(S3_TiledPictureA tp = null)
        {
            // Adds to the given collection when one is passed, otherwise to a new one; a picture's
            // bitmap may be null.
            tp = tp ?? new S3_TiledPictureA();
            foreach (KeyValuePair<string, S3_TexturePic> kv in textures)
            {
                S3_TiledPicture t = new S3_TiledPicture(kv.Key, kv.Value.AsBitmap());
                tp.AddTiledPicture(t);
            }
            return tp;

        }

    }

    public class S3_TexturePic : S3_FillType
    {
        private string id = "";
        private bool changed = false;
        private long ptr;
        private int width;
        private int height;
        /// <summary>
        /// Starts as an empty instance so AsBitmap can read its bitmap, possibly null, even when no
        /// JPEG data was read.
        /// </summary>
        private S3_TexturePicJPEG jpeg_info = new S3_TexturePicJPEG();
        private byte type;
        /// <summary>
        /// Holds the bytes from just after height to the block end; Write copies them back.
        /// </summary>
        private byte[] raw;

        public S3_TexturePic()
        {
        }

        public async Task<S3_TexturePic> ReadInit(Stream reader)
        {
            await Read(reader);
            return this;
        }
        public override async Task Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("TexturePic");
            id = await reader.S3String();
            width = await reader.ReadInt32();
            height = await reader.ReadInt32();
            long dataAt = reader.Position;
            // GET THE NEXT BYTE from the stream without advancing its position
            byte peek = await reader.PeekByte(0);

            // The peeked byte stays in the stream, so it is the first byte of both the
            // type-specific read and raw.
            type = peek;

            // Types 0 and 3 are read as JPEG data, and type 1 as a string that is discarded. Other
            // bytes get no further reading here and are carried only in raw.
            switch (type)
            {
                case 0:
                case 3:
                    jpeg_info = await new S3_TexturePicJPEG().Read(reader);
                    break;
                case 1: await reader.S3String();
                    break;
                default: break;
            }
            Print();
            S3_Debug.GroupEnd();
            reader.EndBlock();
            // After EndBlock the stream sits at the block end. Rewinding to dataAt and rereading
            // captures everything after height, type byte included, and leaves the stream at
            // dataEnd again.
            long dataEnd = reader.Position;
            reader.Position = dataAt;
            raw = await reader.ReadBytesAsync((int)(dataEnd - dataAt));
        }


        public override async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await writer.S3String(this.id);
            await writer.WriteInt(this.width);
            await writer.WriteInt(this.height);
            // When raw is null, as on an instance that was never read, only the type byte follows
            // the header.
            await writer.WriteBytesAsync(raw ?? new[] { type });
            await writer.EndBlock(startpos);
        }

        public SKBitmap AsBitmap()
        {
            return jpeg_info.bitmap;
        }

        public override SKImage AsImage()
        {
            // Null when jpeg_info holds no bitmap.
            return jpeg_info.bitmap == null ? null : SKImage.FromBitmap(jpeg_info.bitmap);
        }



        private void Print()
        {
            S3_Debug.Property("id", id);
            S3_Debug.Property("width", width.ToString());
            S3_Debug.Property("height", height.ToString());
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
