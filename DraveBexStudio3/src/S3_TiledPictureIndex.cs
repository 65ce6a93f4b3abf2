/*
 * Holds a tiled picture's header: name, full width and height, dpi, bits per pixel, resize level
 * count, tile size and a pro flag. Read and Write move these through a 64-bit block in the same
 * field order, and both sides must keep that order. The constructor instead derives the values
 * from a bitmap, for a picture created in memory.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;
using SkiaSharp;

namespace DraveBex.Studio3
{
    public class S3_TiledPictureIndex
    {
        bool changed = false;
        long ptr = 0;
        string name = "";
        UInt64 total_width;
        UInt64 total_height;
        UInt64 dpi;
        UInt64 bpp;
        UInt64 resize_levels;
        UInt64 tile_size;
        bool requires_pro;

        public S3_TiledPictureIndex() { }
        public S3_TiledPictureIndex(string name, ref SKBitmap bitmap) {
            // Keeps the name only up to and including the first .png, so "leaf.png.tmp" becomes
            // "leaf.png". A name with no .png stays whole.
            int png_ext_index = name.IndexOf(".png");
            this.name = png_ext_index < 0 ? name : name.Substring(0,png_ext_index+4);
            this.total_width = (UInt64)bitmap.Width;
            this.total_height = (UInt64)bitmap.Height;
            // dpi, resize_levels, tile_size and requires_pro take fixed values here, not values
            // read from the bitmap.
            this.dpi = 300;
            // Bits per pixel come from bytes per pixel, so a 4-byte RGBA bitmap gives 32.
            this.bpp = (UInt64)(bitmap.BytesPerPixel * 8);
            this.resize_levels = 0;
            this.tile_size = 992;
            this.requires_pro = false;
        }
        public async Task<S3_TiledPictureIndex> Read(Stream reader)
        {
            // The block start is kept in ptr so that FastRead and FastWrite can hand it to the
            // stream helpers.
            ptr = await reader.StartBlock64();
            Group("TiledPictureIndex");
            name = await reader.S3String64();
            total_width = await reader.ReadUInt64();
            total_height = await reader.ReadUInt64();
            dpi = await reader.ReadUInt64();
            bpp = await reader.ReadUInt64();
            resize_levels = await reader.ReadUInt64();
            tile_size = await reader.ReadUInt64();
            requires_pro = await reader.GetS3Bool();
            Property("name", name);
            Property("total_width", total_width.ToString());
            Property("total_height", total_height.ToString());
            Property("dpi", dpi.ToString());
            Property("bpp", bpp.ToString());
            Property("resize_levels", resize_levels.ToString());
            Property("tile_size", tile_size.ToString());
            Property("requires_pro", requires_pro.ToString());
            GroupEnd();
            reader.EndBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite64();
            await writer.S3String64(name);
            await writer.WriteULong(total_width);
            await writer.WriteULong(total_height);
            await writer.WriteULong(dpi);
            await writer.WriteULong(bpp);
            await writer.WriteULong(resize_levels);
            await writer.WriteULong(tile_size);
            await writer.S3Bool(requires_pro);
            await writer.EndBlock64(startpos);
            return;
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
