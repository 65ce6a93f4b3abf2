/*
 * Reads and writes one tile of a tiled picture inside a 64-bit block: resize level, x and y
 * coordinates, a power-of-two flag, a type string, a size value and length-prefixed data bytes.
 * The data is kept exactly as read, and Write emits every field back in the same order.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;
using SkiaSharp;

namespace DraveBex.Studio3
{
    class S3_TiledPictureTile
    {
        long ptr = 0;
        UInt64 resize_level;
        UInt64 x_coordinate;
        UInt64 y_coordinate;
        bool power_2;
        string type;
        UInt64 size;
        byte[] data;

        public S3_TiledPictureTile() { }
        public async Task<S3_TiledPictureTile> Read(Stream reader)
        {
            ptr = await reader.StartBlock64();
            Group("TiledPictureTile");
            resize_level = await reader.ReadUInt64();
            x_coordinate = await reader.ReadUInt64();
            y_coordinate = await reader.ReadUInt64();
            power_2 = await reader.S3Bool();
            type = await reader.S3String64();
            size = await reader.ReadUInt64();
            data = await reader.ReadBytes64len();
            Property("resize_level", resize_level.ToString());
            Property("x_coordinate", x_coordinate.ToString());
            Property("y_coordinate", y_coordinate.ToString());
            Property("power_2", power_2.ToString());
            Property("type", type);
            Property("size", size.ToString());
            // A "zlib" type keeps data still packed, and "rgba" hands data to RawDataSet. Any
            // other type is only stored.
            if (type == "zlib")
            {
                // ZlibData
            } else if (type == "rgba") {
                RawDataSet(data);
            }
            GroupEnd();
            reader.EndBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite64();
            await writer.WriteULong(resize_level);
            await writer.WriteULong(x_coordinate);
            await writer.WriteULong(y_coordinate);
            await writer.S3Bool(power_2);
            await writer.S3String64(type);
            await writer.WriteULong(size);
            // size is written back as it was read, while the length written here comes from data
            // itself, so the two values are not tied together.
            await writer.WriteULong((UInt64)data.Length);
            await writer.WriteBytesAsync(data);
            await writer.EndBlock64(startpos);
            return;
        }

        public SKBitmap AsImage()
        {
            // Builds a new 1×1 opaque RGBA8888 bitmap; the tile's data is not used.
            return new SKBitmap(1, 1, SKColorType.Rgba8888, SKAlphaType.Opaque);
        }

        void RawDataSet(byte[] data)
        {
        }
    }
}
