/*
 * Reads and writes an advanced rhinestone internal shape as one block layered on the group format.
 * The order is the type byte, the group data, this shape's scalar settings, two optional child
 * shape collections (each behind a presence flag), the style and angle settings, and a counted
 * list of spec strings. Read and Write keep that field order. The same settings can be copied to
 * and from a string dictionary, without the child collections. The block start saved by Read is
 * handed to the fast read and write calls.
 */
using TalnoZo.File;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    /// <summary>
    /// doesn't Really use the  path, uses the shapes and chord and stuff, but wants the group
    /// </summary>
    public class S3_InternalShapeAdvancedRhinestone : S3_InternalShapeGroup
    {
        /// <summary>
        /// Hold the values last read from the block or set through FromDictionary; Write emits them
        /// in the order Read consumes them.
        /// </summary>
        int test1 = 4899815;
        bool on = true;
        S3_ShapeA original_children;
        S3_ShapeA rhinestones;
        string style = "fill";
        float spacing = 1f;
        int rhinestones_angle_pattern = 1;
        float angle_offset = 0f;
        List<string> rhinestones_spec = new List<string>();

        bool changed;
        /// <summary>
        /// Block start position returned by StartBlockRead; FastWriteInternalShape and
        /// FastReadInternalShape pass it on.
        /// </summary>
        long ptr;

        public S3_InternalShapeAdvancedRhinestone() { }

        public async override Task Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            
            // The type byte read here goes into internalType, while Write emits the fixed byte 43
            // at this point.
            var type = await reader.ReadByteAsync();
            internalType = (S3_InternalTypes)type;

            // The group's own data comes before this shape's fields; Write produces it through
            // base.Write at the same place.
            await ReadGroupInit(reader);

            test1 = await reader.ReadInt32();

            on = await reader.S3Bool();

            // A false flag skips the collection and leaves the field as it was.
            if (await reader.S3Bool())
            {
                original_children = new S3_ShapeA();
                await original_children.Read(reader);
            }

            if (await reader.S3Bool())
            {
                rhinestones = new S3_ShapeA();
                await rhinestones.Read(reader);
            }

            style = await reader.S3String();

            spacing = await reader.GetSingle(0f);

            rhinestones_angle_pattern = await reader.GetInt32(0);

            angle_offset = await reader.GetSingle(0f);

            // The list is cleared first so a repeated Read does not append. A count of 0 or less
            // leaves it empty.
            var rspec_size = await reader.GetInt32(0);
            rhinestones_spec.Clear();
            for (int i = 0; i < rspec_size; i++)
                rhinestones_spec.Add(await reader.S3String());

            // Print runs for every shape read, before the block is closed.
            Print();
            reader.EndBlock();
        }

        /// <summary>
        /// Scalar settings and the spec list as strings; the child collections are not included.
        /// The list is joined with commas, so ["a","b"] becomes "a,b".
        /// </summary>
        public Dictionary<string, string> ToDictionary()  {
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["test1"] = test1.ToString();
            values["on"] = on.ToString();
            values["style"] = style;
            values["spacing"] = spacing.ToString();
            values["rhinestones_angle_pattern"] = rhinestones_angle_pattern.ToString();
            values["angle_offset"] = angle_offset.ToString();
            values["rhinestones_spec"] = string.Join(",", rhinestones_spec);
            return values;
        }
        /// <summary>
        /// Reverses ToDictionary by parsing each value straight away. A missing numeric or bool key
        /// leaves valStr null, and the Parse call throws. A missing style key sets style to null.
        /// </summary>
        public void FromDictionary(Dictionary<string,string> parms)  {
            string valStr = "";
            parms.TryGetValue("test1", out valStr);
            test1 = int.Parse(valStr);
            parms.TryGetValue("on", out valStr);
            on = bool.Parse(valStr);
            parms.TryGetValue("style", out style);
            parms.TryGetValue("spacing", out valStr);
            spacing = float.Parse(valStr);
            parms.TryGetValue("rhinestones_angle_pattern", out valStr);
            rhinestones_angle_pattern = int.Parse(valStr);
            parms.TryGetValue("angle_offset", out valStr);
            angle_offset = float.Parse(valStr);
            parms.TryGetValue("rhinestones_spec", out valStr);
            // An empty value keeps the current list. Otherwise the value is split on commas, so
            // "a,b" gives two entries.
            if (valStr != "")
            {
                rhinestones_spec = valStr.Split(",").ToList();
            }
        }

        public async override Task Write(System.IO.Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await writer.WriteByteAsync((byte)43);
            await base.Write(writer);

            await writer.WriteInt(test1);
            await writer.WriteBool(on);

            // Presence flags match the ones Read tests, so a null collection is written as a false
            // flag only.
            await writer.S3Bool(original_children != null);
            if (original_children != null)
            {
                await original_children.Write(writer);
            }

            await writer.S3Bool(rhinestones != null);
            if (rhinestones != null)
            {
                await rhinestones.Write(writer);
            }

            await writer.S3String(style);
            await writer.WriteSingle(spacing);
            await writer.WriteInt(rhinestones_angle_pattern);
            await writer.WriteSingle(angle_offset);

            // The count is written before the strings, matching the count Read loops over.
            await writer.WriteInt(rhinestones_spec.Count);
            foreach (var rspec in rhinestones_spec)
            {
                await writer.WriteString(rspec);
            }

            await writer.EndBlock(startpos);
        }

        public async override Task FastWriteInternalShape(Stream writer)  {
            // Passes the changed flag, the saved block start, Write as the callback, 'I' and this
            // type's char code.
            await writer.FastWrite(changed, ptr, Write, 'I', (char)S3_InternalTypes.it_advancedRhinestone);
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)  {
            var read = await fastfile.FastRead(cachefile, ptr, Read);
        }

        /// <summary>
        /// Never drawn directly.
        /// </summary>
        public override bool canDraw
        {
            get { return false; }
        }

        void Print()
        {
            S3_Debug.Group("InternalShapeAdvancedRhinestone");

            S3_Debug.Property("test1", test1.ToString());
            if (original_children!=null) { S3_Debug.Property("original_children.count", original_children.Count.ToString()); }
            if (rhinestones!=null) { S3_Debug.Property("rhinestones.count", rhinestones.Count.ToString()); }
            S3_Debug.Property("style", style);
            S3_Debug.Property("spacing", spacing.ToString());
            S3_Debug.Property("rhinestones_angle_pattern", rhinestones_angle_pattern.ToString());
            S3_Debug.Property("angle_offset", angle_offset.ToString());
            S3_Debug.Property("rhinestones_spec.count", rhinestones_spec.Count.ToString());

            S3_Debug.GroupEnd();
        }
    }
}
