/*
 * Reads and writes one Bezier node block: the anchor vertex, two optional control offsets each
 * preceded by a presence flag, a selected flag and a smoothness byte. It also offers string and
 * SkiaSharp views of the node.
 */
using System;
using System.Threading.Tasks;
using TalnoZo.File;
using SkiaSharp;

namespace DraveBex.Studio3
{
    public class S3_ShapeBezierPoint
    {

        public S3_ShapeBezierPoint_Props props = new S3_ShapeBezierPoint_Props();

        public S3_ShapeBezierPoint()
        {
        }

        public async Task<S3_ShapeBezierPoint> Read(System.IO.Stream reader)
        {
            await reader.StartBlockRead();

            props.point = await new S3_Vertex().Read(reader);
            // A false flag leaves the control offset null, and Write, AsString and SKbezpoint all
            // test for that.
            props.control1_offset = await reader.S3Bool() ? await new S3_Vertex().Read(reader) : null;
            props.control2_offset = await reader.S3Bool() ? await new S3_Vertex().Read(reader) : null;
            props.selected = await reader.S3Bool();
            props.smoothness = await reader.ReadByteAsync();

            reader.EndBlock();

            return this;
        }

        public async Task Write(System.IO.Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await props.point.Write(writer);
            await writer.S3Bool(!(props.control1_offset is null));
            if (props.control1_offset != null)
            {
                await props.control1_offset.Write(writer);
            }
            await writer.S3Bool(!(props.control2_offset is null));
            if (props.control2_offset != null)
            {
                await props.control2_offset.Write(writer);
            }

            await writer.S3Bool(props.selected);
            await writer.WriteByteAsync(props.smoothness);
            // Write appends a final false flag after the smoothness byte, which Read does not
            // consume.
            await writer.S3Bool(false);

            await writer.EndBlock(startpos);
        }

        public string AsString()
        {
            string str = props.point.ToString();

            if (props.control1_offset is object)
                str += ",cp1(" + props.control1_offset.x + "," + props.control1_offset.y + ")";

            if (props.control2_offset is object)
                str += ",cp2(" + props.control2_offset.x + "," + props.control2_offset.y + ")";

            return str;
        }

        /// <summary>
        /// Emits only the anchor point; the control offsets are left out.
        /// </summary>
        public string AsSVG()
        {
            string str = props.point.ToString();

            return str;
        }

        /// <summary>
        /// Converts only the anchor and ignores the control offsets.
        /// </summary>
        public SKPoint AsSKPoint()
        {
            return new SKPoint(props.point.x, props.point.y);
        }

    }
}
