/*
 * Reads and writes a block holding one boolean flag and four floats for left, top, right and
 * bottom, in that order, with Read returning this; ToString and Print format the same five values.
 */
using System;
using System.IO;
using TalnoZo.File;
using System.Threading.Tasks;
namespace DraveBex.Studio3
{
    public class S3_NodeQuad
    {
        private bool zero;
        private float left;
        private float top;
        private float right;
        private float bottom;

        public S3_NodeQuad()
        {

        }
        public async Task<S3_NodeQuad> Read(Stream reader)
        {
            // Fields are read by position, so this order and the one in Write must stay the same.
            await reader.StartBlockRead();
            zero = await reader.S3Bool();
            left = await reader.ReadSingle();
            top = await reader.ReadSingle();
            right = await reader.ReadSingle();
            bottom = await reader.ReadSingle();
            reader.EndBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            // The start position from StartBlockWrite is handed back to EndBlock to close the
            // block.
            long startpos = await writer.StartBlockWrite();
            await writer.S3Bool(zero);
            await writer.WriteSingle(left);
            await writer.WriteSingle(top);
            await writer.WriteSingle(right);
            await writer.WriteSingle(bottom);
            await writer.EndBlock(startpos);
        }

        /// <summary>
        /// Declared override, so string interpolation and object references use this text, unlike
        /// S3_Matrix3x3.ToString, which uses new.
        /// </summary>
        public override string ToString()
        {
            return "NodeQuad (zero:" + zero.ToString() + ",left:" + left.ToString() + ",top:" + top.ToString() +
                                   ",right:" + right.ToString() + "bottom" + bottom.ToString() + ")";
        }
        public void Print()
        {
            S3_Debug.Group("NodeQuad");
            S3_Debug.Property("zero", zero.ToString());
            S3_Debug.Property("left", left.ToString());
            S3_Debug.Property("top", top.ToString());
            S3_Debug.Property("right", right.ToString());
            S3_Debug.Property("bottom", bottom.ToString());
            S3_Debug.GroupEnd();

        }
    }
}
