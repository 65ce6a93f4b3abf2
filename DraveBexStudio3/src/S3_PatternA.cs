using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    /// <summary>
    /// The file's pattern library (studio section p3): a block holding the pattern ubound, then a
    /// presence flag and a S3_Pattern for each. Patterns are kept by id; merging skips ids already held.
    /// </summary>
    public class S3_PatternA
    {
        private Dictionary<string, S3_Pattern> patterns = new Dictionary<string, S3_Pattern>();

        public S3_PatternA() { }

        public int Count
        {
            get { return patterns.Count; }
        }

        public async Task<S3_PatternA> Read(Stream reader)
        {
            patterns.Clear();
            await Merge(reader);
            return this;
        }

        public async Task Merge(Stream reader)
        {
            await reader.StartBlockRead();
            S3_Debug.Group("PatternA");
            int ubound = await reader.ReadInt32();
            for (int i = 0; i <= ubound && reader.CheckLimits(1); i++)
            {
                if (await reader.S3Bool())
                {
                    S3_Pattern pattern = await new S3_Pattern().ReadInit(reader);
                    patterns.TryAdd(pattern.ToString(), pattern);
                }
            }
            S3_Debug.GroupEnd();
            reader.EndBlock();
        }

        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await writer.WriteInt(patterns.Count - 1);
            foreach (var pattern in patterns.Values)
            {
                await writer.S3Bool(true);
                await pattern.Write(writer);
            }
            await writer.EndBlock(startpos);
        }
    }
}
