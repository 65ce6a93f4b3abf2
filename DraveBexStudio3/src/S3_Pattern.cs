using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Pattern fill or mask (type 4), and an entry of the file's pattern library (S3_PatternA).
    /// A block that starts with the pattern id; the block is kept whole, so whatever follows the
    /// id is written back unchanged.
    /// </summary>
    public class S3_Pattern : S3_FillType
    {
        private string id = "";
        private byte[] store;

        public S3_Pattern() { }

        public async Task<S3_Pattern> ReadInit(Stream reader)
        {
            await Read(reader);
            return this;
        }

        public override async Task Read(Stream reader)
        {
            store = await reader.CopyBlock();
            id = store.Length >= 8 ? Encoding.ASCII.GetString(store, 8, Math.Min(BitConverter.ToInt32(store, 4), store.Length - 8)) : "";
        }

        public override async Task Write(Stream writer)
        {
            if (store != null)
            {
                await writer.WriteBytesAsync(store);
                return;
            }
            long startpos = await writer.StartBlockWrite();
            await writer.S3String(id);
            await writer.EndBlock(startpos);
        }

        public override string ToString()
        {
            return id;
        }
    }
}
