/*
 * Reads and writes one version of a tiled picture: a resize level, a tile count stored minus one,
 * then that many tile blocks. All of it sits inside a 64-bit block whose start is kept in ptr for
 * FastRead and FastWrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;

namespace DraveBex.Studio3
{
    class S3_TiledPicturePicture
    {
        bool changed = false;
        long ptr = 0;
        ulong resize_level;
        List<S3_TiledPictureTile> tiles = new List<S3_TiledPictureTile>();

        public S3_TiledPicturePicture() { }
        public async Task<S3_TiledPicturePicture> Read(Stream reader)
        {
            // StartBlock6
            // TiledPicturePicture
            ptr = await reader.StartBlock64();
            Group("TiledPicturePicture");
            UInt64 temp = await reader.ReadUInt64();
            resize_level = temp;
            temp = await reader.ReadUInt64();
            // A stored value of 0 means one tile, and the unchecked add wraps the largest UInt64
            // to 0, giving no tiles. Any count above the bytes left throws, since each tile needs
            // at least one byte.
            UInt64 tileCountRaw = unchecked(temp + 1ul);
            long remaining = Math.Max(0L, reader.Length - reader.Position);
            if (tileCountRaw > (UInt64)remaining)
                throw new InvalidDataException("Tile count exceeds remaining data.");
            int tileCount = (int)tileCountRaw;
            for (int i = 0; i < tileCount; ++i)
            {
                S3_TiledPictureTile tile = await new S3_TiledPictureTile().Read(reader);
                tiles.Add(tile);
            }
            GroupEnd();
            reader.EndBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite64();
            await writer.WriteULong(resize_level);
            // Writes the count back minus one, the inverse of the adjustment in Read.
            await writer.WriteULong((UInt64)tiles.Count - 1ul);
            foreach(S3_TiledPictureTile tile in tiles)
            {
                await tile.Write(writer);
            }
            await writer.EndBlock64(startpos);
        }

        public SKBitmap AsImage()
        {
            // Returns a new 1×1 opaque RGBA8888 bitmap without reading the tiles.
            return new SKBitmap(1, 1, SKColorType.Rgba8888, SKAlphaType.Opaque );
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
