/*
 * Extension methods that read and write a binary format over any Stream: fixed-size numbers in
 * BitConverter's machine byte order, one-byte booleans, length-prefixed ASCII strings and
 * size-prefixed blocks. Writers open a block with StartBlockWrite, which leaves a zero size
 * placeholder, and EndBlock back-patches the size measured from the placeholder's own start.
 * Readers push the matching end with StartBlockRead and later seek there with EndBlock. The Get*
 * readers check the top of a static end stack shared by every stream, so they need an open block
 * and fall back to a default rather than read past its end. The *RW methods and SCPoint.ReadWrite
 * use one path for both directions, chosen by whether the stream can read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SkiaSharp;
using System.Threading.Tasks;

namespace TalnoZo.File
{
    public static class StreamExtension
    {
        #region Reader

        /// <summary>
        /// Ends of the open read blocks, innermost on top; StartBlockRead and StartBlock64 push and
        /// the reader EndBlock pops, so opens and ends must pair in nesting order. Being static, it
        /// is shared by every stream.
        /// </summary>
        private static Stack<long> endPtrs = new Stack<long>();
        /// <summary>
        /// Base that FastWrite adds to each cache pointer it stores; it keeps its value until
        /// setOffsetPtr changes it.
        /// </summary>
        private static long offsetPtr = 0;

        private const bool Async = true;

        /// <summary>
        /// Reads into bytes when the stream can read, otherwise writes them; a stream that can do
        /// both is read. The same array comes back, so callers decode it only when reading.
        /// </summary>
        public static async Task<Byte[]> BytesRW(this Stream stream, Byte[] bytes)
        {
            if (stream.CanRead)
                await stream.ReadAsync(bytes, 0, bytes.Length);
            else if (stream.CanWrite)
                await stream.WriteAsync(bytes, 0, bytes.Length);
            return bytes;
        }

        public static async Task<byte> ByteRW(this Stream stream, Byte val)
        {
            var res = new byte[1] { val };
            await stream.BytesRW(res);
            return stream.CanRead ? res[0] : val;
        }

        public static async Task<float> SingleRW(this Stream stream, Single val)
        {
            // Reading decodes the four bytes just filled; writing sends the encoded bytes and
            // echoes val, so callers can assign the result either way.
            byte[] tx = await stream.BytesRW(BitConverter.GetBytes(val));
            return stream.CanRead ? BitConverter.ToSingle(tx) : val;
        }

        public static async Task<int> IntegerRW(this Stream stream, int val)
        {
            byte[] tx = await stream.BytesRW(BitConverter.GetBytes(val));
            return stream.CanRead ? BitConverter.ToInt32(tx) : val;
        }

        public static async Task<Int64> LongRW(this Stream stream, Int64 val)
        {
            byte[] tx = await stream.BytesRW(BitConverter.GetBytes(val));
            return stream.CanRead ? BitConverter.ToInt64(tx) : val;
        }

        public static async Task<SKPoint> SKPointRW(this Stream stream, SKPoint val)
        {
            // X then Y, four bytes each.
            var x = await stream.SingleRW(val.X);
            var y = await stream.SingleRW(val.Y);
            return new SKPoint(x, y);
        }

        public static void setOffsetPtr(this Stream reader, Int64 offsetptr)
        {
            offsetPtr = offsetptr;
        }

        public static void SeekOffset(this Stream reader, Int64 offset)
        {
            reader.Seek(offset, SeekOrigin.Begin);
        }

        /// <summary>
        /// Only a byte of exactly 1 is true; 2 or 255 read as false.
        /// </summary>
        public static async Task<bool> S3Bool(this Stream reader)
        {
            Byte[] res = new byte[1];
            await reader.ReadAsync(res, 0, 1);
            return res[0] == 1;
        }

        public static Int64 GetPos(this Stream reader, Int64 offset)
        {
            return reader.Position + offset;
        }

        public static bool InBounds(this Stream reader, Int64 endptr)
        {
            return reader.Position <= endptr;
        }

        public static async Task<float> ReadSingle(this Stream reader)
        {
            byte[] bytes = new byte[4];
            // With throwOnEndOfStream false, a short stream leaves the missing bytes zero instead
            // of throwing.
            await reader.ReadAtLeastAsync(bytes, 4, false);
            return BitConverter.ToSingle(bytes, 0);
        }

        public static async Task<SKPoint> ReadSKPoint(this Stream reader)
        {
            // Goes through GetSingle, so a block must be open, and a coordinate past its end reads
            // as 0.
            float x = await reader.GetSingle();
            float y = await reader.GetSingle();
            return new SKPoint(x, y);
        }

        public static async Task<int> ReadInt32(this Stream reader)
        {
            byte[] bytes = new byte[4];
            await reader.ReadAtLeastAsync(bytes, 4, false);
            return BitConverter.ToInt32(bytes, 0);
        }

        public static async Task<Int64> ReadInt64(this Stream reader)
        {
            byte[] bytes = new byte[8];
            await reader.ReadAtLeastAsync(bytes, 8, false);
            return BitConverter.ToInt64(bytes, 0);
        }

        public static async Task<UInt64> ReadUInt64(this Stream reader)
        {
            Byte[] bytes = new byte[8];
            await reader.ReadAtLeastAsync(bytes, 8, false);
            return BitConverter.ToUInt64(bytes, 0);
        }

        public static async Task<Byte[]> ReadBytes64len(this Stream reader)
        {
            // Eight-byte unsigned count narrowed to int; zero or a negative int gives an empty
            // array without reaching CheckReadLength.
            int count = (int)await reader.ReadUInt64();
            if (count <= 0) return new byte[0];
            return await reader.ReadBytesAsync(count);
        }

        public static bool CheckLimits(this Stream reader, int size)
        {
            // True when size more bytes fit before the innermost block end: with end 116 and size
            // 4, position 112 passes and 113 fails.
            var end = endPtrs.Peek();
            return reader.Position <= end - size;
        }
        
        private static void CheckReadLength(this Stream reader, Int64 size)
        {
            // Negative sizes always fail; the remaining-length check needs a seekable stream, so
            // for others only the sign is checked.
            if (size < 0 || (reader.CanSeek && size > reader.Length - reader.Position))
                throw new InvalidDataException($"Invalid data length {size} at position {(reader.CanSeek ? reader.Position : -1)}.");
        }

        public static async Task<byte[]> ReadBytesAsync(this Stream reader, int size)
        {
            reader.CheckReadLength(size);
            var bytes = new Byte[size];
            int read = 0;
            // ReadAsync may return fewer bytes than asked, so keep reading; at end of stream the
            // rest of the array stays zero.
            while (read < size)
            {
                int n = await reader.ReadAsync(bytes, read, size - read);
                if (n == 0) break;
                read += n;
            }
            return bytes;
        }

        public static async Task<Byte> ReadByteAsync(this Stream reader)
        {
            var bytes = new Byte[1];
            await reader.ReadAsync(bytes, 0, 1);
            return bytes[0];
        }

        public static async Task<bool> GetS3Bool(this Stream reader, bool Default = false)
        {
            // Each Get* reader returns Default when its value would cross the innermost block end;
            // with end 116 a bool is read up to position 115, an Int32 up to 112.
            var end = endPtrs.Peek();
            return reader.Position <= end - 1 ? await reader.S3Bool() : Default;
        }

        public static async Task<UInt64> GetUInt64(this Stream reader, UInt64 Default = 0)
        {
            var end = endPtrs.Peek();
            return reader.Position <= end - 8 ? await reader.ReadUInt64() : Default;
        }

        public static async Task<int> GetInt32(this Stream reader, int Default = 0)
        {
            var end = endPtrs.Peek();
            return reader.Position <= end - 4 ? await reader.ReadInt32() : Default;
        }

        public static async Task<float> GetSingle(this Stream reader, float Default = 0.0f)
        {
            var end = endPtrs.Peek();
            return reader.Position <= end - 4 ? await reader.ReadSingle() : Default;
        }

        public static async Task<String> GetS3String(this Stream reader, string Default = "")
        {
            var end = endPtrs.Peek();
            // Only the four-byte length is checked against the block end, not the characters after
            // it.
            return reader.Position <= end - 4 ? await reader.S3String() : Default;
        }

        public static async Task<String> S3String(this Stream reader)
        {
            // Int32 character count then ASCII bytes, the layout the writer S3String produces.
            int len = await reader.ReadInt32();
            Byte[] bytes = await reader.ReadBytesAsync(len);
            return Encoding.ASCII.GetString(bytes);
        }

        public static async Task<String> S3String64(this Stream reader)
        {
            UInt64 rawLen = await reader.ReadUInt64();
            // A length above Int32.MaxValue cannot size a byte array, so it is rejected before the
            // cast.
            if (rawLen > Int32.MaxValue)
                throw new InvalidDataException($"Invalid string length {rawLen}.");
            int len = (Int32)rawLen;
            Byte[] bytes = await reader.ReadBytesAsync(len);
            return Encoding.ASCII.GetString(bytes);
        }

        public static async Task<Int64> StartBlockRead(this Stream reader)
        {
            // Returns where the block starts; the stored size counts from that position, size
            // field included, so a block at 100 with size 16 ends at 116.
            Int64 pos = reader.Position;
            int blocksize = await reader.ReadInt32();
            endPtrs.Push(pos + blocksize);
            return pos;
        }

        public static void EndBlock(this Stream reader)
        {
            // Seeking to the recorded end skips any part of the block that was not read, so
            // readers may ignore trailing fields.
            Int64 e = endPtrs.Pop();
            reader.Seek(e, SeekOrigin.Begin);
        }

        public static async Task<Int64> StartBlock64(this Stream reader)
        {
            Int64 pos = reader.Position;
            Int64 blocksize = (Int64)await reader.ReadUInt64();
            endPtrs.Push(pos + blocksize);
            return pos;
        }

        public static async Task<Int64> EndPtr(this Stream reader)
        {
            // Unlike StartBlockRead, the size counts from after the four-byte field and nothing is
            // pushed.
            int size = await reader.ReadInt32();
            return reader.Position + size;
        }

        public static void MoveTo(this Stream reader, Int64 ptr)
        {
            reader.Seek(ptr, SeekOrigin.Begin);
        }

        public static async Task<Byte[]> CopyBytesTo(this Stream reader, Int64 endPtr)
        {
            Int64 startpos = reader.Position;
            // Reads everything from the current position up to endPtr; an endPtr behind the
            // position gives a negative size, which CheckReadLength rejects.
            var size = (int)(endPtr - startpos);
            return await reader.ReadBytesAsync(size);
        }

        public static async Task<Byte[]> CopyBlock(this Stream reader)
        {
            // Returns the whole block with its size field: the size is read, the position
            // restored, then size bytes taken, leaving the stream at the block end.
            Int64 startpos = reader.Position;
            int size = await reader.ReadInt32();
            reader.MoveTo(startpos);
            return await reader.ReadBytesAsync(size);
        }

        public static async Task<Byte[]> PeekBytes(this Stream reader, int number)
        {
            // Position is restored, so the next read starts at the same byte.
            Int64 thispos = reader.Position;
            var bytes = await reader.ReadBytesAsync(number);
            reader.MoveTo(thispos);
            return bytes;
        }

        public static async Task<Byte> PeekByte(this Stream reader, int offset = 0)
        {
            Int64 thispos = reader.Position;
            reader.MoveTo(thispos + offset);
            var b = await reader.ReadBytesAsync(1);
            reader.MoveTo(thispos);
            return b[0];
        }

        public static async Task<byte> PeekBlockType(this Stream reader)
        {
            // The type byte follows the four-byte size; position is restored afterward.
            Int64 thispos = reader.Position;
            await reader.ReadInt32();
            var v = await reader.ReadByteAsync();
            reader.MoveTo(thispos);
            return v;
        }

        public static async Task<bool> FastRead(this Stream fastfile, Stream cachefile, Int64 ptr, Func<Stream, Task> Read)
        {
            // Mirrors FastWrite's layout: two type bytes (read and dropped), the changed flag,
            // then either the record itself or an eight-byte cache pointer. The cached record is
            // read only when that pointer is positive and equals ptr; otherwise nothing more is
            // read. The flag is returned, not whether anything was loaded.
            var type1 = await fastfile.ReadByteAsync();
            var type2 = await fastfile.ReadByteAsync();

            bool changed = await fastfile.S3Bool();
            if (changed) // Reads normally
            {
                await Read(fastfile);
            }
            else // Loads from pregenerated cache
            {
                Int64 by = await fastfile.ReadInt64();
                if (by > 0 && ptr == by)
                {
                    cachefile.Seek(ptr, SeekOrigin.Begin);
                    await Read(cachefile);
                }
            }
            return changed;
        }
        #endregion

        #region Writer

        public static async Task WriteBytesAsync(this Stream writer, byte[] b)
        {
            await writer.WriteAsync(b, 0, b.Length);
        }

        public static async Task WriteByteAsync(this Stream writer, byte v)
        {
            var b = new byte[] { v };
            await writer.WriteAsync(b, 0, 1);
        }

        public static async Task WriteInt(this Stream writer, int v)
        {
            await writer.WriteBytesAsync(BitConverter.GetBytes(v));
        }

        public static async Task WriteULong(this Stream writer, UInt64 v)
        {
            await writer.WriteBytesAsync(BitConverter.GetBytes(v));
        }

        public static async Task WriteLong(this Stream writer, Int64 v)
        {
            await writer.WriteBytesAsync(BitConverter.GetBytes(v));
        }

        public static async Task WriteSingle(this Stream writer, float v)
        {
            await writer.WriteBytesAsync(BitConverter.GetBytes(v));
        }

        public static async Task WriteString(this Stream writer, string v)
        {
            byte[] b = Encoding.ASCII.GetBytes(v);
            await writer.WriteBytesAsync(b);
        }

        public static async Task<Int64> StartBlockWrite(this Stream writer)
        {
            // Writes a zero size placeholder and returns its position, which EndBlock needs.
            Int64 startpos = writer.Position;
            await writer.WriteInt(0);
            return startpos;
        }

        public static async Task<Int64> StartBlockWrite64(this Stream writer)
        {
            Int64 startpos = writer.Position;
            await writer.WriteULong(0);
            return startpos;
        }

        public static async Task EndBlock(this Stream writer, Int64 startpos)
        {
            // Back-patches the size as the bytes from startpos to here, placeholder included, then
            // returns to the end; for startpos 100 and end 116 it writes 16, the value
            // StartBlockRead adds back.
            Int64 endpos = writer.Position;
            writer.Position = startpos;

            Int64 blocksize = endpos - startpos;
            await writer.WriteInt((int)blocksize);

            writer.Position = endpos;
        }

        public static async Task EndBlock64(this Stream writer, Int64 startpos)
        {
            Int64 endpos = writer.Position;
            writer.Position = startpos;

            Int64 blocksize = endpos - startpos;
            await writer.WriteULong((UInt64)blocksize);

            writer.Position = endpos;
        }

        public static async Task S3Bool(this Stream writer, bool value)
        {
            // Writes 1 or 0, the bytes the reader S3Bool tells apart.
            byte[] b = new byte[1] { (byte)(value ? 1 : 0) };
            await writer.WriteAsync(b, 0, 1);
        }

        public static async Task WriteBool(this Stream writer, bool value)
        {
            byte[] b = new byte[1] { (byte)(value ? 1 : 0) };
            await writer.WriteAsync(b, 0, 1);
        }

        public static async Task S3String(this Stream writer, string str)
        {
            // The prefix is the character count; for ASCII text that equals the byte count
            // S3String reads back.
            await writer.WriteInt(str.Length);
            await writer.WriteString(str);
        }

        public static async Task S3String64(this Stream writer, string str)
        {
            await writer.WriteULong((UInt64)str.Length);
            await writer.WriteString(str);
        }

        public static void SeekOffset(this Stream writer, int offset)
        {
            writer.Seek(offset, SeekOrigin.Begin);
        }

        public static async Task FastWrite(this Stream writer, bool changed, Int64 ptr, Func<Stream, Task> Write, char c = '?', char d = '?')
        {
            // Writes c and d as single bytes and then the flag; an unchanged record stores only
            // ptr plus offsetPtr, a changed one is written in full through Write.
            await writer.WriteByteAsync((byte)c);
            await writer.WriteByteAsync((byte)d);

            await writer.S3Bool(changed);
            if (!changed)
            {
                await writer.WriteLong(ptr + offsetPtr);
            }
            if (changed)
            {
                await Write(writer);
            }
        }
        #endregion
    }
}
