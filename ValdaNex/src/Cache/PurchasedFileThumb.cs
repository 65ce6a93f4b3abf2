/*
 * Table row mapping a numeric id to a thumbnail URL; equality and hash use Id alone, so rows with
 * equal Ids count as duplicates whatever their Url.
 */
using SQLite;

namespace ValdaNex.Cache
{
    public class PurchasedFileThumb : ITable<long>
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Url { get; set; }

        public override bool Equals(object obj)
        {
            var pft = obj as PurchasedFileThumb;

            return pft != null && Id == pft.Id; ;
        }

        public override int GetHashCode()
        {
            return 2108858624 + Id.GetHashCode();
        }
    }
}
