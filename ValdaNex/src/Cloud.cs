/*
 * Connects the app to the online library service. It keeps one ICloudLibrary per account email,
 * made on demand by the injected factory, and picks the current one from the signed-in flag and
 * the cache's default library. Account requests go through Post and SendAsync, which turn offline
 * mode, connection failures and error statuses into CloudLibraryException. Thumbnails are read
 * from the ICloudCache first; the ones it lacks are fetched through ICloudTasks and written back.
 * InitializeAsync has to run first, since it initializes the cache and sets DeviceHash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValdaNex
{
    /// <summary>
    /// Access point for the service: one library per account email, the current and most recently used
    /// library, account creation and password reset, thumbnails through the cache, and signed posts to the API.
    /// </summary>
    public class Cloud : ICloud
    {
        /// <summary>
        /// One static client serves every Cloud instance and every request; GetHttpClient hands out
        /// this same object.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Called as (cloud, email, user id); this class passes -1 as the id except after
        /// create_user, and a null email from InitializeAsync.
        /// </summary>
        private readonly Func<ICloud, string, long, ICloudLibrary> libraryFactory;
        /// <summary>
        /// Keyed by email, with "" as the anonymous library's key; every read and write in this
        /// class happens under lock(libraries).
        /// </summary>
        private readonly Dictionary<string, ICloudLibrary> libraries = new Dictionary<string, ICloudLibrary>();
        private readonly string cacheRoot = FileSystem.CacheDirectory;

        public Cloud(ICloudCache cache, ICloudTasks tasks, Func<ICloud, string, long, ICloudLibrary> libraryFactory)
        {
            Cache = cache;
            Tasks = tasks;
            this.libraryFactory = libraryFactory;
        }

        public ICloudCache Cache { get; }
        public ICloudTasks Tasks { get; }
        /// <summary>
        /// Null until InitializeAsync has run.
        /// </summary>
        public string DeviceHash { get; private set; }
        public string DeviceName { get; set; } = Environment.MachineName;
        public ICloudEntryFilter EntryFilter { get; set; }
        public bool OfflineMode { get; set; }
        public bool CurrentUserIsAnonymous { get; set; } = true;

        /// <summary>
        /// The cache is initialized before anything else here reads it, and a null deviceId is
        /// hashed as the empty string.
        /// </summary>
        public async Task InitializeAsync(string deviceId)
        {
            await Cache.InitializeAsync();
            DeviceHash = CloudUtils.GetHexSha1(deviceId ?? "");
            var library = libraryFactory(this, null, -1);
            if (library != null)
            {
                // Stored under the library's own Email, because the factory was called with a null
                // email and a Dictionary key can't be null.
                lock (libraries)
                    libraries[library.Email] = library;
                await library.Initialization;
            }
        }

        /// <summary>
        /// The library of the signed-in account (the most recently used one first), else the anonymous one.
        /// </summary>
        public ICloudLibrary CurrentLibrary
        {
            // Signed in: the most recently used library if it is logged in, else the first
            // logged-in library with a non-empty email, else the most recently used one even when
            // logged out. Not signed in, or nothing found: the anonymous library under "".
            get
            {
                if (!CurrentUserIsAnonymous)
                {
                    var library = MostRecentlyUsedLibrary;
                    if (library?.IsUserLoggedIn != true)
                    {
                        // Scans all libraries under the lock; the ?? keeps the most recently used
                        // library when no logged-in one with an email exists.
                        lock (libraries)
                            library = libraries.Values.FirstOrDefault(l => l.IsUserLoggedIn && l.Email != "") ?? library;
                    }
                    if (library != null)
                        return library;
                }
                return FindLibraryByName("");
            }
        }

        /// <summary>
        /// Cache.GetLibrary() returns the default library only while it is stored; its email is
        /// mapped to an ICloudLibrary, which is created if this class doesn't have one yet.
        /// </summary>
        public ICloudLibrary MostRecentlyUsedLibrary => Cache.GetLibrary() is Cache.Library library ? FindLibraryByName(library.Email) : null;

        /// <summary>
        /// Creates the library through the factory on the first request for an email and returns
        /// that same instance afterwards; it does not check whether the cache has stored the email.
        /// </summary>
        public ICloudLibrary FindLibraryByName(string email)
        {
            lock (libraries)
            {
                if (!libraries.TryGetValue(email, out var library))
                    libraries[email] = library = libraryFactory(this, email, -1);
                return library;
            }
        }

        /// <summary>
        /// Empty and null names are left out, so the anonymous library is never listed.
        /// </summary>
        public IEnumerable<string> GetLibraries() => Cache.GetLibraries().Where(e => !string.IsNullOrEmpty(e));

        /// <summary>
        /// Returns false for an email the cache hasn't stored, without creating a library for it.
        /// Otherwise it waits for the library's initialization, deletes its cached entries and its
        /// data, and only then drops it from the dictionary.
        /// </summary>
        public async Task<bool> RemoveLibraryAsync(string email)
        {
            if (!Cache.GetLibraries().Contains(email))
                return false;
            var library = FindLibraryByName(email);
            await library.Initialization;
            await Cache.GetLibrary(email).LibEntryCache.DeleteAllAsync();
            await library.RemoveDataAsync();
            lock (libraries)
                libraries.Remove(email);
            return true;
        }

        public Task ClearCacheAsync() => Cache.ClearCacheAsync();

        /// <summary>
        /// A "success" value that is false, null or missing all go through Failure.
        /// </summary>
        public async Task SendForgotPasswordEmailAsync(string email)
        {
            var response = await Post(new CloudRequest("send_password_reset_email", new CoudRequestMethodParameters() { Email = email }));
            if (response.Value<bool?>("success") != true)
                throw Failure(response);
        }

        /// <summary>
        /// On success the library is built with the server's user_id, given the password after it
        /// initializes, and replaces any library under that email. It is then saved as the cache
        /// default, so it becomes MostRecentlyUsedLibrary.
        /// </summary>
        public async Task<ICloudLibrary> CreateUserAsync(string name, string email, string password, bool news)
        {
            var response = await Post(new CloudRequest("create_user",
                new CoudRequestMethodParameters() { Email = email, Password = password }.Add("name", name).Add("news", news)));
            if (response.Value<bool?>("success") != true)
                throw Failure(response);

            var library = libraryFactory(this, email, response.Value<long>("user_id"));
            await library.Initialization;
            library.Password = password;
            lock (libraries)
                libraries[email] = library;
            await Cache.SaveLibraryAsDefaultAsync(Cache.GetLibrary(email));
            return library;
        }

        /// <summary>
        /// Maps the reply's status_code string, for example "409" to AlreadyRegistered; a missing
        /// code gives "status code: " with ServerError.
        /// </summary>
        private static CloudLibraryException Failure(JObject response)
        {
            var code = response.Value<string>("status_code");
            switch (code)
            {
                case "400": return new CloudLibraryException("invalid email address", CloudLibraryException.ErrorCause.InvalidEmailAddress, code);
                case "404": return new CloudLibraryException("account not found", CloudLibraryException.ErrorCause.AccountNotFound, code);
                case "409": return new CloudLibraryException("already registered", CloudLibraryException.ErrorCause.AlreadyRegistered, code);
                default: return new CloudLibraryException("status code: " + code, CloudLibraryException.ErrorCause.ServerError, code);
            }
        }

        /// <summary>
        /// Ids with a cached URL are answered at once; the rest go to DownloadThumbnails in one
        /// batch, and a null reply counts as empty. Each key is parsed as a long and cached before
        /// use. Ids the download doesn't return are absent from the result.
        /// </summary>
        public async Task<Dictionary<long, ImageSource>> GetThumbs(List<long> ids, CancellationToken cancellation = default)
        {
            var thumbs = new Dictionary<long, ImageSource>();
            var missing = new List<long>();
            foreach (var id in ids)
            {
                var url = Cache.GetThumbUrl(id);
                if (url != null)
                    thumbs[id] = ImageSource.FromUri(new Uri(url));
                else
                    missing.Add(id);
            }
            if (missing.Count > 0)
            {
                var urls = await Tasks.DownloadThumbnails(this, missing, cancellation);
                foreach (var url in urls ?? new Dictionary<string, string>())
                {
                    var id = long.Parse(url.Key);
                    await Cache.AddThumbUrlAsync(id, url.Value);
                    thumbs[id] = ImageSource.FromUri(new Uri(url.Value));
                }
            }
            return thumbs;
        }

        /// <summary>
        /// Starts one shared batch for every purchased entry without awaiting it, and one task per
        /// entry. The outer Task.FromResult is already complete and wraps the running inner task,
        /// so callers await twice. A purchased id that isn't a long throws here, before any task is
        /// returned.
        /// </summary>
        public Task<Task<KeyValuePair<string, ImageSource>>>[] GetThumbs(IEnumerable<CloudEntry> entries, CancellationToken cancellation)
        {
            var list = entries.ToList();
            var purchased = list.Where(e => e.Type == CloudEntryType.PurchasedFile).Select(e => long.Parse(e.Id)).ToList();
            var batch = purchased.Count > 0 ? GetThumbs(purchased, cancellation) : null;
            return list.Select(e => Task.FromResult(GetThumbAsync(e, batch, cancellation))).ToArray();
        }

        /// <summary>
        /// Purchased entries wait for the shared batch; user-created ones use the cached bytes, or
        /// download and cache them; any other type yields a null thumbnail.
        /// </summary>
        private async Task<KeyValuePair<string, ImageSource>> GetThumbAsync(CloudEntry entry, Task<Dictionary<long, ImageSource>> purchased, CancellationToken cancellation)
        {
            ImageSource thumb = null;
            if (entry.Type == CloudEntryType.PurchasedFile)
                (await purchased).TryGetValue(long.Parse(entry.Id), out thumb);
            else if (entry.Type == CloudEntryType.UserCreatedFile)
            {
                var data = Cache.GetThumb(entry.Id);
                if (data == null && (data = await Tasks.DownloadUserCreatedThumbnail(this, entry, cancellation)) != null)
                    await Cache.AddThumbAsync(entry.Id, data);
                if (data != null)
                    thumb = ImageSource.FromStream(() => new MemoryStream(data));
            }
            return new KeyValuePair<string, ImageSource>(entry.Id, thumb);
        }

        /// <summary>Makes a thumbnail address usable: adds the scheme to "//host" addresses and escapes spaces.</summary>
        public static string AttemptUrlFix(string url)
        {
            if (url == null)
                return null;
            if (url.StartsWith("//"))
                url = "https:" + url;
            return url.Trim().Replace(" ", "%20");
        }

        /// <summary>
        /// Example: GetCacheDir("designs") gives &lt;cache directory&gt;/cloud/designs.
        /// </summary>
        public string GetCacheDir(string subDirectory) => Path.Combine(cacheRoot, "cloud", subDirectory);

        public void Save()
        {
            // Starts one save per stored library; the returned tasks are not awaited, so Save
            // returns before the writes finish.
            foreach (var email in Cache.GetLibraries().ToList())
                Cache.SaveLibraryAsync(Cache.GetLibrary(email));
        }

        public HttpClient GetHttpClient() => httpClient;

        public async Task<JObject> Post(CloudRequest request, CancellationToken cancellation = default)
        {
            // The request is sent as its ToString text in a UTF-8 JSON body.
            var response = await SendAsync(Constants.ApiUrl, new StringContent(request.ToString(), Encoding.UTF8, "application/json"), cancellation);
            try
            {
                return JObject.Parse(await response.Content.ReadAsStringAsync(cancellation));
            }
            catch (JsonException)
            {
                // Only a JsonException becomes ParsingError; CloudLibraryException from SendAsync
                // passes through unchanged.
                throw new CloudLibraryException("Unexpected response", CloudLibraryException.ErrorCause.ParsingError);
            }
        }

        public async Task<Stream> Post(string url, IEnumerable<KeyValuePair<string, string>> data, CancellationToken cancellation = default)
        {
            var response = await SendAsync(url, new FormUrlEncodedContent(data), cancellation);
            // The body is returned as a raw stream, with no parsing.
            return await response.Content.ReadAsStreamAsync(cancellation);
        }

        /// <summary>
        /// Offline mode, a failed connection and an error status each become a CloudLibraryException;
        /// a cancellation passes through.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(string url, HttpContent content, CancellationToken cancellation)
        {
            // Checked before any content is sent.
            if (OfflineMode)
                throw new CloudLibraryException("Offline", CloudLibraryException.ErrorCause.Offline);
            HttpResponseMessage response;
            // A cancellation the caller asked for is rethrown as is. Any other
            // OperationCanceledException, such as a client timeout, counts as a connection
            // failure, as do HttpRequestException and IOException.
            try
            {
                response = await httpClient.PostAsync(url, content, cancellation);
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is IOException)
            {
                throw new CloudLibraryException(e.Message, CloudLibraryException.ErrorCause.ConnectionFailure);
            }
            // Any non-2xx status fails: for example, 503 gives the message "HTTP status 503" with
            // code "503".
            if (!response.IsSuccessStatusCode)
                throw new CloudLibraryException("HTTP status " + (int)response.StatusCode, CloudLibraryException.ErrorCause.HttpError, ((int)response.StatusCode).ToString());
            return response;
        }
    }
}
