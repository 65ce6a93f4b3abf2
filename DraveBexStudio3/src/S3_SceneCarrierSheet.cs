/*
 * Holds one carrier sheet's identifier, size, borders, colour and chamfer values and moves them to
 * and from a block in a stream. Read takes the fixed fields first and resets the later ones. It
 * then lets readOptionalParams fill whatever the block still holds, and logs the result inside a
 * debug group. Write emits every field in the same order as Read consumes it, so the two must
 * change together.
 */
using System.IO;
using System.Threading.Tasks;
using System;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_SceneCarrierSheet
    {
        public S3_SceneCarrierSheet()
        {
        }
        /// <summary>
        /// Fills this instance from the block at the stream's current position and returns it, so a
        /// caller can write new S3_SceneCarrierSheet().Read(s) in one expression, as S3_ScenePage
        /// does.
        /// </summary>
        public async Task<S3_SceneCarrierSheet> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("SceneCarrierSheet");
            carrier_id = await reader.S3String();
            width = await reader.ReadSingle();
            height = await reader.ReadSingle();
            hborder = await reader.ReadSingle();
            vborder = await reader.ReadSingle();
            // These resets come before the optional read so that a field the block lacks ends up
            // as set here, not as left by an earlier Read or the field initializer; col, for one,
            // becomes a default S3_Color, not the grey it starts with.
            col = new S3_Color();
            hborder2 = 4.9609375f;
            chamfer_offset = 0.0f;
            chamfer_width = 0.0f;
            await readOptionalParams(reader);
            PrintInfo();
            S3_Debug.GroupEnd();
            reader.EndBlock();
            return this;
        }
        public string CarrierID
        {
            get => carrier_id;
            set { carrier_id = value; }
        }
        public float Width
        {
            get => width;
            set { width = value; }
        }
        public float Height
        {
            get => height;
            set { height = value; }
        }
        /// <summary>
        /// Each Get call is passed the value to use for that field; the colour is read only when
        /// CheckLimits(16) passes, otherwise col keeps the value set in Read.
        /// </summary>
        private async Task readOptionalParams(Stream reader)
        {
            hborder2 = await reader.GetSingle(0);
            active = await reader.GetS3Bool(false);
            hborder_right = await reader.GetSingle(0);
            if (reader.CheckLimits(16))
            {
                col = await new S3_Color().Read(reader);
            }
            chamfer_offset = await reader.GetSingle(0);
            chamfer_width = await reader.GetSingle(0);
        }
        /// <summary>
        /// Writes all eleven fields inside one block, col included without any flag, in exactly the
        /// order Read and readOptionalParams consume them.
        /// </summary>
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await writer.S3String(carrier_id);
            await writer.WriteSingle(width);
            await writer.WriteSingle(height);
            await writer.WriteSingle(hborder);
            await writer.WriteSingle(vborder);
            await writer.WriteSingle(hborder2);
            await writer.S3Bool(active);
            await writer.WriteSingle(hborder_right);
            await col.Write(writer);
            await writer.WriteSingle(chamfer_offset);
            await writer.WriteSingle(chamfer_width);
            
            await writer.EndBlock(startpos);
        }
        public override string ToString()
        {
            return base.ToString();
        }

        private void PrintInfo()
        {
            S3_Debug.Property("carrier_id", carrier_id);
            S3_Debug.Property("width", width.ToString());
            S3_Debug.Property("height", height.ToString());
            S3_Debug.Property("hborder", hborder.ToString());
            S3_Debug.Property("vborder", vborder.ToString());
            S3_Debug.Property("hborder2", hborder2.ToString());
            S3_Debug.Property("active", active.ToString());
            S3_Debug.Property("hborder_right", hborder_right.ToString());
            S3_Debug.Property("col", col.ToString());
            S3_Debug.Property("chamfer_offset", chamfer_offset.ToString());
            S3_Debug.Property("chamfer_width", chamfer_width.ToString());
        }
        //parameters
        private bool changed;
        private long ptr;
        private float hborder2;
        private float chamfer_offset;
        private float chamfer_width;
        /// <summary>
        /// Initial values of a sheet never read from a stream; through S3_ScenePage.MatSize, for
        /// example, width and height give "324.8,344.8".
        /// </summary>
        private string carrier_id = "12x12";
        private float width = 324.8f;
        private float height = 344.8f;
        private float hborder = 10.0f;
        private float vborder = 20.0f;
        private bool active = true;
        private float hborder_right = 10.0f;
        private S3_Color col = new S3_Color(0.64f, 0.64f, 0.64f, 1.0f);
    }
}
