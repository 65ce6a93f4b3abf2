/*
 * Reads and writes one string token wrapped in a block of a binary stream. Read also logs the
 * value under a debug group, and Write emits the same block layout that Read consumes.
 */
using TalnoZo.File;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_LinePatternSpecToken
    {
        private long ptr = 0;
        private string token = "";

        public S3_LinePatternSpecToken()
        {
        }

        /// <summary>
        /// Returns this so a caller can construct and read in one expression.
        /// </summary>
        public async Task<S3_LinePatternSpecToken> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("LinePatternSpecToken");
            token = await reader.S3String();
            Print();
            S3_Debug.GroupEnd();

            reader.EndBlock();
            return this;
        }

        public async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await writer.S3String(token);

            await writer.EndBlock(startpos);
        }

        private void Print()
        {
            S3_Debug.Property("token", token);
        }
    }
}
