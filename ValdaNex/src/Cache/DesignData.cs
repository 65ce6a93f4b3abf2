/*
 * Cache table row holding a design's bytes under a string id, with the timestamp the LRU disk
 * cache sets; a null Data counts as size zero.
 */
using SQLite;


namespace ValdaNex.Cache
{
    public class DesignData : ILRUCacheTable<string>
    {
        [PrimaryKey]
        public string Id { get; set; }
        public byte[] Data { get; set; }
        public long Timestamp { get; set; }

        public int GetSize()
        {
            int size = 0;

            if (Data != null)
                size = Data.Length;

            return size;
        }
    }
}
