/*
 * Serializes a page-ruler setting as one block of the scene stream. The setting is an orientation
 * flag and an inset in pixels. Read fills both fields and logs them to a debug group, and Write
 * emits them in the same order: bool, then single.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{

    public class S3_ScenePageRuler
    {
        bool changed = false;
        long ptr;

        bool vertical = false;

        float inset_px = 20;

        public S3_ScenePageRuler()
        {
            
        }

        public S3_ScenePageRuler(bool vert, float inset)
        {
            vertical = vert;
            inset_px = inset;
        }

        public async Task<S3_ScenePageRuler> Read(Stream reader)
        {
            // ptr records where the block starts, and EndBlock closes the block after the last
            // field has been read.
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("ScenePageRuler");

            vertical = await reader.S3Bool();

            await readOptionalParams(reader);

            S3_Debug.Property("vertical", vertical.ToString());
            S3_Debug.Property("inset_px", inset_px.ToString());

            S3_Debug.GroupEnd();
            reader.EndBlock();
            return this;
        }

        private async Task readOptionalParams(Stream reader)
        {
            // The fallback passed here is 0, not the initial 20 that a fresh object holds for
            // inset_px.
            inset_px = await reader.GetSingle(0);
        }

        public async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await writer.S3Bool(vertical);

            await writer.WriteSingle(inset_px);

            await writer.EndBlock(startpos);
        }
    }
}
