/*
 * A filter that also returns the filtered entries of a library.
 */
using System.Collections.Generic;
using ValdaNex;

namespace DraveBex.Cloud
{
    public interface ILibraryFilterSortCache : ICloudEntryFilter
    {
        IEnumerable<CloudEntry> GetEntries(ICloudLibrary library);
    }
}
