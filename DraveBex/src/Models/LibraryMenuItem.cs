/*
 * Describes one library menu entry: its id, the page type it opens, its icon, and the rule for
 * when it is shown.
 */
using Xamarin.Forms;

namespace DraveBex.Models
{
    public class LibraryMenuItem
    {
        public LibraryMenuItem()
        {
        }

        public string Id { get; set; }
        public System.Type TargetType { get; set; }
        public ImageSource Icon { get; set; }

        public enum Visibility { Always, OnlyIfLoggedIn, OnlyIfLoggedOut, OnlyOnAndroid, OnlyIfNotRestricted }
        public Visibility IsVisible { get; set; }
    }
}
