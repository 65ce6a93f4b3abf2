/*
 * Wraps a CloudEntry as a bindable list item. Id and IsFolder come straight from the entry.
 * Display state such as name, thumbnail, sync status and flags is held locally and raises change
 * notifications through SetProperty only when a value actually changes.
 */
using Xamarin.Forms;
using ValdaNex;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DraveBex.Models
{
    // Thumbnail, LoadingStarted, SyncStatus and IsFavourite change after the item is bound.
    public class CloudItem : ObservableObject
    {
        public CloudItem(CloudEntry entry)
        {
            Entry = entry;
        }

        /// <summary>
        /// Id and IsFolder read Entry on every call instead of caching, so replacing Entry changes
        /// them at once. Entry must be non-null when they are read.
        /// </summary>
        public string Id { get { return Entry.Id; } }

        // name that will be displayed
        public string Name { get => name; set => SetProperty(ref name, value); }
        string name;

        // thumbnail to display
        public ImageSource Thumbnail { get => thumbnail; set => SetProperty(ref thumbnail, value); }
        ImageSource thumbnail;
        public bool LoadingStarted { get => loadingStarted; internal set => SetProperty(ref loadingStarted, value); }
        bool loadingStarted;
        public CloudEntry Entry { get; set; }
        public CloudEntrySyncStatus? SyncStatus { get => syncStatus; set => SetProperty(ref syncStatus, value); }
        CloudEntrySyncStatus? syncStatus;
        /// <summary>
        /// IsFavourite and IsNew also back IsCurrentFolder and IsInnermostFolder, so setting either
        /// alias changes the same field and raises the notification under the backing property's
        /// name.
        /// </summary>
        public bool IsFavourite { get => isFavourite; set => SetProperty(ref isFavourite, value); }
        bool isFavourite;
        public bool IsNew { get => isNew; set => SetProperty(ref isNew, value); }
        bool isNew;

        public bool IsFolder { get { return Entry.IsFolder; } }

        // animate select highlight
        public bool IsCurrentFolder { get { return IsFavourite; } set { IsFavourite = value; } }

        // innermost folder
        public bool IsInnermostFolder { get { return IsNew; } set { IsNew = value; } } 

        public bool NotCreated { get; internal set; }
    }
}
