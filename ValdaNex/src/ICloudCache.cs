/*
 * Declares the local cache: an LRU disk cache of design data, thumbnails keyed by string id,
 * thumbnail URLs keyed by numeric id, and saved libraries, one of which can be saved as default.
 */
using ValdaNex.Cache;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaNex
{
    public interface ICloudCache
    {
        ILRUInDiskCache<string, Cache.DesignData> Designs { get; }

        Task AddThumbUrlAsync(long id, string url);
        Task AddThumbAsync(string id, byte[] data);
        string GetThumbUrl(long id);
        byte[] GetThumb(string id);

        Task InitializeAsync();

        Library GetLibrary();
        Library GetLibrary(string email);
        IEnumerable<string> GetLibraries();
        Task SaveLibraryAsync(Library library);
        Task SaveLibraryAsDefaultAsync(Library library);
        Task RemoveLibraryAsync(Library library);
        Task ClearCacheAsync();
    }
}
