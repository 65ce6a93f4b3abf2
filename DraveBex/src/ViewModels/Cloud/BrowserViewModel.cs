/*
 * Browses the current cloud library and, depending on the InitializeAsync parameter, picks files
 * or a folder for the caller. RefreshAsync is the hub: the navigation, filter, search and sync
 * commands end in it. It rebuilds the entry snapshot, the first page of Items, the folder path,
 * the flags that enable commands, the offline message, the first thumbnails and the store
 * suggestions. Thumbnails and suggestions load in the background, each under a
 * CancellationTokenSource that the next run cancels, so stale results are dropped. Edits (create,
 * rename, delete, move) finish through SyncChangesAsync, and Move opens a second instance as a
 * folder picker that OnComeBack completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Acr.UserDialogs;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DraveBex.Cloud;
using DraveBex.Localization;
using DraveBex.Models;
using DraveBex.Resources;

using TinyIoC;
using ValdaNex;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DraveBex.ViewModels.Cloud
{
    /// <summary>
    /// The cloud library: folders with their path, filters, search with store suggestions, thumbnails and
    /// organising. Opened with a FilesPickerModel (or nothing) it picks files: Open and Merge fill that model
    /// and go back. Opened with a FolderPickerModel it picks a folder into PickedFolder and goes back. The
    /// caller keeps the model it passed and reads it when it comes back.
    /// </summary>
    public partial class BrowserViewModel : ViewModelBase
    {
        /// <summary>
        /// HomeId is the fallback start folder and the top at which GoToParentFolder stops.
        /// RecycleBinId marks the folder in which picking and creating folders are refused and
        /// deleting becomes permanent.
        /// </summary>
        private const string HomeId = "1000000000006";
        private const string RecycleBinId = "1000000000005";
        /// <summary>
        /// These names are the values of Filters and SelectedFilter, and may also arrive as
        /// FilesPickerModel.LibraryPage; FreeDesigns travels as FilesPickerModel.FreeDesignsPage
        /// instead.
        /// </summary>
        private const string AllDesigns = "AllDesigns";
        private const string Favorites = "Favorites";
        private const string PurchasedDesigns = "PurchasedDesigns";
        private const string UserDesigns = "UserDesigns";
        private const string FreeDesigns = "FreeDesigns";
        // as the page's InitialNumberOfItems; more come with UserShowMoreItemsCommand
        private const int InitialNumberOfItems = 60;
        // a search with fewer results than this shows store suggestions
        private const int FewResults = 6;
        /// <summary>
        /// Number of store designs requested for one search.
        /// </summary>
        private const int SuggestionsCount = 12;

        private readonly ICloud cloud;
        private readonly ILibraryFilterSortCache filterSortCache;
        private readonly IEmbeddedDesigns embeddedDesigns;

        /// <summary>
        /// Non-null only when this instance was opened as a folder picker. filesPicker is never
        /// null after InitializeAsync.
        /// </summary>
        private FolderPickerModel folderPicker;
        private FilesPickerModel filesPicker;
        // a Move waiting for the folder picker it opened
        private FolderPickerModel moveRequest;
        /// <summary>
        /// Kept across the navigation to the picker opened by Move; OnComeBack reads it and clears
        /// it.
        /// </summary>
        private List<CloudEntry> movingEntries;
        /// <summary>
        /// May be null if even the HomeId entry is not found; RefreshAsync then shows an empty
        /// folder list.
        /// </summary>
        private CloudEntry currentFolder;
        // every entry of the view; Items holds the first of them
        private List<CloudEntry> entries = new List<CloudEntry>();
        /// <summary>
        /// Keyed by entry id. It is reloaded on every refresh, and CreateItem reads it for each
        /// item's sync status.
        /// </summary>
        private Dictionary<string, ValdaNex.Cache.NewLibEntry> pendingUploads = new Dictionary<string, ValdaNex.Cache.NewLibEntry>();
        /// <summary>
        /// Replaced, not reset, on every refresh after the old one is cancelled, so loads already
        /// running see their own token as cancelled.
        /// </summary>
        private CancellationTokenSource thumbsCancellation = new CancellationTokenSource();
        private CancellationTokenSource suggestionsCancellation = new CancellationTokenSource();
        /// <summary>
        /// Loaded at most once; a failed load leaves it null, so the next suggestion search tries
        /// again.
        /// </summary>
        private UserData userData;

        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private ObservableCollection<CloudItem> items = new ObservableCollection<CloudItem>();

        [ObservableProperty]
        private IList<CloudItem> folderStack;

        [ObservableProperty]
        private bool isFolderPicker;

        [ObservableProperty]
        private bool isLibraryFilePicker;

        [ObservableProperty]
        private string folderPickerText;

        [ObservableProperty]
        private bool canPickFolder;

        [ObservableProperty]
        private bool canCreateFolder;

        [ObservableProperty]
        private bool filterView;

        /// <summary>
        /// The Contains check in InitializeAsync compares a string against these entries with
        /// string equality.
        /// </summary>
        [ObservableProperty]
        private IEnumerable<object> filters = new List<object> { AllDesigns, Favorites, PurchasedDesigns, UserDesigns, FreeDesigns };

        [ObservableProperty]
        private object selectedFilter = AllDesigns;

        [ObservableProperty]
        private bool isFiltersLibrary_ButtonsVisible;

        [ObservableProperty]
        private bool isFiltersPath_Visible = true;

        [ObservableProperty]
        private string searchText;

        [ObservableProperty]
        private bool multipleSelection;

        [ObservableProperty]
        private object selectedItem;

        /// <summary>
        /// EndSelection assigns a new list instead of clearing this one.
        /// </summary>
        [ObservableProperty]
        private IList<object> selectedItems = new List<object>();

        [ObservableProperty]
        private bool isSyncing;

        [ObservableProperty]
        private bool isReady;

        [ObservableProperty]
        private bool isEmpty;

        /// <summary>
        /// Text of the offline box with {0} for its link (ConnectAsyncCommand); null hides the box.
        /// </summary>
        [ObservableProperty]
        private string syncFailedMessageFormat;

        [ObservableProperty]
        private bool suggestionsEnabled;

        [ObservableProperty]
        private bool loadingSuggestions;

        [ObservableProperty]
        private bool suggestionsAreVisible;

        [ObservableProperty]
        private IList<StoreItem> suggestions;

        public BrowserViewModel(ICloud cloud, ILibraryFilterSortCache filterSortCache, IEmbeddedDesigns embeddedDesigns)
        {
            this.cloud = cloud;
            this.filterSortCache = filterSortCache;
            this.embeddedDesigns = embeddedDesigns;
            // ConnectAsync and BuyStoreDesignAsync carry no RelayCommand attribute, so their
            // commands are built here.
            ConnectAsyncCommand = new AsyncRelayCommand(ConnectAsync);
            BuyStoreDesignAsyncCommand = new AsyncRelayCommand<string>(BuyStoreDesignAsync);

            // Status messages from any ICloudLibrary update the matching shown item in place,
            // without a refresh.
            MessagingCenter.Subscribe<ICloudLibrary, CloudEntryStatusChangedMessage>(this, "CloudEntryStatusChangedMessage", (library, message) => OnEntryStatusChanged(message));
        }

        // the list's footer (no designs found, store suggestions) binds to this view model
        public object SuggestionsContext => this;

        /// <summary>
        /// Shared fallback image for failed thumbnails and for suggestions without a thumbnail.
        /// </summary>
        public ImageSource BrokenThumb { get; } = ImageSource.FromFile("broken_thumb.png");

        // thumbnails loaded ahead of the first visible item
        public int AutoLoadMaxThumbs { get; set; } = 30;

        public IAsyncRelayCommand ConnectAsyncCommand { get; }

        public IAsyncRelayCommand<string> BuyStoreDesignAsyncCommand { get; }

        public override async Task InitializeAsync(object parameter)
        {
            folderPicker = parameter as FolderPickerModel;
            // Without a FilesPickerModel parameter a new model is created, so PickFilesAsync
            // always has one to fill.
            filesPicker = parameter as FilesPickerModel ?? new FilesPickerModel();
            IsFolderPicker = folderPicker != null;
            // Every mode that is not folder picking is file picking.
            IsLibraryFilePicker = !IsFolderPicker;
            IsFiltersLibrary_ButtonsVisible = IsLibraryFilePicker;
            if (IsFolderPicker)
            {
                bool move = folderPicker.DialogType == FolderPickerModel.Move;
                Title = move ? Lang.SelectDestination : Lang.SaveLocation;
                FolderPickerText = move ? Lang.Move : Lang.SaveHere;
            }

            var library = cloud.CurrentLibrary;
            // The library must finish initializing before its index is read below.
            await library.Initialization;

            // start where the last pick was made: a folder id or a filter
            string start = folderPicker?.PickedFolder?.Id ?? filesPicker.LibraryPage;
            // Maps the stored page back to the filter name, so the Contains check below can
            // recognise it.
            if (start == FilesPickerModel.FreeDesignsPage)
                start = FreeDesigns;
            // A filter name opens the filter view (file picking only). The name is still looked up
            // as an id below, and when that finds no folder, currentFolder falls back to the
            // HomeId entry, which SetFolderView would then show.
            if (IsLibraryFilePicker && Filters.Contains(start))
            {
                FilterView = true;
                SelectedFilter = start;
            }
            currentFolder = start == null ? null : library.Index.FindDisplayEntryById(start);
            // A file id, an unknown id or no start at all all lead to the HomeId folder.
            if (currentFolder?.IsFolder != true)
                currentFolder = library.Index.FindEntryById(HomeId);

            await RefreshAsync();
        }

        public override async void OnComeBack()
        {
            // OnComeBack runs on any return to this page. Without a pending move, `picked` is null
            // and the page only refreshes. The values are copied before the fields are cleared, so
            // a later return cannot repeat the move.
            var picked = moveRequest?.PickedFolder;
            var moving = movingEntries;
            moveRequest = null;
            movingEntries = null;
            // A sync is started only when Move reports at least one moved entry.
            if (picked != null && cloud.CurrentLibrary.Move(moving, picked).Count > 0)
                await SyncChangesAsync();
            else
                await RefreshAsync();
        }

        private async Task RefreshAsync()
        {
            var library = cloud.CurrentLibrary;
            // Whitespace-only search text counts as no search.
            string query = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim();
            IEnumerable<CloudEntry> list;
            // Three sources. The filter view, or a search while picking files, lists across the
            // whole library. A missing folder gives an empty list. Otherwise the current folder's
            // children are shown, and in a folder picker the search text filters nothing.
            if (FilterView || (query != null && !IsFolderPicker))
            {
                // a search out of the filters looks through the whole library
                list = GetFilterEntries(library, FilterView ? SelectedFilter as string : AllDesigns);
                if (query != null)
                {
                    // The filter is resolved from the container, with the query passed as its
                    // named constructor parameter "query".
                    var filter = ViewModelLocator.Resolve<ICloudEntryFilter>(new NamedParameterOverloads { ["query"] = query });
                    list = list.Where(filter.Match);
                }
            }
            else if (currentFolder == null)
            {
                list = Enumerable.Empty<CloudEntry>();
            }
            else
            {
                // A folder picker lists only folders; otherwise files must also pass
                // filterSortCache.Match. Because false sorts before true, folders come first, then
                // every group is sorted by name in the current culture.
                list = library.Index.GetChildrenOf(currentFolder, e => e.IsFolder || (!IsFolderPicker && filterSortCache.Match(e)))
                    .OrderBy(e => !e.IsFolder).ThenBy(e => e.Name, StringComparer.CurrentCulture);
            }
            // The entries are materialised once, so Items and UserShowMoreItems page the same
            // snapshot.
            entries = list.ToList();
            // Loaded before the items are created, because CreateItem reads it.
            pendingUploads = await library.GetPendingUploadsAsync();

            // Thumbnail loads of the previous refresh stop writing to their items once this token
            // is cancelled.
            thumbsCancellation.Cancel();
            thumbsCancellation = new CancellationTokenSource();
            // Example: with 150 entries, Items starts with 60, and UserShowMoreItems adds the
            // rest.
            Items = new ObservableCollection<CloudItem>(entries.Take(InitialNumberOfItems).Select(CreateItem));

            // The path is empty in the filter view or without a folder; otherwise its last element
            // is marked as the current, innermost folder.
            var path = FilterView || currentFolder == null ? new List<CloudItem>() :
                library.Index.GetPathOf(currentFolder).Select(f => new CloudItem(f) { Name = f.GetFolderDisplayName(Translator) }).ToList();
            if (path.Count > 0)
                path[path.Count - 1].IsCurrentFolder = path[path.Count - 1].IsInnermostFolder = true;
            FolderStack = path;

            // The path and filter bar is hidden while a search runs in the folder view.
            IsFiltersPath_Visible = FilterView || query == null;
            CanCreateFolder = GetCanCreateFolder();
            // Picking is refused in the recycle bin and in anything inside it.
            CanPickFolder = IsFolderPicker && currentFolder != null && currentFolder.Id != RecycleBinId && !currentFolder.IsDescendantOf(RecycleBinId);
            IsEmpty = Items.Count == 0;
            IsReady = true;
            UpdateSyncFailedMessage();
            // Loads thumbnails for the first AutoLoadMaxThumbs items.
            UpdateVisibleItems(0, 0);
            // Not awaited. Suggestions are requested only for a search outside a folder picker;
            // with 4 entries fewResults is true, while with 6 the suggestions are only cleared.
            _ = LoadSuggestionsAsync(query != null && !IsFolderPicker ? query : null, entries.Count < FewResults);
        }

        private IEnumerable<CloudEntry> GetFilterEntries(ICloudLibrary library, string filter)
        {
            var libraryEntries = filterSortCache.GetEntries(library);
            switch (filter)
            {
                // FreeDesigns returns only the embedded designs. Purchased and user designs are
                // library entries selected by Type and left unsorted here. Favorites and any other
                // value, null included, merge both sources sorted by name.
                case FreeDesigns:
                    return embeddedDesigns.Entries;
                case PurchasedDesigns:
                    return libraryEntries.Where(e => e.Type == CloudEntryType.PurchasedFile);
                case UserDesigns:
                    return libraryEntries.Where(e => e.Type == CloudEntryType.UserCreatedFile);
                case Favorites:
                    return libraryEntries.Concat(embeddedDesigns.Entries).Where(e => library.GetEntryFlags(e).HasFlag(CloudEntryFlags.Favourite))
                        .OrderBy(e => e.Name, StringComparer.CurrentCulture);
                default:
                    return libraryEntries.Concat(embeddedDesigns.Entries).OrderBy(e => e.Name, StringComparer.CurrentCulture);
            }
        }

        private CloudItem CreateItem(CloudEntry entry)
        {
            var library = cloud.CurrentLibrary;
            var flags = library.GetEntryFlags(entry);
            // No pending upload leaves `upload` null, so SyncStatus is null.
            pendingUploads.TryGetValue(entry.Id, out var upload);
            return new CloudItem(entry)
            {
                Name = entry.IsFolder ? entry.GetFolderDisplayName(Translator) : entry.Name,
                IsFavourite = flags.HasFlag(CloudEntryFlags.Favourite),
                IsNew = !entry.IsFolder && entry.Type != CloudEntryType.LocalFile && !flags.HasFlag(CloudEntryFlags.Viewed),
                SyncStatus = upload == null ? (CloudEntrySyncStatus?)null :
                    upload.Flags.HasFlag(ValdaNex.Cache.NewLibEntry.NewLibEntryFlags.UploadFailed) ? CloudEntrySyncStatus.Failed : CloudEntrySyncStatus.InProgress,
                // only shown until its upload is done, not yet in the library's index
                NotCreated = entry.Type != CloudEntryType.LocalFile && library.Index.FindEntryById(entry.Id) == null
            };
        }

        public bool GetCanCreateFolder()
        {
            return !FilterView && !MultipleSelection && string.IsNullOrWhiteSpace(SearchText) && currentFolder != null &&
                currentFolder.Id != RecycleBinId && !currentFolder.IsDescendantOf(RecycleBinId);
        }

        /// <summary>
        /// Loads the thumbnails of the items shown (and of AutoLoadMaxThumbs items from the first one on).
        /// </summary>
        public void UpdateVisibleItems(int first, int last)
        {
            var items = Items;
            var toLoad = new List<CloudItem>();
            // Example with first and last both 0 and AutoLoadMaxThumbs 30: 100 items give last =
            // min(max(0, 29), 99) = 29; 10 items give 9; an empty list gives -1, so the loop never
            // runs.
            last = Math.Min(Math.Max(last, first + AutoLoadMaxThumbs - 1), items.Count - 1);
            for (int i = Math.Max(first, 0); i <= last; i++)
            {
                // The flag is set before the load, so scrolling back never starts a second load
                // for the same item. Folders have no thumbnail to load.
                if (!items[i].LoadingStarted && !items[i].IsFolder)
                {
                    items[i].LoadingStarted = true;
                    toLoad.Add(items[i]);
                }
            }
            if (toLoad.Count > 0)
                _ = LoadThumbnailsAsync(toLoad, thumbsCancellation.Token);
        }

        private async Task LoadThumbnailsAsync(List<CloudItem> items, CancellationToken cancellation)
        {
            // Embedded designs get their thumbnail at once, looked up by name.
            foreach (var item in items.Where(i => i.Entry.Type == CloudEntryType.LocalFile))
                item.Thumbnail = embeddedDesigns.GetThumb(item.Entry.Name);

            var cloudItems = items.Where(i => i.Entry.Type != CloudEntryType.LocalFile).ToList();
            if (cloudItems.Count == 0)
                return;
            // one task per entry, in their order
            var thumbs = cloud.GetThumbs(cloudItems.Select(i => i.Entry), cancellation);
            for (int i = 0; i < thumbs.Length; i++)
            {
                ImageSource thumb = null;
                try
                {
                    // Each element is a task whose result is another task, hence the double await.
                    // Any exception leaves `thumb` null.
                    thumb = (await await thumbs[i]).Value;
                }
                catch (Exception)
                {
                    // not loaded: the broken thumbnail shows
                }
                // Checked after each await; after cancellation the remaining items are not
                // touched.
                if (cancellation.IsCancellationRequested)
                    return;
                cloudItems[i].Thumbnail = thumb ?? BrokenThumb;
            }
        }

        [RelayCommand]
        private void UserShowMoreItems(int count)
        {
            // The count comes from the command parameter. Entries continue where Items ends, and
            // at the end of `entries` nothing is added.
            foreach (var entry in entries.Skip(Items.Count).Take(count).ToList())
                Items.Add(CreateItem(entry));
        }

        [RelayCommand]
        private Task GoToFolder(CloudItem item)
        {
            // During multiple selection a tap on a folder does not open it.
            return MultipleSelection ? Task.CompletedTask : OpenFolderAsync(item.Entry);
        }

        [RelayCommand]
        private Task GoToFolderInStack(CloudItem item)
        {
            return OpenFolderAsync(item.Entry);
        }

        private Task OpenFolderAsync(CloudEntry folder)
        {
            // Set before RefreshAsync, which reads it.
            currentFolder = folder;
            return RefreshAsync();
        }

        /// <summary>
        /// The back button: leaves multiple selection, then goes up the folders; false lets the page go.
        /// </summary>
        public bool GoToParentFolder()
        {
            // Back first ends multiple selection and stays on the page.
            if (MultipleSelection)
            {
                EndSelection();
                return true;
            }
            // Returns false, so the page may close, in the filter view, without a folder, at the
            // HomeId folder, or while search text is set.
            if (FilterView || currentFolder == null || currentFolder.Id == HomeId || !string.IsNullOrWhiteSpace(SearchText))
                return false;

            var parent = cloud.CurrentLibrary.Index.FindEntryById(currentFolder.GetParentId());
            if (parent == null)
                return false;
            // Not awaited; true is returned at once.
            _ = OpenFolderAsync(parent);
            return true;
        }

        [RelayCommand]
        private Task SetFilterView()
        {
            FilterView = true;
            return RefreshAsync();
        }

        [RelayCommand]
        private Task SetFolderView()
        {
            FilterView = false;
            return RefreshAsync();
        }

        [RelayCommand]
        private Task SelectedFilterChanged()
        {
            return RefreshAsync();
        }

        [RelayCommand]
        private Task PerformSearch()
        {
            return RefreshAsync();
        }

        /// <summary>
        /// A folder opens; a file is picked when this page picks files.
        /// </summary>
        public Task Open(CloudItem item)
        {
            // Folders open in both modes; a file does nothing in a folder picker.
            if (item.IsFolder)
                return OpenFolderAsync(item.Entry);
            return IsLibraryFilePicker ? PickFilesAsync(new[] { item }) : Task.CompletedTask;
        }

        [RelayCommand]
        private Task Merge(IList<object> selected)
        {
            // Folders among the selection are skipped by PickFilesAsync.
            return PickFilesAsync(selected.OfType<CloudItem>().ToList());
        }

        private Task PickFilesAsync(IEnumerable<CloudItem> picked)
        {
            var filter = SelectedFilter as string;
            // Cleared first, so files from an earlier pick do not remain.
            filesPicker.Clear();
            // Remembers the page for the next opening: the folder id in the folder view, otherwise
            // the filter name, with FreeDesigns stored as FreeDesignsPage.
            filesPicker.LibraryPage = !FilterView ? currentFolder?.Id : filter == FreeDesigns ? FilesPickerModel.FreeDesignsPage : filter;
            foreach (var item in picked.Where(i => !i.IsFolder))
            {
                // A separate provider is resolved for each file.
                var provider = ViewModelLocator.Resolve<IDesignDataProvider>();
                provider.Initialize(item.Entry);
                filesPicker.Add(provider);
                // Cloud files not yet viewed are marked Viewed in the background, and a
                // CloudException only updates the offline box. IsNew is cleared locally either
                // way.
                if (item.Entry.Type != CloudEntryType.LocalFile && !item.Entry.Flags.HasFlag(CloudEntryFlags.Viewed))
                    _ = RunSafeAsync(() => cloud.CurrentLibrary.SetEntryFlagsAsync(item.Entry, CloudEntryFlags.Viewed));
                item.IsNew = false;
            }
            EndSelection();
            return NavigationService.GoBackAsync();
        }

        [RelayCommand]
        private Task PickFolder()
        {
            folderPicker.PickedFolder = currentFolder;
            // The caller receives both the folder entry and its translated path text.
            folderPicker.Address = currentFolder.GetPathString(Translator);
            return NavigationService.GoBackAsync();
        }

        [RelayCommand]
        private async Task CreateFolder()
        {
            var result = await PromptAsync(Lang.CreateFolder, "");
            // Cancel, a blank name or a false result from CreateFolder does nothing; the name is
            // trimmed.
            if (result.Ok && !string.IsNullOrWhiteSpace(result.Text) && cloud.CurrentLibrary.CreateFolder(currentFolder, result.Text.Trim()))
                await SyncChangesAsync();
        }

        public async Task Rename()
        {
            // Acts only on a single selected CloudItem.
            if (!(SelectedItem is CloudItem item))
                return;
            SelectedItem = null;
            var result = await PromptAsync(item.IsFolder ? Lang.Rename : Lang.RenameFile, item.Entry.Name);
            // An unchanged name is skipped; a non-null result from Rename triggers the sync.
            if (result.Ok && !string.IsNullOrWhiteSpace(result.Text) && result.Text.Trim() != item.Entry.Name &&
                cloud.CurrentLibrary.Rename(item.Entry, result.Text.Trim()) != null)
                await SyncChangesAsync();
        }

        /// <summary>
        /// Moves the selection to the recycle bin; what is in the recycle bin goes for good, once confirmed.
        /// </summary>
        public async Task Delete()
        {
            var selected = GetSelectedEntries();
            if (selected.Count == 0)
                return;
            // Deletion is permanent only when every selected entry is inside the recycle bin. A
            // mix of items inside and outside moves all of them to the bin without asking.
            bool permanently = selected.All(e => e.IsDescendantOf(RecycleBinId));
            if (permanently && !await UserDialogs.Instance.ConfirmAsync(selected.Count == 1 ?
                string.Format(Lang.DeletePermanentlyItemQuestion, selected[0].Name) : string.Format(Lang.DeletePermanentlyItemsQuestion, selected.Count),
                null, Lang.Delete, Lang.Cancel))
                return;

            // The selection ends before removal, whether or not anything gets removed.
            EndSelection();
            if ((await cloud.CurrentLibrary.Remove(selected, permanently)).Count > 0)
                await SyncChangesAsync();
        }

        /// <summary>
        /// Opens a folder picker; OnComeBack moves the selection to the folder picked.
        /// </summary>
        public Task Move()
        {
            // Captured before EndSelection clears the selection.
            movingEntries = GetSelectedEntries();
            if (movingEntries.Count == 0)
                return Task.CompletedTask;
            EndSelection();
            // With DialogType Move, the new instance shows the destination title and the Move
            // button.
            moveRequest = new FolderPickerModel { DialogType = FolderPickerModel.Move };
            return NavigationService.NavigateToAsync<BrowserViewModel>(moveRequest, false);
        }

        public async Task RetryUploadAsync()
        {
            if (SelectedItem is CloudItem item)
            {
                SelectedItem = null;
                // Identified by id; no refresh follows here, so the item's new status arrives
                // through OnEntryStatusChanged.
                await cloud.CurrentLibrary.RetryUploadAsync(item.Id);
            }
        }

        [RelayCommand]
        private async Task ToggleFavourite(CloudItem item)
        {
            if (item == null)
                return;
            var library = cloud.CurrentLibrary;
            // After the toggle the entry is read again from the index, and IsFavourite comes from
            // the library's flags, so the star matches the library even when the toggle failed.
            await RunSafeAsync(() => library.ToggleEntryFlagsAsync(item.Id, CloudEntryFlags.Favourite));
            item.Entry = library.Index.FindDisplayEntryById(item.Id) ?? item.Entry;
            item.IsFavourite = library.GetEntryFlags(item.Entry).HasFlag(CloudEntryFlags.Favourite);
            // In the Favorites filter, a refresh removes an entry that is no longer a favourite.
            if (FilterView && Favorites.Equals(SelectedFilter))
                await RefreshAsync();
        }

        // the list's RefreshView sets IsSyncing (which runs this command) and shows it until this is done
        [RelayCommand]
        private async Task Sync()
        {
            // The finally block stops the refresh indicator even when the sync throws something
            // other than a CloudException.
            try
            {
                // When logged out there is no sync, but the list still refreshes.
                if (cloud.CurrentLibrary.IsUserLoggedIn)
                    await RunSafeAsync(() => cloud.CurrentLibrary.SafeSync(false));
            }
            finally
            {
                IsSyncing = false;
            }
            await RefreshAsync();
        }

        // the link of the offline box: signs in again the account that is offline, or syncs
        private async Task ConnectAsync()
        {
            var library = cloud.CurrentLibrary;
            // When logged in, the link syncs. When logged out with a remembered email, it signs
            // in, and only a successful login refreshes.
            if (library.IsUserLoggedIn)
                await SyncCommand.ExecuteAsync();
            else if (!string.IsNullOrEmpty(library.Email) && await new DraveBex.Cloud.Login(cloud).LoginAsync(library, false))
                await RefreshAsync();
        }

        // a store suggestion: opens the design when it is already in the library, else its store page
        private async Task BuyStoreDesignAsync(string id)
        {
            // A design already in the library opens as if tapped; otherwise its store page opens
            // with the design id.
            var entry = cloud.CurrentLibrary.Index.FindEntryById(id);
            if (entry != null)
                await Open(CreateItem(entry));
            else
                await Browser.OpenAsync($"{ValdaNex.Constants.StoreUrl}/design/{id}");
        }

        private async Task LoadSuggestionsAsync(string query, bool fewResults)
        {
            // Cancels the suggestion load of the previous refresh.
            suggestionsCancellation.Cancel();
            suggestionsCancellation = new CancellationTokenSource();
            var cancellation = suggestionsCancellation.Token;
            // The footer is enabled for any search, but the store is queried only when results are
            // few.
            SuggestionsEnabled = query != null;
            Suggestions = null;
            SuggestionsAreVisible = false;
            LoadingSuggestions = query != null && fewResults;
            if (!LoadingSuggestions)
                return;

            var library = cloud.CurrentLibrary;
            try
            {
                var designs = await library.GetDesignsAsync(SuggestionsCount, 0, StoreDesignsOrder.Relevance, query, cancellation);
                // Waited as a whole and read as a dictionary keyed by design id.
                var thumbs = await cloud.GetThumbs(designs.Select(d => d.Id).ToList(), cancellation);
                try
                {
                    // Loaded at most once; a CloudException leaves it null, so prices show without
                    // a currency.
                    userData ??= await library.GetUserDataAsync();
                }
                catch (CloudException)
                {
                    // prices without their currency
                }
                // A newer refresh has started, so these results are dropped.
                if (cancellation.IsCancellationRequested)
                    return;
                Suggestions = designs.Select(d => new StoreItem(d.Id.ToString())
                {
                    Type = d.CutType,
                    Price = userData?.CurrencyCode == null ? $"{d.Price:0.00}" : $"{d.Price:0.00} {userData.CurrencyCode}",
                    Thumbnail = thumbs.TryGetValue(d.Id, out var thumb) ? thumb : BrokenThumb
                }).ToList();
                SuggestionsAreVisible = Suggestions.Count > 0;
            }
            catch (Exception)
            {
                // no store (offline): no suggestions
            }
            // Only the current load clears the flag, so a cancelled one cannot hide the indicator
            // of a newer load.
            if (!cancellation.IsCancellationRequested)
                LoadingSuggestions = false;
        }

        private void OnEntryStatusChanged(CloudEntryStatusChangedMessage message)
        {
            // Only items already in Items are updated.
            var item = Items.FirstOrDefault(i => i.Id == message.Entry.Id);
            if (item != null)
            {
                item.Entry = message.Entry;
                item.SyncStatus = message.SyncStatus;
                item.NotCreated = cloud.CurrentLibrary.Index.FindEntryById(item.Id) == null;
            }
        }

        private void UpdateSyncFailedMessage()
        {
            var library = cloud.CurrentLibrary;
            var error = library.LastSyncException;
            // A sync error is translated, and an empty translation falls back to Lang.SyncFailed.
            // A logged-out library with a remembered email gives LoggedOffLibraryMessage. " {0}"
            // is then appended for the link; no message hides the box.
            string message = error != null ? CloudExceptions.Translate(error) :
                !library.IsUserLoggedIn && !string.IsNullOrEmpty(library.Email) ? Lang.LoggedOffLibraryMessage : null;
            SyncFailedMessageFormat = message == null ? null : (message == "" ? Lang.SyncFailed : message) + " {0}";
        }

        // saves the changes just made to the server
        private async Task SyncChangesAsync()
        {
            // The first refresh shows the local change at once; after a sync, a second refresh
            // shows the server state.
            await RefreshAsync();
            if (cloud.CurrentLibrary.IsUserLoggedIn)
            {
                await RunSafeAsync(() => cloud.CurrentLibrary.SafeSync(true));
                await RefreshAsync();
            }
        }

        // a cloud error is shown in the offline box instead of failing the action
        private async Task RunSafeAsync(Func<Task> action)
        {
            // Only CloudException is swallowed; the message is updated after success or after such
            // an error.
            try
            {
                await action();
            }
            catch (CloudException)
            {
            }
            UpdateSyncFailedMessage();
        }

        private List<CloudEntry> GetSelectedEntries()
        {
            // In single mode the result is the selected CloudItem alone, or empty when there is
            // none.
            var selected = MultipleSelection ? SelectedItems.OfType<CloudItem>() : new[] { SelectedItem as CloudItem }.Where(i => i != null);
            return selected.Select(i => i.Entry).ToList();
        }

        private void EndSelection()
        {
            MultipleSelection = false;
            SelectedItem = null;
            SelectedItems = new List<object>();
            IsFiltersLibrary_ButtonsVisible = IsLibraryFilePicker;
        }

        private static Task<PromptResult> PromptAsync(string message, string text)
        {
            // Turns the callback-based Prompt into a task that completes when the dialog closes.
            var answer = new TaskCompletionSource<PromptResult>();
            UserDialogs.Instance.Prompt(new PromptConfig
            {
                Message = message,
                Text = text,
                OkText = Lang.OK,
                CancelText = Lang.Cancel,
                OnAction = r => answer.TrySetResult(r)
            });
            return answer.Task;
        }
    }

    public static class AsyncRelayCommandExtensions
    {
        // BrowserView runs the sync command with no parameter
        public static Task ExecuteAsync(this IAsyncRelayCommand command)
        {
            // Passes null as the command parameter.
            return command.ExecuteAsync(null);
        }
    }
}
