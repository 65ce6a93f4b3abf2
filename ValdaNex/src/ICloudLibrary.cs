/*
 * Declares the contracts for the cloud library: ICloudTasks for downloading thumbnails and designs
 * and for uploading user files through an ICloud, IEmbeddedDesigns for designs exposed by name,
 * and ICloudLibrary for login, sync, caching, flags, saving and folder operations on CloudEntry
 * items. StoreDesignsOrder picks the sort order for store design queries.
 */
using Newtonsoft.Json;
using ValdaNex.Cache;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValdaNex
{

    public interface ICloudTasks
    {
        /// <summary>
        /// Takes numeric ids but returns a dictionary keyed by string.
        /// </summary>
        Task<IDictionary<string, string>> DownloadThumbnails(ICloud cloud, IList<long> ids, CancellationToken cancellation);
        Task<byte[]> DownloadUserCreatedThumbnail(ICloud cloud, CloudEntry entry, CancellationToken cancellation);
        Task<byte[]> DownloadUserCreatedFile(ICloud cloud, CloudEntry entry, string type, CancellationToken cancellation);

        Task<DesignData> GetDesignData(ICloud cloud, CloudEntry entry, string email, CancellationToken cancellation);

        /// <summary>
        /// This overload takes DesignData that was already fetched and returns a Stream; the next
        /// one takes a CloudEntry and a file type and returns the whole content as a byte array.
        /// </summary>
        Task<Stream> DownloadPurchasedDesign(ICloud cloud, DesignData designData, string email, string password, CancellationToken cancellation);
        Task<byte[]> DownloadPurchasedDesign(ICloud cloud, CloudEntry entry, string type, string email, string password, CancellationToken cancellation);

        /// <summary>
        /// Uploads the content from a Stream in chunks with a caller-supplied firstTime flag;
        /// UploadUserFile below takes the full byte array and a thumbnail flag instead.
        /// </summary>
        Task UploadUserFileChunks(ICloud cloud, CloudEntry entry, Stream stream, bool firstTime, CancellationToken cancellation);
        Task UploadUserFile(ICloud cloud, CloudEntry entry, byte[] data, bool thumbnail, CancellationToken cancellation);
    }


    public interface IEmbeddedDesigns
    {
        System.Collections.ICollection DesignNames { get; }
        IList<CloudEntry> Entries { get; }
        Xamarin.Forms.ImageSource GetThumb(string name);
        Stream GetDesign(string name);
    }

    /// <summary>
    /// Sort options for GetDesignsAsync; Default is the value used when the caller omits sortBy.
    /// </summary>
    public enum StoreDesignsOrder
    {
        Default,
        NewOld,
        Downloads,
        Relevance,
        Trending
    }

    public interface ICloudLibrary
    {
        bool IsUserLoggedIn { get; }
        string StoreToken { get; }
        bool IsAutoLoggedIn { get; set; }

        long LastSyncTime { get; }
        long LastChangeTime { get; }
        CloudException LastSyncException { get; }
        void Touch();

        string Email { get; }

        CloudIndex Index { get; }

        ICloud Cloud { get; }

        Task<bool> Flush(bool permanentDelete);

        Task<bool> Login();
        Task Logout();

        Task ClearCacheAndFlushAsync();

        Task ClearCacheAsync();
        Task RemoveDataAsync();
        Task SaveAsync();

        Task Sync(bool localChangesHint);
        Task SafeSync(bool localChangesHint);

        void UpdateNewEntriesCount();
        int GetNewEntriesCount();

        /// <summary>
        /// Paging uses limit and offset; searchTerms defaults to null, and the default
        /// CancellationToken never signals cancellation.
        /// </summary>
        Task<IList<StoreDesign>> GetDesignsAsync(int limit, int offset, StoreDesignsOrder sortBy = StoreDesignsOrder.Default, string searchTerms = null, CancellationToken cancellation = default);

        Task<UserData> GetUserDataAsync();

        /// <summary>
        /// Because this is a Task, callers can await it, and awaiting it after it has completed
        /// returns at once.
        /// </summary>
        Task Initialization { get; }

        string Password { get; set; }

        CloudEntryFlags GetEntryFlags(CloudEntry entry);
        /// <summary>
        /// Setting and unsetting flags return a CloudEntry, while the toggle variant takes only an
        /// id string and returns no entry.
        /// </summary>
        Task<CloudEntry> SetEntryFlagsAsync(CloudEntry entry, CloudEntryFlags flags);
        Task<CloudEntry> UnsetEntryFlagsAsync(CloudEntry entry, CloudEntryFlags flags);
        Task ToggleEntryFlagsAsync(string entryId, CloudEntryFlags flags);

        /// <summary>
        /// This overload takes a requested file type and yields a Stream; the one below takes no
        /// type and yields a byte array.
        /// </summary>
        Task<Stream> GetDesignAsync(CloudEntry entry, string requestedFileType, CancellationToken cancellation = default);

        Task<byte[]> GetDesignAsync(CloudEntry entry, CancellationToken cancellation = default);

        /// <summary>
        /// The content and the thumbnail come as separate streams, and the saved CloudEntry is
        /// returned.
        /// </summary>
        Task<CloudEntry> SaveFileAsync(CloudEntry folder, CloudEntry oldFile, CloudEntry overwiteFile, string name, Stream stream, Stream thumbStream);

        /// <summary>
        /// The dictionary is keyed by string and its values are the same NewLibEntry type that the
        /// entry cache holds.
        /// </summary>
        Task<Dictionary<string, NewLibEntry>> GetPendingUploadsAsync();
        Task RetryUploadAsync(string id);

        CloudEntry Rename(CloudEntry entry, string newName);

        CloudEntry Move(CloudEntry entry, CloudEntry newParent);

        /// <summary>
        /// Remove is asynchronous, while the list overload of Move below is synchronous.
        /// </summary>
        Task<IList<CloudEntry>> Remove(ICollection<CloudEntry> entries, bool permanently);
        IList<CloudEntry> Move(IList<CloudEntry> entries, CloudEntry destination);
        /// <summary>
        /// Returns a bool rather than the new entry, unlike Rename and Move.
        /// </summary>
        bool CreateFolder(CloudEntry parent, string name);
    }
}
