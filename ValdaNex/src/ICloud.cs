/*
 * Declares the client cloud service: the cache, task queue, device identity, entry filter, library
 * accounts, thumbnails, cache directories and raw HTTP posts.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValdaNex
{
    public interface ICloud
    {
        ICloudCache Cache { get; }
        string DeviceHash { get; }
        string DeviceName { get; }
        ICloudTasks Tasks { get; }
        HttpClient GetHttpClient();

        ICloudEntryFilter EntryFilter { get; set; }
        bool OfflineMode { get; }
        ICloudLibrary CurrentLibrary { get; }
        bool CurrentUserIsAnonymous { get; set; }
        ICloudLibrary MostRecentlyUsedLibrary { get; }
        ICloudLibrary FindLibraryByName(string email);
        IEnumerable<string> GetLibraries();
        Task<bool> RemoveLibraryAsync(string email);
        Task ClearCacheAsync();
        Task SendForgotPasswordEmailAsync(string email);
        Task<ICloudLibrary> CreateUserAsync(string name, string email, string password, bool news);
        Task<Dictionary<long, ImageSource>> GetThumbs(List<long> ids, CancellationToken cancellation = default);
        /// <summary>
        /// Unlike the id-keyed overload, this yields one outer task per entry whose result is
        /// itself a task for a name and image pair, and it requires a cancellation token.
        /// </summary>
        Task<Task<KeyValuePair<string, ImageSource>>>[] GetThumbs(IEnumerable<CloudEntry> entries, CancellationToken cancellation);
        string GetCacheDir(string subDirectory);
        void Save();

        /// <summary>
        /// The request overload resolves to parsed JSON; the form overload posts string key-value
        /// pairs to a URL and resolves to the raw response stream.
        /// </summary>
        Task<JObject> Post(CloudRequest request, CancellationToken cancellation = default);
        Task<System.IO.Stream> Post(string url, IEnumerable<KeyValuePair<string, string>> data, CancellationToken cancellation = default);

        Task InitializeAsync(string deviceId);
    }
}
