/*
 * Keeps the cloud state on the device in SQLite. InitializeAsync loads each table once into
 * concurrent dictionaries; after that, reads are answered from memory, while writes update both
 * the dictionary and the database. Libraries known in memory are kept apart from those marked
 * stored, and only stored ones are listed or can act as the default. InitializeAsync must finish
 * before any other member is used, because db, the thumbnail maps and Designs are set only there.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using ValdaNex.Cache;
using Xamarin.Essentials;

namespace ValdaNex
{
    /// <summary>
    /// On-device store over SQLite (cloud.db in the app data folder): libraries with the default one,
    /// thumbnails by entry id, thumbnail URLs by design id, and the size-limited design cache.
    /// </summary>
    public class CloudCache : ICloudCache
    {
        /// <summary>
        /// Table with a single row, Id 0, that holds the default library's email.
        /// </summary>
        private class DefaultLibrary
        {
            [PrimaryKey]
            public int Id { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// 100 MiB (104857600 bytes), measured as the sum of length(Data) over cached designs.
        /// </summary>
        private const long MaxDesignBytes = 100L * 1024 * 1024;
        private readonly string directory = FileSystem.AppDataDirectory;
        private SQLiteAsyncConnection db;
        private readonly ConcurrentDictionary<string, Library> libraries = new ConcurrentDictionary<string, Library>();
        /// <summary>
        /// Marks the emails that are persisted; libraries can also hold unsaved entries made by
        /// GetLibrary(email).
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> stored = new ConcurrentDictionary<string, bool>();
        private ConcurrentDictionary<string, Entry> thumbs;
        private ConcurrentDictionary<long, PurchasedFileThumb> thumbUrls;
        /// <summary>
        /// Null when no default has been saved or after the default was removed.
        /// </summary>
        private string defaultEmail;

        public ILRUInDiskCache<string, Cache.DesignData> Designs { get; private set; }

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(directory);
            db = new SQLiteAsyncConnection(Path.Combine(directory, "cloud.db"));
            // Every library loaded from the database counts as stored.
            foreach (var library in (await db.InitializeTableAsync<string, LibraryConcrete>()).Values)
            {
                libraries[library.Email] = library;
                stored[library.Email] = true;
            }
            thumbs = new ConcurrentDictionary<string, Entry>(await db.InitializeTableAsync<string, Entry>());
            thumbUrls = new ConcurrentDictionary<long, PurchasedFileThumb>(await db.InitializeTableAsync<long, PurchasedFileThumb>());
            await db.CreateTableAsync<DefaultLibrary>();
            // A missing row 0 leaves the default as null.
            defaultEmail = (await db.FindAsync<DefaultLibrary>(0))?.Email;
            Designs = new LRUInDiskCache<string, Cache.DesignData>(db, "length(Data)", MaxDesignBytes);
            await Designs.InitializeAsync();
        }

        public async Task AddThumbUrlAsync(long id, string url)
        {
            var thumb = new PurchasedFileThumb() { Id = id, Url = url };
            thumbUrls[id] = thumb;
            // The dictionary is updated before the database write, so GetThumbUrl sees the URL
            // even while the write is pending.
            await db.InsertOrReplaceAsync(thumb);
        }

        public async Task AddThumbAsync(string id, byte[] data)
        {
            var thumb = new Entry() { Id = id, Thumb = data };
            thumbs[id] = thumb;
            await db.InsertOrReplaceAsync(thumb);
        }

        public string GetThumbUrl(long id) => thumbUrls.TryGetValue(id, out var thumb) ? thumb.Url : null;

        public byte[] GetThumb(string id) => thumbs.TryGetValue(id, out var thumb) ? thumb.Thumb : null;

        /// <summary>
        /// Returns the default only while its email is still stored.
        /// </summary>
        public Library GetLibrary() => defaultEmail != null && stored.ContainsKey(defaultEmail) ? libraries[defaultEmail] : null;

        /// <summary>
        /// Adds an in-memory library on first request, without marking it stored or writing
        /// anything.
        /// </summary>
        public Library GetLibrary(string email) => libraries.GetOrAdd(email, e => new LibraryConcrete() { Email = e });

        public IEnumerable<string> GetLibraries() => stored.Keys.ToList();

        public async Task SaveLibraryAsync(Library library)
        {
            libraries[library.Email] = library;
            stored[library.Email] = true;
            await db.InsertOrReplaceAsync(library);
        }

        public async Task SaveLibraryAsDefaultAsync(Library library)
        {
            // Saved first, so the library is stored before it becomes the default that
            // GetLibrary() checks.
            await SaveLibraryAsync(library);
            defaultEmail = library.Email;
            await db.InsertOrReplaceAsync(new DefaultLibrary() { Id = 0, Email = library.Email });
        }

        public async Task RemoveLibraryAsync(Library library)
        {
            stored.TryRemove(library.Email, out _);
            libraries.TryRemove(library.Email, out _);
            await db.DeleteAsync(library);
            // Removing the default library also deletes row 0, so no default remains.
            if (defaultEmail == library.Email)
            {
                defaultEmail = null;
                await db.DeleteAsync<DefaultLibrary>(0);
            }
        }

        /// <summary>
        /// Clears designs and thumbnails in memory and in the database; libraries and the default
        /// are kept.
        /// </summary>
        public async Task ClearCacheAsync()
        {
            await Designs.ClearAsync();
            thumbs.Clear();
            thumbUrls.Clear();
            await db.DeleteAllAsync<Entry>();
            await db.DeleteAllAsync<PurchasedFileThumb>();
        }
    }
}
