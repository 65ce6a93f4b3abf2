/*
 * Reads and writes the registration-mark settings block: mark count, type and size, a limit
 * rectangle, four NodeQuad definitions and barcode data. Read takes a fixed run of fields in
 * order, then six trailing fields, each guarded by CheckLimits. Write always emits every field,
 * fixed and trailing, in that same order. PrintInfo logs only the fixed scalar fields.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{


    public class S3_SceneRegmarks
    {
        bool changed = false;
        long ptr;

        /// <summary>
        /// These initial values are what a fresh object writes, and what the trailing fields keep
        /// when Read finds too few bytes for them.
        /// </summary>
        bool regmarks_on = false;
        int s_count = 3;
        bool s_inversion = false;
        int s_type = 1;
        float s_regsize = 20;
        float s_thickness = 0.5f;
        float s_step_size = 100;
        float s_step_direction = 0;
        float limit_minx = 9.9999f;
        float limit_miny = 9.9999f;
        float limit_maxx = 294.8f;
        float limit_maxy = 294.8f;
        /// <summary>
        /// master_defn is stored as text, and the four pdefn_ quads follow it in the stream in the
        /// order absolute, job, media, xywh.
        /// </summary>
        string master_defn = "media";

        S3_NodeQuad pdefn_absolute = new S3_NodeQuad();
        S3_NodeQuad pdefn_job = new S3_NodeQuad();
        S3_NodeQuad pdefn_media = new S3_NodeQuad();
        S3_NodeQuad pdefn_xywh = new S3_NodeQuad();

        bool regmarks_second_on = true;
        int s_barcode_number = 0;
        S3_Vertex s_registration_mark_offset = new S3_Vertex();
        ulong s_barcode = 0;
        bool s_barcode_derive_from_lines = false;
        bool disable_limit_rect = false;

        public S3_SceneRegmarks()
        {
            
        }

        public async Task<S3_SceneRegmarks> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("SceneRegMarks");

            regmarks_on = await reader.S3Bool();
            s_count = await reader.ReadInt32();
            s_inversion = await reader.S3Bool();
            s_type = await reader.ReadInt32();
            s_regsize = await reader.ReadSingle();
            s_thickness = await reader.ReadSingle();
            s_step_size = await reader.ReadSingle();
            s_step_direction = await reader.ReadSingle();
            limit_minx = await reader.ReadSingle();
            limit_miny = await reader.ReadSingle();
            limit_maxx = await reader.ReadSingle();
            limit_maxy = await reader.ReadSingle();
            master_defn = await reader.S3String();

            // Each quad is read into a new object that replaces the initializer's, and Read and
            // Write must keep the same four-quad order.
            pdefn_absolute = await new S3_NodeQuad().Read(reader);
            pdefn_job = await new S3_NodeQuad().Read(reader);
            pdefn_media = await new S3_NodeQuad().Read(reader);
            pdefn_xywh = await new S3_NodeQuad().Read(reader);

            // Each guard passes the byte count of the value it protects: 1 before a bool, 4 before
            // the Int32, and 8 before the vertex and the UInt64. A failed guard leaves only that
            // field unchanged, and the next guard is still tried.
            if (reader.CheckLimits(1))
                regmarks_second_on = await reader.S3Bool();

            if (reader.CheckLimits(4))
                s_barcode_number = await reader.ReadInt32();

            if (reader.CheckLimits(8))
                s_registration_mark_offset = await new S3_Vertex().Read(reader);

            if (reader.CheckLimits(8))
                s_barcode = await reader.ReadUInt64();

            if (reader.CheckLimits(1))
                s_barcode_derive_from_lines = await reader.S3Bool();

            if (reader.CheckLimits(1))
                disable_limit_rect = await reader.S3Bool();

            PrintInfo();

            S3_Debug.GroupEnd();

            reader.EndBlock();
            return this;
        }

        public async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await writer.S3Bool(regmarks_on);
            await writer.WriteInt(s_count);
            await writer.S3Bool(s_inversion);
            await writer.WriteInt(s_type);
            await writer.WriteSingle(s_regsize);
            await writer.WriteSingle(s_thickness);
            await writer.WriteSingle(s_step_size);
            await writer.WriteSingle(s_step_direction);
            await writer.WriteSingle(limit_minx);
            await writer.WriteSingle(limit_miny);
            await writer.WriteSingle(limit_maxx);
            await writer.WriteSingle(limit_maxy);
            await writer.S3String(master_defn);

            await pdefn_absolute.Write(writer);
            await pdefn_job.Write(writer);
            await pdefn_media.Write(writer);
            await pdefn_xywh.Write(writer);

            // The trailing fields are always written, so blocks written here always contain every
            // field that Read guards.
            await writer.S3Bool(regmarks_second_on);

            await writer.WriteInt(s_barcode_number);
            await s_registration_mark_offset.Write(writer);
            // The cast keeps the 64-bit pattern in C#'s default unchecked context, so
            // ulong.MaxValue goes out as -1 and ReadUInt64 turns it back into ulong.MaxValue.
            await writer.WriteLong((long)s_barcode);
            await writer.S3Bool(s_barcode_derive_from_lines);
            await writer.S3Bool(disable_limit_rect);

            await writer.EndBlock(startpos);
        }




        /// <summary>
        /// RegMarksOn is the only public property here, and it maps to regmarks_on, the first field
        /// in the block.
        /// </summary>
        public bool RegMarksOn
        {
            get { return regmarks_on; }
            set { regmarks_on = value; }
        }

        /// <summary>
        /// Covers the fields from regmarks_on through master_defn; the quads and trailing fields
        /// are not logged.
        /// </summary>
        private void PrintInfo()
        {
            S3_Debug.Property("RegMarksOn",             regmarks_on.ToString());
            S3_Debug.Property("s_Count",                s_count.ToString());
            S3_Debug.Property("s_inversion",            s_inversion.ToString());
            S3_Debug.Property("s_type",                 s_type.ToString());
            S3_Debug.Property("s_regsize",              s_regsize.ToString());
            S3_Debug.Property("s_thickness",            s_thickness.ToString());
            S3_Debug.Property("s_step_size",            s_step_size.ToString());
            S3_Debug.Property("s_step_direction",       s_step_direction.ToString());
            S3_Debug.Property("limit_minx",             limit_minx.ToString());
            S3_Debug.Property("limit_miny",             limit_miny.ToString());
            S3_Debug.Property("limit_maxx",             limit_maxx.ToString());
            S3_Debug.Property("limit_maxy",             limit_maxy.ToString());
            S3_Debug.Property("master_defn",            master_defn);
        }
    }
}
