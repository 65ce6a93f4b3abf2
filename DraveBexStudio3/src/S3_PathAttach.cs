/*
 * Holds how something is attached along a path: parameters for two attachment points, orientation,
 * sink, reversal, a source id, step settings, angles and a repeat count. Read parses the block in
 * three groups and stops early when the block has no room for the next group, which leaves those
 * fields at their defaults. Write always emits all three groups in the same order, so a short
 * block that was read in is written back at full length. Print logs the fields only after a
 * complete read.
 */
using TalnoZo.File;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_PathAttach
    {
        private float angle_start;
        private float angle_incremental;
        private int step_mode;
        private float attachment_p1_param;
        private float attachment_p2_param;
        private int orientation;
        private float attachment_sink;
        private bool attachment_reverse;
        private ulong attachment_source_id;
        private float step_param;
        /// <summary>
        /// This is the default for a block that ends early, along with 1 for the repeat count
        /// below; the angles and step_mode fall back to zero.
        /// </summary>
        private bool perpendicular_to_curve = true;
        private int integer_number_of_repeats = 1;

        public S3_PathAttach()
        {
        }

        public async Task Read(Stream reader)
        {
            // The returned position is not kept, unlike in the shape classes, and EndBlock is
            // called on every exit path to close the block.
            await reader.StartBlockRead();

            attachment_p1_param = await reader.GetSingle();
            attachment_p2_param = await reader.GetSingle();
            orientation = await reader.GetInt32();
            attachment_sink = await reader.GetSingle();
            attachment_reverse = await reader.S3Bool();
            attachment_source_id = await reader.GetUInt64();
            step_param = await reader.GetSingle();

            // CheckLimits guards the second group, and if it fails, perpendicular_to_curve stays
            // true and both angles stay 0.
            if (!reader.CheckLimits(9))
            {
                reader.EndBlock();
                return;
            }

            perpendicular_to_curve = await reader.S3Bool();
            angle_start = await reader.GetSingle();
            angle_incremental = await reader.GetSingle();

            // If this check fails, step_mode stays 0, integer_number_of_repeats stays 1 and Print
            // is skipped.
            if (!reader.CheckLimits(4))
            {
                reader.EndBlock();
                return;
            }

            step_mode = await reader.GetInt32();
            integer_number_of_repeats = await reader.GetInt32();

            Print();
            reader.EndBlock();
        }

        private void Print()
        {
            S3_Debug.Group("S3_PathAttach");
            S3_Debug.Property("attachment_p1_param", attachment_p1_param.ToString());
            S3_Debug.Property("attachment_p2_param", attachment_p2_param.ToString());
            S3_Debug.Property("orientation", orientation.ToString());
            S3_Debug.Property("attachment_sink", attachment_sink.ToString());
            S3_Debug.Property("attachment_reverse", attachment_reverse.ToString());
            S3_Debug.Property("attachment_source_id", attachment_source_id.ToString());
            S3_Debug.Property("step_param", step_param.ToString());

            S3_Debug.Property("perpendicular_to_curve", perpendicular_to_curve.ToString());
            S3_Debug.Property("angle_start", angle_start.ToString());
            S3_Debug.Property("angle_incremental", angle_incremental.ToString());
            S3_Debug.Property("step_mode", step_mode.ToString());
            S3_Debug.Property("integer_number_of_repeats", integer_number_of_repeats.ToString());

            S3_Debug.GroupEnd();
        }

        public async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await writer.WriteSingle(attachment_p1_param);
            await writer.WriteSingle(attachment_p2_param);
            await writer.WriteInt(orientation);
            await writer.WriteSingle(attachment_sink);
            await writer.S3Bool(attachment_reverse);
            await writer.WriteULong(attachment_source_id);
            await writer.WriteSingle(step_param);

            // These fields are written every time, in the order Read expects after its limit
            // checks.
            await writer.S3Bool(perpendicular_to_curve);
            await writer.WriteSingle(angle_start);
            await writer.WriteSingle(angle_incremental);

            await writer.WriteInt(step_mode);
            await writer.WriteInt(integer_number_of_repeats);

            await writer.EndBlock(startpos);
        }
    }
}
