/*
 * Reads and writes a text internal shape, which is a group of shapes plus text layout data: an
 * origin, two selection ints, wrap settings, attachment data and, in newer blocks, a wrap height,
 * background and border colours and a border thickness. Read fills the fields in block order
 * through readOptionalParams, and Write emits the same order in its longest form. The public
 * properties let the converter set origin, wrap and colours before writing.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;


namespace DraveBex.Studio3
{
    /* Text internal shape
    */
    public class S3_InternalShapeText : S3_InternalShapeGroup
    {
        private bool changed = false;
        private long ptr = 0;

        S3_Vertex origin = new S3_Vertex();
        /// <summary>
        /// psel1 and psel2 have no property; they are kept only so Write can put back the values
        /// read.
        /// </summary>
        int psel1;
        int psel2;
        bool wrap;
        float wrapwidth;
        float wrapheight;

        S3_Color background_colour = new S3_Color();
        S3_Color border_colour = new S3_Color();
        float border_thickness;

        // Optional params
        ulong attachment_source_id;
        /// <summary>
        /// Stays a default vertex unless the block carried one; Write outputs it in either case.
        /// </summary>
        S3_Vertex attachment_text_start = new S3_Vertex();
        bool attachment_reverse;
        float attachment_source_sink;

        public S3_InternalShapeText() { }


        public override async Task Read(Stream reader)
        {
            // The block start is kept in both the base field and ptr; ptr is what the fast paths
            // pass on.
            internalShapePtr = await reader.StartBlockRead();
            ptr = internalShapePtr;
            internalType = (S3_InternalTypes)await reader.ReadByteAsync();

            // Opened before the group is read so the children's log entries nest under this text
            // shape, and closed only after Print.
            S3_Debug.Group("InternalShapeText(" + internalType.ToString() + ")");

            // Group and properties come first in the block; the text fields below follow them.
            await ReadGroupWithShapeProperties(reader);

            await origin.Read(reader);
            psel1 = await reader.ReadInt32();
            psel2 = await reader.ReadInt32();
            wrap = await reader.S3Bool();
            wrapwidth = await reader.ReadSingle();
            await readOptionalParams(reader);
            
            Print();
            S3_Debug.GroupEnd();

            reader.EndBlock();
        }

        private async Task readOptionalParams(Stream reader)
        {
            attachment_source_id = await reader.GetUInt64(0);

            // A flag tells whether an attachment start vertex follows; when it is false nothing
            // more is read for the vertex.
            bool hasstart = await reader.GetS3Bool(); 
            if (hasstart)
            {
                attachment_text_start = await new S3_Vertex().Read(reader);
            }

            attachment_reverse = await reader.GetS3Bool();
            attachment_source_sink = await reader.GetSingle(0);

            //Older versions of the file do not contain the following components,
            //so they are only read when enough data remains in the block.
            if (reader.CheckLimits(42)) //42= 4+1+16+1+16+4 is sum of all the following components
            {
                wrapheight = await reader.GetSingle(0);
                await reader.ReadByteAsync(); //key "unknown1"

                await background_colour.Read(reader);
                await reader.ReadByteAsync(); // key unknown2

                await border_colour.Read(reader); 
                border_thickness = await reader.ReadSingle();
            }
        }

        public override async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            // The type byte is always it_text, not the internalType read from the block.
            await writer.WriteByteAsync((byte)S3_InternalTypes.it_text);
            await WriteGroup(writer, S3_ShapeType.text);
            await origin.Write(writer);
            await writer.WriteInt(psel1);
            await writer.WriteInt(psel2);
            await writer.S3Bool(wrap);
            await writer.WriteSingle(wrapwidth);

            await writer.WriteULong(attachment_source_id);

            // The presence flag is always true, so the start vertex is written even when the
            // source block had none.
            await writer.S3Bool(true);
            await attachment_text_start.Write(writer);

            await writer.S3Bool(attachment_reverse);
            await writer.WriteSingle(attachment_source_sink);

            // The tail that readOptionalParams reads only when enough bytes remain is always
            // written. A block from an older file therefore comes back longer, carrying the zero
            // or default values these fields kept.
            await writer.WriteSingle(wrapheight);
            await writer.WriteByteAsync(0); //null
            await background_colour.Write(writer);
            await writer.WriteByteAsync(0); //null
            await border_colour.Write(writer);
            await writer.WriteSingle(border_thickness);

            await writer.EndBlock(startpos);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write);
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await StreamExtension.FastRead(fastfile, cachefile, ptr, Read);
        }

        /// <summary>
        /// Logs the fields without opening its own group; Read calls it inside the group it opened.
        /// </summary>
        private void Print()
        {
            S3_Debug.Property("origin", origin.ToString());
            S3_Debug.Property("wrap", wrap.ToString());
            S3_Debug.Property("wrapwidth", wrapwidth.ToString());
            S3_Debug.Property("wrapheight", wrapheight.ToString());
            S3_Debug.Property("attachment_source_id", attachment_source_id.ToString());
            S3_Debug.Property("attachment_text_start", attachment_text_start.ToString());
            S3_Debug.Property("attachment_reverse", attachment_reverse.ToString());
            S3_Debug.Property("attachment_source_sink", attachment_source_sink.ToString());
            S3_Debug.Property("colour_background", background_colour.ToString());
            S3_Debug.Property("colour_border", border_colour.ToString());
            S3_Debug.Property("border_thickness", border_thickness.ToString());
        }

        /// <summary>
        /// Set by ConverterSF2SC when exporting; psel1, psel2 and the attachment fields have no
        /// property.
        /// </summary>
        public S3_Vertex Origin { get=>origin; set=>origin=value; }
        public bool Wrap { get => wrap; set => wrap = value; }
        public float WrapWidth { get => wrapwidth; set => wrapwidth = value; }
        public float WrapHeight { get => wrapheight; set => wrapheight = value; }
        public S3_Color BackgroundColour { get => background_colour; set => background_colour = value; }
        public S3_Color BorderColour { get => border_colour; set => border_colour = value; }

        public float BorderThickness { get => border_thickness; set => border_thickness = value; }

    }
}
