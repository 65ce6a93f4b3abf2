/*
 * Holds one Bezier anchor vertex with two optional control offsets, and reads or writes it on a
 * stream. Read and Write share one layout: the anchor, then for each control a flag followed by a
 * vertex only when that flag is true. With the shape-type flag set, the data sits inside a block
 * and also carries the selection flag and smoothness byte, so the flag passed to Read must match
 * the one used by Write.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;
using SkiaSharp;

namespace DraveBex.Studio3
{
    public class S3_BezierPoint
    {
        public S3_Vertex point = new S3_Vertex();
        public S3_Vertex control1_offset;
        public S3_Vertex control2_offset;
        public bool selected;
        public byte smoothness;


        //---------------------------------------------------------------------------------
        // READ / WRITE
        //---------------------------------------------------------------------------------

        public async Task<S3_BezierPoint> Read(Stream reader, bool readShapeType = false)
        {
            if (readShapeType)
            {
                await reader.StartBlockRead();
            }

            point = await new S3_Vertex().Read(reader);
            // A null offset means the point has no handle on that side; the flag just read decides
            // whether a vertex follows.
            control1_offset = await reader.S3Bool() ? await new S3_Vertex().Read(reader) : null;
            control2_offset = await reader.S3Bool() ? await new S3_Vertex().Read(reader) : null;

            if (readShapeType)
            {
                selected = await reader.S3Bool();
                smoothness = (byte)await reader.ReadByteAsync();
                reader.EndBlock();
            }

            return this;
        }


        public async Task Write(Stream writer, bool writeShapeType = false)
        {
            // Stays 0 when no block is opened; it is only passed to EndBlock inside a block.
            long startpos = 0;
            if (writeShapeType)
            {
                startpos = await writer.StartBlockWrite();
            }

            await point.Write(writer);

            // The presence flag goes before the optional vertex so Read can tell whether to parse
            // one.
            await writer.S3Bool(control1_offset != null);

            if (control1_offset != null)
            {
                await control1_offset.Write(writer);
            }

            await writer.S3Bool(control2_offset != null);

            if (control2_offset != null)
            {
                await control2_offset.Write(writer);
            }

            if (writeShapeType)
            {
                await writer.S3Bool(selected);
                await writer.WriteByteAsync(smoothness);
                await writer.S3Bool(false);
                await writer.EndBlock(startpos);
            }
        }

        public string AsString()
        {
            // Absent offsets are skipped, so a point with only control2 prints the same as one
            // with only control1.
            string result = point.ToString();
            if (control1_offset != null)
                result += "," + control1_offset.ToString();
            if (control2_offset != null)
                result += "," + control2_offset.ToString();
            return result;
        }


        //---------------------------------------------------------------------------------
        // CONSTRUCTORS
        //---------------------------------------------------------------------------------

        public S3_BezierPoint(){ }

        /// <summary>
        /// Both control offsets stay null, giving a point without handles.
        /// </summary>
        public S3_BezierPoint(SKPoint skpoint)
        {
            point = new S3_Vertex(skpoint.X, skpoint.Y);
        }

        public S3_BezierPoint(SKPoint skpoint, SKPoint? skcp1, SKPoint? skcp2)
        {
            point = new S3_Vertex(skpoint.X, skpoint.Y);
            control1_offset = skcp1==null ? null : new S3_Vertex(skcp1.Value);
            control2_offset = skcp2==null ? null : new S3_Vertex(skcp2.Value);
        }

        public SKPoint AsSKPoint()
        {
            // Only the anchor is returned; control offsets are dropped.
            return new SKPoint(point.x, point.y);
        }
    }
}
