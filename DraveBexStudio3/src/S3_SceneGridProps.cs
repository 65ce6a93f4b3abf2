/*
 * Carries a grid's spacing, division counts, flags, style and up to two colours, and reads or
 * writes them as a run of values with no block of its own, so the caller supplies the enclosing
 * block. Read always takes the first colour but takes the second only when CheckLimits(16) passes.
 * Write skips either colour when it is null.
 */
using System.IO;
using System.Threading.Tasks;
using static System.Math;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_SceneGridProps
    {
        public async Task Read(Stream reader)
        {
            spacing = await reader.ReadSingle();
            divisions = await reader.ReadInt32();
            subdivisions = await reader.ReadInt32();
            visible = await reader.S3Bool();
            locked = await reader.S3Bool();
            style = await reader.S3String();
            colour = await new S3_Color().Read(reader);
            // When the check fails, secondcolour keeps its previous value, which is null on a new
            // instance.
            if (reader.CheckLimits(16))
            {
               secondcolour = await new S3_Color().Read(reader);
            }
        }
        public async Task Write(Stream writer)
        {
            await writer.WriteSingle(spacing);
            await writer.WriteInt(divisions);
            await writer.WriteInt(subdivisions);
            await writer.S3Bool(visible);
            await writer.S3Bool(locked);
            await writer.S3String(style);
            if(colour != null) {
                await colour.Write(writer);
            }
            if (secondcolour != null)
            {
                await secondcolour.Write(writer);
            }
        }
        /// <summary>
        /// Expects style and colour to be set, as they are after Read; secondcolour goes through ?.
        /// so a missing second colour is logged as null.
        /// </summary>
        public void Print()
        {
            S3_Debug.Group("Grid");
            S3_Debug.Property("spacing", spacing.ToString());

            S3_Debug.Property("divisions", divisions.ToString());

            S3_Debug.Property("subdivisions", subdivisions.ToString());

            S3_Debug.Property("visible", visible.ToString());

            S3_Debug.Property("locked", locked.ToString());

            S3_Debug.Property("style", style.ToString());

            S3_Debug.Property("colour", colour.ToString());

            S3_Debug.Property("secondary_colour",  secondcolour?.ToString());
            S3_Debug.GroupEnd();
        }

        //params
        public float spacing;
        public int divisions;
        public int subdivisions;
        public bool visible;
        public bool locked;
        public string style;
        public S3_Color colour;
        public S3_Color secondcolour;
        public S3_SceneGridProps()
        {
        }

    }
}
