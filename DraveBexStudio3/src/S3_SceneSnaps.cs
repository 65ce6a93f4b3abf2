/*
 * Keeps a snaps block as raw bytes, which Read copies into store with CopyBlock and Write puts
 * back unchanged. It has no ptr tracking and no fast path.
 */
using TalnoZo.File;
using System.IO;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{

    public class S3_SceneSnaps
    {
        bool changed = false;
        long ptr;

        byte[] store;

        public S3_SceneSnaps()
        {
            
        }

        public async Task<S3_SceneSnaps> Read(Stream reader)
        {
            S3_Debug.Group("SceneSnaps - not implemented");

            store = await reader.CopyBlock();

            S3_Debug.GroupEnd();
            return this;
        }

        public async Task Write(Stream writer)
        {
            await writer.WriteBytesAsync(store);
        }
    }
}
