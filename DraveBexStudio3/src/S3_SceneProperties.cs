/*
 * Reads and writes the scene's document-wide settings block: tool toggles, media, rhinestone
 * options, and the cutter, tray and feed IDs. Read resets part of the state with SetDefaults,
 * reads a short fixed header, then hands the rest to readOptionalParams. readOptionalParams reads
 * fields strictly in Write's order and can stop early at the move_lock check. Write always emits
 * every field, and fields that a Read never reaches keep the values they held before.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{

    public class S3_SceneProperties
    {
        bool changed = false;
        long ptr;

        public string FileName { get; set; } = "Untitled";

        bool show_edit_handles = false;
        S3_MediaType media = new S3_MediaType();

        bool offsetting = false;

        bool calibration = false;

        bool show_shear_handles = false;

        bool auto_apply_knife = true;

        string meta = "";
        string cutter_class_id = "default";
        string default_document_name = "Untitled-1";

        bool show_matrix_copies = false;

        float moveamount = 10;

        int panhandle_mode = 0;

        bool host_has_selected_shapes = false;

        string default_surface_uuid = "";
        int operation = 2;

        float magnet_radius = 0;

        public enum Rhinestones_Mode { Single = 1, Multiple = 2 };
        public enum Rhinestones_Angle_Pattern { None = 0, Standard = 1, Perpendicular = 2, Centre = 3 };

        Rhinestones_Mode rhinestones_mode = Rhinestones_Mode.Single;

        Rhinestones_Angle_Pattern rhinestones_angle_pattern = Rhinestones_Angle_Pattern.None;

        float rhinestones_spacing = 1.0f;
        S3_Vertex move_lock = new S3_Vertex(0, 0);
        float rhinestones_size = 4;
        float freehand_smoothness = 0.5f;

        bool show_origin_handles = false;

        bool print_notes = false;
        bool show_notes = false;

        string rhinestones_style = "edge";

        float rhinestones_angle_offset = 0;

        bool auto_close_freehand_path = false;

        public string TrayID { get { return tray_id; } set { tray_id = value; } }
        string tray_id = "auto";

        public string CutterID { get { return cutter_class_id; } set { cutter_class_id = value; } }

        string feed_id = "";

        bool padlock_locked = false;

        public S3_SceneProperties()
        {
            
        }

        public async Task<S3_SceneProperties> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();

            // SetDefaults runs before any field is read, so the fields up to operation start from
            // known values. Later fields are not reset and keep values from construction or an
            // earlier Read.
            SetDefaults();

            S3_Debug.Group("SceneProperties");

            show_edit_handles = await reader.S3Bool();

            // This float is consumed only to keep the position aligned, and Write puts a fixed
            // 0.0f in the same slot.
            float x = await reader.ReadSingle();

            // A bool flag says whether a media record follows; when it is false, media keeps the
            // object it already holds.
            if (await reader.S3Bool())
                media = await new S3_MediaType().Read(reader);

            await readOptionalParams(reader);

            PrintInfo();

            S3_Debug.GroupEnd();

            reader.EndBlock();
            return this;
        }

        private async Task readOptionalParams(Stream reader)
        {
            // Each Get call here is passed the field's current value, just reset by SetDefaults,
            // as the value to fall back on.
            offsetting = await reader.GetS3Bool(offsetting);
            calibration = await reader.GetS3Bool(calibration);
            show_shear_handles = await reader.GetS3Bool(show_shear_handles);
            auto_apply_knife = await reader.GetS3Bool(auto_apply_knife);
            // The bool here and the string and bool at the next two unstored slots only advance
            // the position; Write fills those slots with false, "default" and false.
            await reader.GetS3Bool(false);
            meta = await reader.GetS3String(meta);
            await reader.GetS3String("");
            default_document_name = await reader.GetS3String(default_document_name);
            await reader.GetS3Bool(false);
            show_matrix_copies = await reader.GetS3Bool(show_matrix_copies);
            moveamount = await reader.GetSingle(moveamount);
            panhandle_mode = await reader.GetInt32(panhandle_mode);
            host_has_selected_shapes = await reader.GetS3Bool(host_has_selected_shapes);
            default_surface_uuid = await reader.GetS3String(default_surface_uuid);
            operation = await reader.GetInt32(operation);
            await reader.GetSingle(0);

            // From here the fallbacks are fixed constants rather than current values, and the
            // int-to-enum casts accept any stored integer without a range check.
            rhinestones_mode = (Rhinestones_Mode)(await reader.GetInt32(0));
            rhinestones_angle_pattern = (Rhinestones_Angle_Pattern)(await reader.GetInt32(0));
            rhinestones_spacing = await reader.GetSingle(0);

            // If fewer than 8 bytes remain for the vertex, the method returns here, and every
            // later field keeps its previous value.
            if (reader.CheckLimits(8))
                move_lock = await new S3_Vertex().Read(reader);
            else
                return;

            rhinestones_size = await reader.GetSingle(0);

            magnet_radius = await reader.GetSingle(0);

            freehand_smoothness = await reader.GetSingle(0);

            show_origin_handles = await reader.GetS3Bool(false);

            print_notes = await reader.GetS3Bool(false);

            show_notes = await reader.GetS3Bool(false);

            rhinestones_style = await reader.GetS3String("");

            rhinestones_angle_offset = await reader.GetSingle(0);

            auto_close_freehand_path = await reader.GetS3Bool(false);

            cutter_class_id = await reader.GetS3String("");

            padlock_locked = await reader.GetS3Bool(false);

            // A second class string may follow, and it replaces cutter_class_id only when it is
            // exactly "cameo4_24" or "cameo5_24". For example, "default" then "cameo5_24" gives
            // "cameo5_24", while "cameo5_24" then "default" also leaves "cameo5_24" because the
            // second value is ignored.
            if (reader.CheckLimits(4))
            {
                string c = await reader.GetS3String("");
                if (c == "cameo4_24" || c == "cameo5_24")
                    cutter_class_id = c;
            }

            // Tray and feed IDs are each read only if at least 4 more bytes remain; otherwise
            // tray_id and feed_id keep their previous values.
            if (reader.CheckLimits(4))
            {
                tray_id = await reader.GetS3String("");
            }

            if (reader.CheckLimits(4))
            {
                feed_id = await reader.GetS3String("");
            }
        }

        public async Task Write(Stream writer)
        {
            // The slot order must match Read and readOptionalParams exactly, since fields are
            // matched by position only.
            var startpos = await writer.StartBlockWrite();

            await writer.S3Bool(show_edit_handles);
            await writer.WriteSingle(0.0f);

            await writer.S3Bool(media != null);
            if (media != null)
                await media.Write(writer);

            await writer.S3Bool(offsetting);
            await writer.S3Bool(calibration);
            await writer.S3Bool(show_shear_handles);
            await writer.S3Bool(auto_apply_knife);
            await writer.S3Bool(false);
            await writer.S3String(meta);
            await writer.S3String("default");
            await writer.S3String(default_document_name);
            await writer.S3Bool(false);
            await writer.S3Bool(show_matrix_copies);
            await writer.WriteSingle(moveamount);
            await writer.WriteInt(panhandle_mode);
            await writer.S3Bool(host_has_selected_shapes);
            await writer.S3String(default_surface_uuid);
            await writer.WriteInt(operation);

            // This 0.0f fills the single slot that readOptionalParams reads with GetSingle(0) and
            // does not store.
            await writer.WriteSingle(0.0f);
            await writer.WriteInt((int)rhinestones_mode);
            await writer.WriteInt((int)rhinestones_angle_pattern);
            await writer.WriteSingle(rhinestones_spacing);

            // move_lock is always written, so blocks written here always contain the whole tail
            // that follows it.
            await move_lock.Write(writer);

            await writer.WriteSingle(rhinestones_size);
            await writer.WriteSingle(magnet_radius);
            await writer.WriteSingle(freehand_smoothness);

            await writer.S3Bool(show_origin_handles);

            await writer.S3Bool(print_notes);

            await writer.S3Bool(show_notes);

            await writer.S3String(rhinestones_style);

            await writer.WriteSingle(rhinestones_angle_offset);

            await writer.S3Bool(auto_close_freehand_path);

            await writer.S3String(cutter_class_id);

            await writer.S3Bool(padlock_locked);

            // cutter_class_id also fills the second class-string slot. On reload it overrides the
            // first copy only if it is one of the two named classes; otherwise the first copy
            // already holds the same value.
            await writer.S3String(cutter_class_id);
            await writer.S3String(tray_id);
            await writer.S3String(feed_id);

            await writer.EndBlock(startpos);
        }

        /// <summary>
        /// Resets only the fields up to operation; the rhinestone, notes, freehand, padlock, tray
        /// and feed fields are left as they are. default_surface_uuid gets a 32-character value
        /// here rather than the empty initializer.
        /// </summary>
        void SetDefaults()
        {
            offsetting = false;

            calibration = false;

            show_shear_handles = false;

            auto_apply_knife = true;

            meta = "";
            cutter_class_id = "default";
            default_document_name = "Untitled-1";

            show_matrix_copies = false;

            moveamount = 10;

            panhandle_mode = 0;

            host_has_selected_shapes = false;

            default_surface_uuid = "00000000000000000000000000000000";
            operation = 2;
        }

        /// <summary>
        /// Logs a subset of fields to the current S3_Debug group; media, show_matrix_copies,
        /// tray_id and feed_id are not logged.
        /// </summary>
        void PrintInfo()
        {
            S3_Debug.Property("show_edit_handles", show_edit_handles.ToString());
            S3_Debug.Property("offsetting", offsetting.ToString());
            S3_Debug.Property("calibration", calibration.ToString());
            S3_Debug.Property("show_shear_handles", show_shear_handles.ToString());
            S3_Debug.Property("auto_apply_knife", auto_apply_knife.ToString());
            S3_Debug.Property("meta", meta.ToString());
            S3_Debug.Property("cutter_class_id", cutter_class_id.ToString());
            S3_Debug.Property("default_document_name", default_document_name.ToString());
            S3_Debug.Property("moveamount", moveamount.ToString());
            S3_Debug.Property("panhandle_mode", panhandle_mode.ToString());
            S3_Debug.Property("host_has_selected_shapes", host_has_selected_shapes.ToString());
            S3_Debug.Property("default_surface_uuid", default_surface_uuid.ToString());
            S3_Debug.Property("operation", operation.ToString());
            S3_Debug.Property("magnet_radius", magnet_radius.ToString());
            S3_Debug.Property("rhinestones_mode", rhinestones_mode.ToString());
            S3_Debug.Property("rhinestones_angle_pattern", rhinestones_angle_pattern.ToString());
            S3_Debug.Property("rhinestones_spacing", rhinestones_spacing.ToString());
            S3_Debug.Property("move_lock", move_lock.ToString());
            S3_Debug.Property("rhinestones_size", rhinestones_size.ToString());
            S3_Debug.Property("freehand_smoothness", freehand_smoothness.ToString());
            S3_Debug.Property("show_origin_handles", show_origin_handles.ToString());
            S3_Debug.Property("print_notes", print_notes.ToString());
            S3_Debug.Property("show_notes", show_notes.ToString());
            S3_Debug.Property("rhinestones_style", rhinestones_style);
            S3_Debug.Property("rhinestones_angle_offset", rhinestones_angle_offset.ToString());
            S3_Debug.Property("auto_close_freehand_path", auto_close_freehand_path.ToString());
            S3_Debug.Property("cutter_class_id", cutter_class_id);
            S3_Debug.Property("padlock_locked", padlock_locked.ToString());
        }


        /// <summary>
        /// ptr is set only by Read, so a FastWrite before any Read passes the default 0.
        /// </summary>
        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write, 'P', 'R');
        }

        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
    }
}
