/*
 * Reads and writes a line's dash pattern as one block. Write stores the dash count as a ubound
 * (Length minus one), and Read's inclusive loop turns it back into the same number of dashes.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Dash array of a line, in units of the line width, and its offset: a block holding the dash
    /// ubound, the dashes and the offset.
    /// </summary>
    public class S3_DashStyle
    {
        /// <summary>
        /// Starts empty, so Write on a new instance gives ubound -1 and Read then returns an empty
        /// array.
        /// </summary>
        public float[] dashes = new float[0];
        public float offset;

        public S3_DashStyle() { }

        public S3_DashStyle(float[] dashes, float offset)
        {
            // The array is kept by reference, not copied.
            this.dashes = dashes;
            this.offset = offset;
        }

        public async Task<S3_DashStyle> Read(Stream reader)
        {
            await reader.StartBlockRead();
            int ubound = await reader.ReadInt32();
            var list = new List<float>();
            // Reading also stops when CheckLimits(4) fails, and the dashes read so far are kept.
            for (int i = 0; i <= ubound && reader.CheckLimits(4); i++)
            {
                list.Add(await reader.ReadSingle());
            }
            dashes = list.ToArray();
            offset = await reader.GetSingle();
            reader.EndBlock();
            return this;
        }

        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await writer.WriteInt(dashes.Length - 1);
            foreach (float d in dashes)
            {
                await writer.WriteSingle(d);
            }
            await writer.WriteSingle(offset);
            await writer.EndBlock(startpos);
        }
    }
}
