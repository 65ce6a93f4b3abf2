using Xamarin.Forms;
using ValdaNex;

namespace DraveBex.Models
{
    public class CloudItem
    {
        public CloudItem(CloudEntry entry)
        {
            Entry = entry;
        }

        public string Id { get { return Entry.Id; } }

        // name that will be displayed
        public string Name { get; set; }

        // thumbnail to display
        public ImageSource Thumbnail { get; set; }
        public bool LoadingStarted { get; internal set; }
        public CloudEntry Entry { get; set; }
        public CloudEntrySyncStatus? SyncStatus { get; set; }
        public bool IsFavourite { get; set; }
        public bool IsNew { get; set; }

        public bool IsFolder { get { return Entry.IsFolder; } }

        // animate select highlight
        public bool IsCurrentFolder { get { return IsFavourite; } set { IsFavourite = value; } }

        // innermost folder
        public bool IsInnermostFolder { get { return IsNew; } set { IsNew = value; } } 

        public bool NotCreated { get; internal set; }
    }
}
