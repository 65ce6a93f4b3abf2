/*
 * Table row keeping CloudEntryFlags for an entry by id.
 */
using SQLite;

namespace ValdaNex.Cache
{
    public class LibEntry : ITable<string>
    {
        [PrimaryKey]
        public string Id { get; set; }
        public CloudEntryFlags Flags { get; set; }
    }
}
