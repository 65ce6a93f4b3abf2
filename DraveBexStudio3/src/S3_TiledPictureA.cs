/*
 * Keeps a set of tiled pictures keyed by id and reads or writes them as one 64-bit block: a count
 * stored minus one, then each picture's block. While reading, the id of each upcoming picture is
 * peeked first. Only the first picture with a given id is kept; later ones are still read so the
 * stream moves past them. Pictures can also be added through AddTiledPicture or SetTiledPictures,
 * and are exposed as SKImages or as a position in enumeration order.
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
    public class S3_TiledPictureA
    {
        bool changed = false;
        long ptr = 0;
        private Dictionary<string, S3_TiledPicture> tiledPictures = new Dictionary<string, S3_TiledPicture>();

        public S3_TiledPictureA() { }
        public async Task Read(Stream reader)
        {
            ptr = await reader.StartBlock64();
            Group("TiledPictureA");
            UInt64 pic_count_raw = await reader.ReadUInt64();
            // The stored value is one less than the count, so 0 means one picture. The unchecked
            // add turns the largest UInt64 into 0, meaning no pictures.
            int tiledPicCount = CheckedCount(reader, unchecked(pic_count_raw + 1ul));
            Property("TiledPictureCount", tiledPicCount.ToString());
            if (tiledPicCount > 0) {
                for (int i = 0; i < tiledPicCount; ++i) {
                    if (!tiledPictures.ContainsKey(await checkTiledPictureID(reader)))
                    {
                        S3_TiledPicture tp = await new S3_TiledPicture().ReadInit(reader);
                        tiledPictures.Add(tp.ToString(), tp);
                    }
                    else
                    {
                        await new S3_TiledPicture().ReadInit(reader);
                    }
                }
            }
            GroupEnd();
            reader.EndBlock();
        }

        /// <summary>
        /// Throws when the count exceeds the bytes still in the stream, since each item needs at
        /// least one byte. Math.Max keeps the remainder at zero if Position is past Length.
        /// </summary>
        private static int CheckedCount(Stream reader, UInt64 count)
        {
            long remaining = Math.Max(0L, reader.Length - reader.Position);
            if (count > (UInt64)remaining)
                throw new InvalidDataException("Item count exceeds remaining data.");
            return (int)count;
        }

        public void AddTiledPicture(S3_TiledPicture tiledpic) {
            // TryAdd leaves an existing entry in place, so a second picture with the same id is
            // dropped without error.
            tiledPictures.TryAdd(tiledpic.ToString(), tiledpic);
        }

        private async Task<string> checkTiledPictureID(Stream reader)
        {
            // Reads past the 64-bit value at the start of the next picture's block and then its
            // name, and returns to startpos so ReadInit sees the block from its beginning. The
            // name is converted the same way TiledPicture.ReadInit builds its id, so the result
            // matches the dictionary key.
            long startpos = reader.Position;
            UInt64 tiledPicLen = await reader.ReadUInt64();
            string name = await reader.S3String64();
            string tiledPicID = UTF8Encoding.UTF8.GetString(UTF8Encoding.Default.GetBytes(name));
            reader.SeekOffset(startpos);
            return tiledPicID;
        }

        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite64();
            await writer.WriteULong((UInt64)tiledPictures.Count - 1ul);
            if (tiledPictures.Count > 0) {
                foreach (KeyValuePair<string, S3_TiledPicture> tiledpic in tiledPictures) {
                    await tiledpic.Value.Write(writer);
                }
            }
            await writer.EndBlock64(startpos);
        }

        // Get a texture id for FillType texture
        public int GetImageRefByID(string id) {
            // Counts the entries before the match in enumeration order. With keys a, b, c, id b
            // gives 1, and an id not present gives the full count, here 3.
            int ss_list_index = 0;
            foreach (KeyValuePair<string, S3_TiledPicture> tiledpic in tiledPictures) {
                if (tiledpic.Key == id) break;
                ss_list_index++;
            }
            return ss_list_index;
        }

        public Dictionary<string, SKImage> AsSKImageArray() {
            Dictionary<string, SKImage> SKImages = new Dictionary<string, SKImage>();
            foreach(KeyValuePair<string, S3_TiledPicture> tiledpic in tiledPictures) {
                SKBitmap bitmap = tiledpic.Value.bitmap;
                SKImages.Add(tiledpic.Key, SKImage.FromBitmap(bitmap));
            }

            return SKImages;
        }

        public void SetTiledPictures(Dictionary<string, SKImage> images) {
            // Replaces every existing picture. Each new one is built from its image and starts
            // with no versions.
            tiledPictures = new Dictionary<string, S3_TiledPicture>();
            foreach( KeyValuePair<string, SKImage> image in images) {
                S3_TiledPicture tiledpic = new S3_TiledPicture(image.Key, SKBitmap.FromImage(image.Value));
                tiledPictures.Add(image.Key, tiledpic);
            }

            return;
        }

        public int Count() {
            return tiledPictures.Count;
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
