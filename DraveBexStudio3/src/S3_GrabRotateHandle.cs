/*
 * Serialises one S3_Vertex inside a block: Read replaces pos with a newly read vertex and returns
 * this for chaining, and Write passes the position StartBlockWrite returns to EndBlock.
 */
using System;
using System.IO;
using TalnoZo.File;
using System.Threading.Tasks;
namespace DraveBex.Studio3
{
    public class S3_GrabRotateHandle
    {


        private S3_Vertex pos = new S3_Vertex();
        public S3_GrabRotateHandle()
        {

        }

        public async Task<S3_GrabRotateHandle> Read(Stream reader)
        {
            await reader.StartBlockRead();
            pos = await (new S3_Vertex().Read(reader));
            reader.EndBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await pos.Write(writer);
            await writer.EndBlock(startpos);
        }
        void Print()
        {
            S3_Debug.Group("GrabRotateHandle");
            S3_Debug.GroupEnd();

        }
    }
}
