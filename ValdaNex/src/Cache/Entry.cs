/*
 * Table row storing thumbnail bytes under a string id.
 */
using SQLite;

namespace ValdaNex.Cache
{
    public class Entry : ITable<string>
    {
        [PrimaryKey]
        public string Id { get; set; }
        public byte[] Thumb { get; set; }
    }
}
