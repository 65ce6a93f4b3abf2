using System.IO;
using System.Threading.Tasks;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Zoom helper of the scene transform: a block kept whole as read and written back unchanged;
    /// a new one is an empty block.
    /// </summary>
    public class S3_SceneZoom
    {
        public async Task<S3_SceneZoom> Read(Stream reader)
        {
            store = await reader.CopyBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            if (store != null)
            {
                await writer.WriteBytesAsync(store);
                return;
            }
            await writer.EndBlock(await writer.StartBlockWrite());
        }
        //parameters
        private byte[] store;
    }
}
