/*
 * Keeps one user's cloud design library in step with the server and persists it in a per-user
 * cache directory. Two indexes drive the merge: Index holds the local view that edits change
 * immediately, and indexAtSync holds the last state agreed with the server. Sync sends the
 * difference between them and applies the server's difference to both. Sync, cache clearing and
 * the logout flush are all enqueued on one task queue. File saves go through CloudUploadQueue,
 * whose events update Index and start a sync. Callers await the Initialization task before use,
 * and uploads start only after Login succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValdaNex.Cache;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ValdaNex
{
    public class CloudLibrary : ICloudLibrary
    {
        /// <summary>
        /// True until the server has been compared once; Load sets it from whether indexAtSync is
        /// empty. While true, CompareIndex sends no client diff and calls library_compare_index
        /// instead of the merge method.
        /// </summary>
        private bool firstSync = true;
        /// <summary>
        /// Count of unviewed, filter-matching files. It is built lazily by GetNewEntriesCount and
        /// then adjusted by UpdateNewEntriesCount and SetEntryFlagsAsync.
        /// </summary>
        private int newEntriesCount = 0;
        /// <summary>
        /// Tells whether newEntriesCount has been computed. Until it is, UpdateNewEntriesCount
        /// leaves the count alone.
        /// </summary>
        private bool newEntriesCountInit = false;
        private readonly CloudUploadQueue uploads;
        private string cacheDir;
        private readonly Library libData;
        /// <summary>
        /// Sync, ClearCacheAsync, the hinted save and the Logout flush are all enqueued here, so
        /// they are awaited through the tasks this queue returns.
        /// </summary>
        private TaskQueue syncQueue = new TaskQueue(); //be careful! use that only in Logout, if at all
        /// <summary>
        /// Server-side state as of the last successful sync. The diff from it to Index is the set
        /// of local changes not yet sent, so it is saved to its own file only after a merge.
        /// </summary>
        private CloudIndex indexAtSync = new CloudIndex();
        /// <summary>
        /// Counts recoverable sync failures in a row. Once it is above zero,
        /// ThrowIfRecoverableErrorOccurs makes the next recoverable failure throw instead of
        /// retrying, and the loop in Sync() stops after one retry.
        /// </summary>
        private int consecutiveSyncErrors = 0;
        /// <summary>
        /// Server diff filled by the last compare-and-merge. Sync() applies it to both indexes, and
        /// UpdateNewEntriesCount reads its additions and deletions.
        /// </summary>
        private CloudDiff diff = new CloudDiff();
        /// <summary>
        /// Local changes sent in the last compare. After the server accepts them, Sync() applies
        /// them to indexAtSync.
        /// </summary>
        private CloudDiff clientDiff = new CloudDiff();

        public ICloud Cloud { get; private set; }
        public CloudIndex Index { get; set; } = new CloudIndex();
        public string Email { get; }
        public string Password
        {
            get { return libData.GetPlainPassword(); }
            set { libData.SetPlainPassword(value); }
        }
        public bool IsUserLoggedIn { get; set; } = false;
        public string StoreToken { get; private set; }
        public bool IsAutoLoggedIn { get => libData.AutoLogin; set => libData.AutoLogin = value; }
        public long LastSyncTime => libData.LastSyncTime;
        public long LastChangeTime { get; private set; } = 0;
        public CloudException LastSyncException { get; private set; } = null;
        /// <summary>
        /// Cached by GetUserDataAsync after the first request and never cleared here.
        /// </summary>
        UserData userData;
        /// <summary>
        /// The last SyncWrap task put on syncQueue. Sync(bool) checks it to join a sync that is
        /// already running instead of starting another.
        /// </summary>
        private Task syncTask;
        /// <summary>
        /// Set while a hinted Sync waits for a running sync. Further hinted calls return at once,
        /// because the waiter's follow-up sync will carry their changes too.
        /// </summary>
        private bool syncQueueFull = false;
        /// <summary>
        /// Request flag set by ClearCacheAndFlushAsync. The next Sync() pass consumes it by wiping
        /// the local cache and flushing the server library.
        /// </summary>
        private bool clearCacheAndFlush = false;

        /// <summary>
        /// Looks the library up in the cache by email, then starts the initial load with index
        /// loading on. Callers must await Initialization before syncing.
        /// </summary>
        public CloudLibrary(ICloud cloud, string email)
        {
            Cloud = cloud;
            Email = email;
            libData = Cloud.Cache.GetLibrary(Email);
            uploads = new CloudUploadQueue(cloud);
            Initialization = InitializeAsync(true); // true => loading index from cache
        }

        /// <summary>
        /// Raised by the upload queue; it only forwards the InProgress status to MessagingCenter
        /// subscribers.
        /// </summary>
        private void UploadStarted(object sender, UploadEventArgs e)
        {
            OnEntrySyncStatusChange(e.Entry, CloudEntrySyncStatus.InProgress);
        }

        /// <summary>
        /// The cached pending entry is written back only when the failure changed its status, such
        /// as its attempt counters, so a retry after restart sees the current state.
        /// </summary>
        private void UploadFailed(object sender, UploadEventArgs e)
        {
            if (e.StatusChanged)
                libData.LibEntryCache.UpdateNewEntryAsync(e.CacheItem);
            OnEntrySyncStatusChange(e.Entry, CloudEntrySyncStatus.Failed);
        }

        /// <summary>
        /// When an upload finishes, the uploaded entry is put into Index, a hinted sync sends it,
        /// and its data moves from the pending-entry cache into the design and thumbnail caches. A
        /// CloudException from Sync does not stop the cache cleanup.
        /// </summary>
        private async void UploadCompleted(object sender, UploadEventArgs e)
        {
            if (e.CacheItem.OverwrittenEntryId != null)
            {
                CloudEntry overwrittenEntry = Index.FindEntryById(e.CacheItem.OverwrittenEntryId);
                // The overwritten entry is dropped only if it still sits in the same folder under
                // the same name. If the user moved or renamed it during the upload, it is kept
                // beside the new file.
                if (overwrittenEntry != null && overwrittenEntry.GetParentId() == e.Entry.GetParentId() && overwrittenEntry.Name == e.Entry.Name)
                    Index.Remove(overwrittenEntry);
            }
            Index.Add(e.Entry);

            try
            {
                await Sync(true);
            }
            catch (CloudException)
            {
                // kept in LastSyncException; the next sync sends the entry
            }
            // The pending item is removed from the cache only after its data has been handed to
            // Sync, and the design and thumb caches are filled afterwards, keyed by the server
            // entry id.
            await libData.LibEntryCache.RemoveNewEntryAsync(e.CacheItem);
            await Cloud.Cache.Designs.AddAsync(new Cache.DesignData() { Id = e.Entry.Id, Data = e.CacheItem.FileData });
            await Cloud.Cache.AddThumbAsync(e.Entry.Id, e.CacheItem.ThumbData);
            OnEntrySyncStatusChange(e.Entry, CloudEntrySyncStatus.Succeed);
        }

        /// <summary>
        /// Used by Create when a Library object already exists. loadIndex false skips reading the
        /// cached index files and pending uploads.
        /// </summary>
        private CloudLibrary(ICloud cloud, Library libData, bool loadIndex)
        {
            Cloud = cloud;
            Email = libData.Email;
            this.libData = libData;
            uploads = new CloudUploadQueue(cloud);
            Initialization = InitializeAsync(loadIndex); // true => loading index from cache
        }

        public Task Initialization { get; private set; } // initial async load which has to be performed by the client

        /// <summary>
        /// Checks the outer success flag, then replaces responseObj with its "data" object and
        /// checks that object's own success flag. The caller's reference is swapped even when the
        /// inner flag is false.
        /// </summary>
        private bool CheckAndGetData(ref JObject responseObj)
        {
            if (responseObj["success"].Value<bool>())
            {
                responseObj = (JObject)responseObj["data"];
                if (responseObj["success"].Value<bool>())
                    return true;
            }
            else
                return false;
            return false;
        }

        /// <summary>
        /// Sends authenticate_user with the stored credentials. On success it records the user id
        /// and store token, readies the entry cache for that user and starts uploads. A null
        /// response or a rejected login with a status other than "401" returns false, and any
        /// non-cloud exception becomes a Network error with cause HttpError.
        /// </summary>
        public async Task<bool> Login()
        {
            try
            {
                CloudRequest request = new CloudRequest("authenticate_user",
                    new CoudRequestMethodParameters() { Email = Email, Password = Password }, false);
                JObject responseObj = await Cloud.Post(request);
                if (responseObj != null)
                {
                    if (responseObj["login_success"].Value<bool>())
                    {
                        libData.UserId = responseObj["user_id"].Value<long>();
                        IsUserLoggedIn = true;
                        // The token is optional in the response; when it is absent StoreToken
                        // becomes null instead of throwing.
                        StoreToken = responseObj["token"]?.Value<string>();
                        // The entry cache is initialized again here because the user id may only
                        // now be known; Create can build the library before any user id exists.
                        await libData.LibEntryCache.InitializeAsync(libData.UserId);
                        uploads.StartUploads();
                        return true;
                    }
                    else
                    {
                        string statusCode = responseObj["status_code"].Value<string>();
                        if (statusCode == "401")
                            throw new CloudLibraryException("status code: " + statusCode, CloudLibraryException.ErrorCause.ServerError, statusCode);
                        return false;
                    }
                }
            }
            catch (CloudException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new CloudLibraryException("Network error", CloudLibraryException.ErrorCause.HttpError);
            }

            return false;
        }

        /// <summary>
        /// Login state, auto-login and uploads are switched off first, so no upload or hinted sync
        /// starts while the library is being saved.
        /// </summary>
        public async Task Logout()
        {
            IsUserLoggedIn = false;
            libData.AutoLogin = false;
            uploads.SuspendUploads();

            if (Cloud.OfflineMode) // Logout by user e.g. unchecking "Keep me logged in"
                await Cloud.Cache.SaveLibraryAsync(libData);
            else //App is going to sleep or closing
            {
                // add flush to syncQueue to block other sync tasks (and in this way avoid unnecessary merging)
                var flushTask = syncQueue.Enqueue(() => Flush(false));
                await Cloud.Cache.SaveLibraryAsync(libData);
                await flushTask;
            }
        }

        /// <summary>
        /// The flag is consumed only inside Sync(), which runs as a queued SyncWrap. When a sync is
        /// already running, Sync(false) just joins it and returns, so the loop keeps calling until
        /// a pass actually handles the flag. Offline errors are ignored; any other
        /// CloudLibraryException is thrown again.
        /// </summary>
        public async Task ClearCacheAndFlushAsync()
        {
            clearCacheAndFlush = true;
            try
            {
                if (syncTask != null && !syncTask.IsCompleted)
                    await syncTask;

                while (clearCacheAndFlush)
                    await Sync(false);
            }
            catch (CloudLibraryException e)
            {
                if (e.Cause != CloudLibraryException.ErrorCause.Offline)
                    throw;
            }
        }

        public Task ClearCacheAsync()
        {
            return syncQueue.Enqueue(ClearCacheInternalAsync);
        }

        /// <summary>
        /// Deletes the whole cache directory on a worker thread. Clearing cacheDir makes
        /// CheckDirectory rebuild and recreate it on the next save. A failed delete is ignored and
        /// leaves cacheDir as it was.
        /// </summary>
        private async Task ClearCacheInternalAsync()
        {
            if (!string.IsNullOrEmpty(cacheDir))
            {
                try
                {
                    await Task.Run(() =>
                    {
                        Directory.Delete(cacheDir, true);
                    });
                    cacheDir = null;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The cache is cleared through the queue first, so no queued sync writes index files after
        /// the library record is removed.
        /// </summary>
        public async Task RemoveDataAsync()
        {
            await ClearCacheAsync();
            await Cloud.Cache.RemoveLibraryAsync(libData);
        }

        /// <summary>
        /// Asks the server how the local library relates to its copy. The request always carries
        /// the credentials, the device identity and the hash of indexAtSync. The result is a merge
        /// type on the first sync or a server diff afterwards, and the method returns SyncFailed
        /// for null responses, for unknown errors and for any non-cloud exception.
        /// </summary>
        protected async Task<CompareIndexResult> CompareIndex()
        {
            try
            {
                var method = new CoudRequestMethodParameters()
                {
                    Email = Email,
                    Password = Password,
                    DeviceHash = Cloud.DeviceHash,
                }.Add("device_name", Cloud.DeviceName).Add("index_hash", indexAtSync.Hash);

                if (firstSync)
                {
                    clientDiff = new CloudDiff();
                    diff = new CloudDiff(); // the first compare brings no server diff, so none from an earlier sync is applied
                }
                else
                {
                    // Local changes are the difference from the last server-agreed index to the
                    // current one, sent with the hash the server should reach after applying them.
                    clientDiff = indexAtSync.ComputeDiff(Index);
                    method.Add("diff", clientDiff);
                    method.Add("new_index_hash", Index.Hash);
                }

                CloudRequest request = new CloudRequest(firstSync ? "library_compare_index" : "library_compare_index_and_merge", method, true);

                var responseObj = await Cloud.Post(request);
                if (responseObj != null)
                {
                    if (responseObj["success"].Value<bool>())
                    {
                        if (firstSync)
                        {
                            uint type = responseObj["merge_type"].Value<uint>();
                            // Server merge types 0 to 3 map straight onto CompareIndexResult.
                            // Anything larger, say 7, becomes SyncFailed.
                            return type <= 3 ? (CompareIndexResult)type : CompareIndexResult.SyncFailed;
                        }
                        else
                        {
                            var diffObj = (JObject)(responseObj["diff"]);
                            diff.Populate(diffObj);
                            // An empty server diff means the server only took in the client
                            // changes, so no merge is needed locally.
                            return diff.Empty ? CompareIndexResult.NoMergeRequired : CompareIndexResult.MergeFromServer;
                        }
                    }
                    else
                    {
                        uint statusCode = responseObj["status_code"].Value<uint>();
                        // This default is always replaced by the switch; it only gives the
                        // variable a value.
                        CloudLibrarySyncException.SyncErrorCause cause = CloudLibrarySyncException.SyncErrorCause.TooManyActiveDevices;
                        switch (statusCode)
                        {
                            case 550: cause = CloudLibrarySyncException.SyncErrorCause.TooManyActiveDevices; break;
                            case 551: cause = CloudLibrarySyncException.SyncErrorCause.TooManyDevices; break;
                            case 553: cause = CloudLibrarySyncException.SyncErrorCause.InsufficientStorage; break;
                            default:
                                // For example, a 503 on a first failure returns RecoverableError
                                // so Sync() can flush and retry, but after one recoverable failure
                                // it throws OtherServerError. A 404 sets statusCode to 0, nothing
                                // is thrown, and the method returns SyncFailed.
                                if (statusCode >= 500 && statusCode < 600)
                                {
                                    if (ThrowIfRecoverableErrorOccurs)
                                        cause = CloudLibrarySyncException.SyncErrorCause.OtherServerError;
                                    else
                                        return CompareIndexResult.RecoverableError;
                                }
                                else
                                    statusCode = 0;
                                break;
                        }
                        if (statusCode != 0)
                            throw new CloudLibrarySyncException("Sync. error", cause, statusCode);
                    }
                }
            }
            catch (CloudException)
            {
                throw;
            }
            catch (Exception)
            {
            }

            return CompareIndexResult.SyncFailed;
        }

        /// <summary>
        /// Asks the server to flush the user's library data for this device. When permanentDelete
        /// is set and the server agrees, both local indexes are cleared, firstSync is set again and
        /// the empty indexes are saved. Any failure other than one in the finally block returns
        /// false.
        /// </summary>
        public async Task<bool> Flush(bool permanentDelete)
        {
            try
            {
                try
                {
                    CloudRequest request = new CloudRequest("flush_user_library_data",
                    new CoudRequestMethodParameters()
                    {
                        Email = Email,
                        DeviceHash = Cloud.DeviceHash,
                    }.Add("permanent_delete", permanentDelete), true);

                    JObject responseObj = await Cloud.Post(request);
                    if (responseObj != null && responseObj["success"].Value<bool>())
                    {
                        if (permanentDelete)
                        {
                            Index.Reset();
                            indexAtSync.Reset();
                            firstSync = true;
                            await SaveAsync();
                        }
                        return true;
                    }
                }
                catch (Exception)
                { }
            }


            //If error occurs, add pendingUploads to cloud index to preserve data
            finally
            {
                // This runs after both success and failure. Pending uploads are rebuilt into the
                // possibly reset Index, with init false, so they are not registered with the
                // upload queue a second time.
                if (permanentDelete)
                    await RestorePendingUploads();
            }
            return false;
        }

        /// <summary>
        /// Does nothing in offline mode and swallows the Offline cause, so callers such as the flag
        /// setters do not fail when there is no connection.
        /// </summary>
        public async Task SafeSync(bool localChangesHint)
        {
            if (!Cloud.OfflineMode)
            {
                try
                {
                    await Sync(localChangesHint);
                }
                catch (CloudLibraryException e)
                {
                    if (e.Cause != CloudLibraryException.ErrorCause.Offline)
                        throw;
                }
            }
        }

        /// <summary>
        /// Joins or schedules a sync. With the hint, the local index is saved first and the caller
        /// waits for any running sync, then starts a fresh one that carries its changes. If another
        /// hinted caller is already waiting, this one returns, since that caller's sync covers it.
        /// Without the hint, a running sync is simply joined.
        /// </summary>
        public async Task Sync(bool localChangesHint)
        {
            if (localChangesHint)
                await syncQueue.Enqueue(() => SaveAsync(true)); // need this because actual sync can be called from another thread (and can be blocked in server request)
            if (syncTask != null && !syncTask.IsCompleted)
            {
                if (localChangesHint)
                {
                    if (syncQueueFull)
                        return;
                    syncQueueFull = true;
                    try
                    {
                        await syncTask;
                    }
                    finally
                    {
                        syncQueueFull = false;
                    }
                }
                else
                {
                    await syncTask;
                    return;
                }
            }
            // Each new sync is queued behind any save or clear work already on syncQueue, and
            // syncTask is kept so later callers can join it.
            syncTask = syncQueue.Enqueue(SyncWrap);
            await syncTask;
        }

        /// <summary>
        /// Switches CompareIndex and merge failures from the retry path to throwing once one
        /// recoverable error has already happened.
        /// </summary>
        private bool ThrowIfRecoverableErrorOccurs => consecutiveSyncErrors > 0;

        /// <summary>
        /// LastSyncException is reset at the start of each queued sync, so it only ever holds the
        /// error from the latest attempt.
        /// </summary>
        private async Task SyncWrap()
        {
            try
            {
                LastSyncException = null;
                await Sync();
            }
            catch (CloudException e)
            {
                LastSyncException = e;
                throw;
            }
        }

        /// <summary>
        /// Runs one sync with at most one recovery. Trace: a first 503 returns RecoverableError, so
        /// the counter becomes 1, Flush(true) resets everything and the loop repeats because 1
        /// &lt;= 1. A second 503 then throws. If the flush fails, the loop ends at once.
        /// </summary>
        private async Task Sync()
        {
            do
            {
                // Local files and indexes are wiped before the server flush, so the compare that
                // follows starts from an empty first sync on both sides.
                if (clearCacheAndFlush)
                {
                    await ClearCacheInternalAsync();
                    clearCacheAndFlush = false;
                    Index.Reset();
                    indexAtSync.Reset();
                    firstSync = true;
                    await Flush(true);
                }
                CompareIndexResult mergeType = await CompareIndex();
                if (mergeType >= CompareIndexResult.NoMergeRequired) // If didn't throw an exception
                {
                    if (firstSync)
                    {
                        firstSync = false;
                        // The first compare only reports a merge type. Since firstSync is now
                        // false, the second call sends the client diff and receives the server
                        // diff that the merge needs.
                        if (mergeType > CompareIndexResult.NoMergeRequired)
                            mergeType = await CompareIndex(); // Second call is required if diff.empty in the first one
                    }
                    if (mergeType >= CompareIndexResult.NoMergeRequired)
                    {
                        // The server accepted clientDiff, so indexAtSync is brought up to the
                        // server's state before the server's own changes are layered on.
                        indexAtSync.ApplyDiff(clientDiff); // indexAtSync === Index on server
                        if (!diff.Empty)
                        {
                            try
                            {
                                Index.ApplyDiff(diff);
                                indexAtSync.ApplyDiff(diff);
                            }
                            catch (Exception e)
                            {
                                //If it's finish with merge, do not throw exception
                                if (ThrowIfRecoverableErrorOccurs)
                                    throw new CloudLibrarySyncException(e.ToString(), CloudLibrarySyncException.SyncErrorCause.OtherError, 0);
                                else
                                    mergeType = CompareIndexResult.RecoverableError;
                            }
                            if (mergeType >= CompareIndexResult.NoMergeRequired)
                            {
                                // Touch marks the merged change for listeners. Both indexes are
                                // saved only after a merge that succeeded, so a failed apply never
                                // overwrites the files.
                                Touch();
                                await SaveAsync();
                            }
                        }
                        if (mergeType >= CompareIndexResult.NoMergeRequired)
                            await Cloud.Cache.SaveLibraryAsDefaultAsync(libData);
                    }
                }

                if (mergeType == CompareIndexResult.RecoverableError) // retry
                {
                    ++consecutiveSyncErrors;
                    // Flush should fix most of errors, because it completely cleans Index on server (so every entry could be added)
                    if (!await Flush(true))
                        break; // Failed to restore from failure, empty cloud library was not saved on server then. 
                }
                else
                {
                    // SyncFailed ends the loop without resetting consecutiveSyncErrors, so a later
                    // recoverable error after such a failure throws straight away.
                    if (mergeType < CompareIndexResult.NoMergeRequired)
                        break;
                    consecutiveSyncErrors = 0;
                    break;
                }
            }
            while (consecutiveSyncErrors <= 1); // Allow only one retry
        }

        /// <summary>
        /// Last local modification time in DateTime ticks of local time. Edits and merges update
        /// it.
        /// </summary>
        public void Touch()
        {
            LastChangeTime = DateTime.Now.Ticks;
        }

        /// <summary>
        /// After a merge, this adjusts the cached count by the server diff's non-folder,
        /// filter-matching additions and deletions. It does nothing until GetNewEntriesCount has
        /// built the count.
        /// </summary>
        public void UpdateNewEntriesCount()
        {
            if (newEntriesCountInit)
            {
                var filter = Cloud.EntryFilter;
                foreach (var entry in diff.Additions)
                    if (!entry.IsFolder && filter.Match(entry))
                        ++newEntriesCount;
                foreach (var entry in diff.Deletions)
                    if (!entry.IsFolder && filter.Match(entry))
                        --newEntriesCount;
            }
        }

        /// <summary>
        /// The first call counts every non-folder entry that passes the current filter and lacks
        /// the Viewed flag, looking flags up through GetEntryFlags. Later calls return the cached
        /// value.
        /// </summary>
        public int GetNewEntriesCount()
        {
            var filter = Cloud.EntryFilter;
            if (!newEntriesCountInit)
            {
                newEntriesCount = 0;
                foreach (var item in Index.Entries)
                    if (!item.IsFolder && filter.Match(item))
                    {
                        if (!GetEntryFlags(item).HasFlag(CloudEntryFlags.Viewed))
                            ++newEntriesCount;
                    }
                newEntriesCountInit = true;
            }
            return newEntriesCount;
        }

        /// <summary>
        /// Pages through store designs with limit and offset for the current user, with a fixed
        /// list of cut-type codes. Search terms and sort order are added only when given; Default
        /// sends no sort_by. A missing results array throws ParsingError.
        /// </summary>
        public async Task<IList<StoreDesign>> GetDesignsAsync(int limit, int offset, StoreDesignsOrder sortBy, string searchTerms, CancellationToken cancellation)
        {
            CloudRequest request = new CloudRequest("get_designs",
                new CoudRequestMethodParameters()
                    .Add("limit", limit)
                    .Add("offset", offset)
                    .Add("user_id", libData.UserId)
                    .Add("cut_types", new List<string>() { "3", "P", "C", "S" }), false);
            if (!string.IsNullOrEmpty(searchTerms))
            {
                request.method.parameters.Add("search_term", searchTerms);
            }
            if (sortBy != StoreDesignsOrder.Default)
            {
                string sortByString = null;
                switch (sortBy)
                {
                    case StoreDesignsOrder.NewOld: sortByString = "release_new_old"; break;
                    case StoreDesignsOrder.Downloads: sortByString = "downloads"; break;
                    case StoreDesignsOrder.Relevance: sortByString = "relevance"; break;
                    case StoreDesignsOrder.Trending: sortByString = "trending"; break;
                }
                // Every non-Default value handled in the switch sends its key. A value not listed
                // there would send sort_by as null.
                request.method.parameters.Add("sort_by", sortByString);
            }

            var responseObj = await Cloud.Post(request, cancellation);
            var results = responseObj.Value<JArray>("results");
            if (results == null)
                throw new CloudLibraryException("designs not found", CloudLibraryException.ErrorCause.ParsingError);

            var items = new List<StoreDesign>();
            foreach (JObject result in results)
            {
                StoreDesign item = new StoreDesign()
                {
                    Id = result.Value<long>("id"),
                    CutType = DesignCutTypes.Parse(result.Value<char>("cut_type")),
                    Filename = result.Value<string>("filename"),
                    FileType = result.Value<string>("file_type"),
                    Price = result.Value<float>("price"),
                    Status = DesignStatuses.Parse(result.Value<char>("status"))
                };
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// The first successful call is cached in userData, and later calls return it without a
        /// request.
        /// </summary>
        public async Task<UserData> GetUserDataAsync()
        {
            if (userData != null)
                return userData;

            CloudRequest request = new CloudRequest("get_user_data",
                new CoudRequestMethodParameters()
                {
                    Email = Email,
                    Password = Password,
                }, true);

            var responseObj = await Cloud.Post(request);

            UserData user = new UserData()
            {
                CountryCode = responseObj.Value<string>("country_code"),
                CurrencyCode = responseObj.Value<string>("currency_code")
            };
            userData = user;
            return user;
        }

        /// <summary>
        /// Downloads design bytes in the default file type by entry type. Types other than
        /// user-created and purchased files, such as local files, give null.
        /// </summary>
        public async Task<byte[]> GetDesignAsync(CloudEntry entry, CancellationToken cancellation)
        {
            if (entry.Type == CloudEntryType.UserCreatedFile)
                return await Cloud.Tasks.DownloadUserCreatedFile(Cloud, entry, null, cancellation);
            else if (entry.Type == CloudEntryType.PurchasedFile)
               return await Cloud.Tasks.DownloadPurchasedDesign(Cloud, entry, null, Email, Password, cancellation);
            return null;
        }

        /// <summary>
        /// Same dispatch as the byte version but with a requested file type, wrapping the bytes in
        /// a MemoryStream. The result is null when nothing was downloaded.
        /// </summary>
        public async Task<Stream> GetDesignAsync(CloudEntry entry, string requestedFileType, CancellationToken cancellation)
        {
            byte[] data = null;
            if (entry.Type == CloudEntryType.UserCreatedFile)
                data = await Cloud.Tasks.DownloadUserCreatedFile(Cloud, entry, requestedFileType, cancellation);
            else if (entry.Type == CloudEntryType.PurchasedFile)
                data = await Cloud.Tasks.DownloadPurchasedDesign(Cloud, entry, requestedFileType, Email, Password, cancellation);
            if (data != null)
                return new MemoryStream(data);
            return null;
        }

        /// <summary>
        /// Runs on a worker thread from InitializeAsync and reads both index files when they exist.
        /// A CloudException while parsing resets both indexes. firstSync is true whenever
        /// indexAtSync ends up empty, which includes having no user id and therefore no directory.
        /// </summary>
        private void Load()
        {
            if (CheckDirectory())
            {
                try
                {
                    // load local index
                    string path = Path.Combine(cacheDir, "index");
                    if (File.Exists(path))
                    {
                        using (var f = new StreamReader(path))
                            Index.Deserialize(f);
                    }
                    // load indexAtSync
                    path = Path.Combine(cacheDir, "indexAtSync");
                    if (File.Exists(path))
                    {
                        using (var f = new StreamReader(path))
                            indexAtSync.Deserialize(f);
                    }
                }
                catch (CloudException)
                {
                    Index.Reset();
                    indexAtSync.Reset();
                }
            }
            firstSync = indexAtSync.IsEmpty();
        }

        public Task SaveAsync()
        {
            return SaveAsync(false);
        }

        /// <summary>
        /// Writes Index, and indexAtSync too unless onlyLocalChanges is set. The hinted save in
        /// Sync passes true, so the indexAtSync file keeps the last server-agreed state until a
        /// merge saves it. Without a user id nothing is written.
        /// </summary>
        public async Task SaveAsync(bool onlyLocalChanges)
        {
            if (!CheckDirectory())
                return;

            // save local index
            string path = Path.Combine(cacheDir, "index");

            var sw = new StreamWriter(path);
            using (sw)
                await Index.SerializeAsync(sw);

            // save indexAtSync
            if (!onlyLocalChanges)
            {
                path = Path.Combine(cacheDir, "indexAtSync");
                sw = new StreamWriter(path);
                using (sw)
                    await indexAtSync.SerializeAsync(sw);
            }
        }

        /// <summary>
        /// Builds the cache directory path from the user id on first use and creates it. It returns
        /// false while UserId is zero or negative, and IO errors propagate to the caller.
        /// </summary>
        private bool CheckDirectory()
        {
            if (cacheDir == null)
            {
                if (libData.UserId <= 0)
                    return false;
                cacheDir = Cloud.GetCacheDir(libData.UserId.ToString());
                try
                {
                    Directory.CreateDirectory(cacheDir);
                }
                catch (IOException)
                {
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses among three paths. A null email loads the cached library and its index, or
        /// returns null when none is cached. An email with a user id takes the cached library, sets
        /// its id and skips index loading. An email alone goes through the public constructor,
        /// which loads the index.
        /// </summary>
        public static ICloudLibrary Create(ICloud cloud, string email, long userId = -1)
        {
            if (email == null)
            {
                Library lib = cloud.Cache.GetLibrary();
                if (lib == null)
                    return null;
                else
                    return new CloudLibrary(cloud, lib, true);
            }
            else if (userId != -1)
            {
                Library lib = cloud.Cache.GetLibrary(email);
                lib.UserId = userId;
                return new CloudLibrary(cloud, lib, false);
            }
            else
                return new CloudLibrary(cloud, email);
        }

        /// <summary>
        /// Prepares the entry cache and subscribes to upload events. When loadIndex is set, it
        /// reads the cached indexes on a worker thread and then rebuilds pending uploads from the
        /// cached new entries, which need the parents from the loaded Index.
        /// </summary>
        public async Task InitializeAsync(bool loadIndex)
        {
            try
            {
                await libData.LibEntryCache.InitializeAsync(libData.UserId);
                uploads.UploadStarted += UploadStarted;
                uploads.UploadCompleted += UploadCompleted;
                uploads.UploadFailed += UploadFailed;

                if (loadIndex)
                {
                    await Task.Run(Load);
                    InitPendingUploads(libData.LibEntryCache.NewEntries, true);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Local files are not stored in the cloud index, so their flags live in the entry cache
        /// keyed by id. Every other entry carries its own flags.
        /// </summary>
        public CloudEntryFlags GetEntryFlags(CloudEntry entry)
        {
            if (entry.Type == CloudEntryType.LocalFile)
                return libData.LibEntryCache.GetEntryFlags(entry.Id);
            else
                return entry.Flags;
        }

        /// <summary>
        /// ORs the flags in. Cloud entries are replaced by a modified copy, which is returned and
        /// must be used by the caller from then on. When the index changes, a newly viewed
        /// purchased or user-created file lowers the new-entries count and a hinted sync is
        /// started.
        /// </summary>
        public async Task<CloudEntry> SetEntryFlagsAsync(CloudEntry entry, CloudEntryFlags flags)
        {
            var cache = libData.LibEntryCache;
            if (entry.Type == CloudEntryType.LocalFile)
            {
                var f = cache.GetEntryFlags(entry.Id);
                await cache.SetEntryFlagAsync(entry.Id, f | flags);
            }
            else
            {
                var index = Index;
                entry = entry.Modify(entry.Flags | flags);

                if (index.Modify(entry))
                {
                    // if first viewing of purchased entry dec newEntriesCOunt
                    if (flags.HasFlag(CloudEntryFlags.Viewed) && (entry.Type == CloudEntryType.PurchasedFile || entry.Type == CloudEntryType.UserCreatedFile))
                        --newEntriesCount;
                    await SafeSync(true);
                }
            }
            return entry;
        }

        public async Task<CloudEntry> UnsetEntryFlagsAsync(CloudEntry entry, CloudEntryFlags flags)
        {
            if (entry.Type == CloudEntryType.LocalFile)
            {
                var cache = libData.LibEntryCache;
                var f = cache.GetEntryFlags(entry.Id);
                // Clears the bits with AND NOT on 16-bit values. For example, stored 0b0110 with
                // flags 0b0010 leaves 0b0100.
                await cache.SetEntryFlagAsync(entry.Id, (CloudEntryFlags)((short)f & (short)~(short)flags));
            }
            else
            {
                var index = Index;
                entry = entry.Modify((CloudEntryFlags)((short)entry.Flags & (short)~(short)flags));

                // A sync runs only when the index reports that the entry actually changed.
                if (index.Modify(entry))
                    await SafeSync(true);
            }
            return entry;
        }

        /// <summary>
        /// Flips the requested flags as a group. The flags are cleared only when every requested
        /// bit is already set. For example, with two bits requested and one set, both get set.
        /// </summary>
        public async Task ToggleEntryFlagsAsync(string entryId, CloudEntryFlags flags)
        {
            var entry = Index.FindDisplayEntryById(entryId);
            if (entry == null)
            {
                // designs that ship with the app are not in the index; their flags live in the entry cache
                if (CloudEntry.GetTypeFromId(entryId) == CloudEntryType.LocalFile)
                    await libData.LibEntryCache.SetEntryFlagAsync(entryId, libData.LibEntryCache.GetEntryFlags(entryId) ^ flags);
            }
            else if ((GetEntryFlags(entry) & flags) == flags)
                await UnsetEntryFlagsAsync(entry, flags);
            else
                await SetEntryFlagsAsync(entry, flags);
        }

        /// <summary>
        /// Add new file to library or replace given file; file to be replaced must be manually removed
        /// </summary>
        /// <param name="folder">folder entry to add new file to</param>
        /// <param name="oldFile">file to be replaced by new one</param>
        /// <param name="overwriteFile">file to be overwritten by new file; if given it must have different id than oldFile and must be in the folder entry, if given oldFile isn't used</param>
        /// <param name="name">name of the new file</param>
        /// <param name="stream">design data stream (must be seekable)</param>
        /// <param name="thumbStream">thumbnail data stream (must be seekable)</param>
        public async Task<CloudEntry> SaveFileAsync(CloudEntry folder, CloudEntry oldFile, CloudEntry overwriteFile, string name, Stream stream, Stream thumbStream)
        {
            // The folder is required because the new entry is created as its child.
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            // The SHA-1 of the design stream becomes the file hash, and both the file and the
            // thumbnail get four upload attempts.
            NewLibEntry newEntryCacheItem = new NewLibEntry()
            {
                ParentId = folder.Id,
                FileHash = CloudUtils.GetHexSha1(stream),

                FileUploadAttemptsLeft = 4,
                ThumbUploadAttemptsLeft = 4,
                Name = name,
            };
            bool replaceOldFile = false;

            if (oldFile == null)
                newEntryCacheItem.Flags = NewLibEntry.NewLibEntryFlags.Create;
            else
            {
                if (oldFile.IsFolder)
                    throw new ArgumentException();

                // Replacing in place only happens when the new file keeps the old file's folder
                // and name. Otherwise the old file stays, and the new one is linked to it as
                // OriginalEntry with the Update flag.
                replaceOldFile = newEntryCacheItem.ParentId == oldFile.GetParentId() && name == oldFile.Name;
                newEntryCacheItem.Flags = NewLibEntry.NewLibEntryFlags.Update;
            }

            CloudEntry newEntry = folder.CreateChildFile(new CloudFileProperties() { Name = name, DeviceName = Cloud.DeviceName,
                FileHash = newEntryCacheItem.FileHash, FileSize = stream.Length.ToString(), OriginalEntry = oldFile, Viewed = true}
            );

            // An explicit overwrite target must already be in the target folder under the same
            // name, otherwise ArgumentException is thrown.
            if (replaceOldFile)
                overwriteFile = oldFile;
            else if (overwriteFile != null)
            {
                if (folder.Id != overwriteFile.GetParentId() ||
                    name != overwriteFile.Name)
                        throw new ArgumentException();

                replaceOldFile = true;
            }
            // The new entry takes the display slot of the file it overwrites, or its own slot for
            // a plain add.
            Index.MoveDisplayEntry(overwriteFile != null ? overwriteFile : newEntry, newEntry);
            Touch();
            OnEntrySyncStatusChange(newEntry, CloudEntrySyncStatus.InProgress);

            // An overwrite reuses the overwritten id, so the cancelled and the new upload and the
            // cached pending item share one key.
            if (overwriteFile == null)
                newEntryCacheItem.Id = newEntry.Id;
            else
                newEntryCacheItem.Id = overwriteFile.Id;
            // Hashing read the stream, so it is rewound before the whole design is copied into the
            // cache item.
            stream.Position = 0;
            newEntryCacheItem.FileData = new byte[stream.Length];
            await stream.ReadAsync(newEntryCacheItem.FileData, 0, (int)stream.Length);

            newEntryCacheItem.ThumbData = new byte[thumbStream.Length];
            await thumbStream.ReadAsync(newEntryCacheItem.ThumbData, 0, (int)thumbStream.Length);

            // Any upload still queued under the same id is cancelled first, so the older data
            // cannot finish after the new file.
            if (replaceOldFile)
                await uploads.CancelAsync(newEntryCacheItem.Id);

            await uploads.EnqueueAsync(newEntry, newEntryCacheItem);

            if (replaceOldFile)
            {
                // OverwrittenEntryId is set only while the overwritten entry is still in the
                // index; UploadCompleted uses it to remove that entry.
                if (Index.FindEntryById(overwriteFile.Id) != null)
                    newEntryCacheItem.OverwrittenEntryId = overwriteFile.Id;
                await libData.LibEntryCache.ReplaceNewEntryAsync(newEntryCacheItem);
                // When ids match, the display move above already replaced the entry, so it is
                // removed only when the new entry has a different id.
                if (overwriteFile.Id != newEntry.Id)
                    Index.Remove(overwriteFile);
            }
            else
                await libData.LibEntryCache.AddNewEntryAsync(newEntryCacheItem);

            return newEntry;
        }

        private void OnEntrySyncStatusChange(CloudEntry entry, CloudEntrySyncStatus status)
        {
            // Sent with the sender typed as ICloudLibrary, so subscribers must subscribe with that
            // type to receive the status changes.
            MessagingCenter.Send(this as ICloudLibrary, "CloudEntryStatusChangedMessage", new CloudEntryStatusChangedMessage(entry, status));
        }

        /// <summary>
        /// Rebuilds an index entry for each cached pending item under its parent with the cached
        /// id. Update items are linked to the entry they replace and take its display slot. Only
        /// when init is true is the item also handed to the upload queue. Any exception while
        /// rebuilding one item skips it silently.
        /// </summary>
        public void InitPendingUploads(ICollection<NewLibEntry> newEntries, bool init = true)
        {
            if (newEntries == null)
                return;

            foreach (var item in newEntries)
            {
                try
                {
                    CloudEntry oldFile = null;
                    if (item.Flags.HasFlag(NewLibEntry.NewLibEntryFlags.Update))
                    {
                        oldFile = Index.FindEntryById(item.Id);
                    }

                    CloudEntry newEntry = Index.FindEntryById(item.ParentId).CreateChildFile(new CloudFileProperties()
                    {
                        Name = item.Name,
                        DeviceName = Cloud.DeviceName,
                        FileHash = item.FileHash,
                        FileSize = item.FileData.Length.ToString(),
                        OriginalEntry = oldFile,
                        Id = item.Id
                    });
                    Index.MoveDisplayEntry(oldFile != null ? oldFile : newEntry, newEntry);
                    if (init)
                        uploads.AddPendingUpload(newEntry, item);
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Called after a permanent flush so pending uploads reappear in the reset index. Passing
        /// false keeps them from being queued twice.
        /// </summary>
        private async Task RestorePendingUploads()
        {
            var res = await GetPendingUploadsAsync();
            InitPendingUploads(res.Values, false);
        }

        public Task<Dictionary<string, NewLibEntry>> GetPendingUploadsAsync()
        {
            return uploads.GetPendingUploads();
        }

        /// <summary>
        /// Asks the queue to retry the upload by id. Only when it returns an entry is the
        /// InProgress status sent.
        /// </summary>
        public async Task RetryUploadAsync(string id)
        {
            var oldEntry = await uploads.RetryUploadAsync(id);
            if (oldEntry != null)
                OnEntrySyncStatusChange(oldEntry, CloudEntrySyncStatus.InProgress);
        }

        public CloudEntry Rename(CloudEntry entry, string newName)
        {
            return Move(entry, null, newName);
        }

        public CloudEntry Move(CloudEntry entry, CloudEntry newParent)
        {
            return Move(entry, newParent, null);
        }

        /// <summary>
        /// Index.Move returns null when nothing moved, and Touch runs only on a real change. Rename
        /// passes a null parent, and Move passes a null name.
        /// </summary>
        private CloudEntry Move(CloudEntry entry, CloudEntry newParent, string newName)
        {
            CloudEntry newEntry = Index.Move(entry, newParent, newName);
            if (newEntry != null)
                Touch();
            return newEntry;
        }

        /// <summary>
        /// Removing permanently drops entries from the index and cancels their uploads. Otherwise
        /// entries move to the entry with the fixed id shown. Only entries that were actually
        /// removed or moved are returned, and Touch runs once if any were.
        /// </summary>
        public async Task<IList<CloudEntry>> Remove(ICollection<CloudEntry> entries, bool permanently)
        {
            var ret = new List<CloudEntry>();
            foreach (var entry in entries)
            {
                bool deleted = false;
                if (permanently)
                {
                    deleted = Index.Remove(entry);
                    if (deleted)
                        await uploads.CancelAsync(entry.Id);
                }
                else
                    deleted = Index.Move(entry, Index.FindEntryById("1000000000005")) != null;
                if (deleted)
                    ret.Add(entry);
            }
            if (ret.Count > 0)
                Touch();
            return ret;
        }

        /// <summary>
        /// Returns the original entries that moved, not the new ones Index.Move produced, and
        /// touches once when at least one moved.
        /// </summary>
        public IList<CloudEntry> Move(IList<CloudEntry> entries, CloudEntry destination)
        {
            var ret = new List<CloudEntry>();
            foreach (var entry in entries)
            {
                CloudEntry newEntry = Index.Move(entry, destination);
                if (newEntry != null)
                {
                    ret.Add(entry);
                }
            }
            if (ret.Count > 0) Touch(); ;
            return ret;
        }

        /// <summary>
        /// Returns false when the parent refuses to create the child folder. Otherwise the folder
        /// is added to Index and the library is touched, with no upload needed.
        /// </summary>
        public bool CreateFolder(CloudEntry parentFolder, string name)
        {
            CloudEntry newFolder = parentFolder.CreateChildFolder(name);
            if (newFolder != null)
            {
                Index.Add(newFolder);
                Touch();
                return true;
            }
            return false;
        }
    }
}
