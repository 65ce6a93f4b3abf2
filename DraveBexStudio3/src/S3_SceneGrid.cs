/*
 * Wraps an S3_SceneGridProps in its own block in a stream and leaves the field layout to the
 * props. It also offers the fast read and write paths, keyed by the block position recorded on
 * Read.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_SceneGrid
    {
        public S3_SceneGrid()
        {
        }
        /// <summary>
        /// Uses the given props object itself, so later changes through either reference are seen
        /// by both.
        /// </summary>
        public S3_SceneGrid(S3_SceneGridProps newprops)
        {
            props = newprops;
        }
        public async Task<S3_SceneGrid> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            await props.Read(reader);
            reader.EndBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await props.Write(writer);
            await writer.EndBlock(startpos);

        }
        
        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write, 'G', 'R');
        }
        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
        //parameters
        private bool changed;
        private long ptr;
        public S3_SceneGridProps props = new S3_SceneGridProps();
    }
}
