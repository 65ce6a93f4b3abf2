using System.Collections.Generic;

namespace ValdaNex
{
    /// <summary>
    /// Orders entries by path (ordinal), then by id, so no two entries compare equal.
    /// </summary>
    public class PathComparer : IComparer<CloudEntry>
    {
        public int Compare(CloudEntry x, CloudEntry y)
        {
            int c = string.CompareOrdinal(x.Path, y.Path);
            return c != 0 ? c : string.CompareOrdinal(x.Id, y.Id);
        }
    }
}
