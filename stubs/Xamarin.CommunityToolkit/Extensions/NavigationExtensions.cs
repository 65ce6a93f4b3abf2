// Stand-in for Xamarin.CommunityToolkit.Extensions.NavigationExtensions: showing a popup puts it
// in OpenPopups (newest last) until it is dismissed, where a run finds it to drive it.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        static readonly List<Popup> open = new List<Popup>();

        /// <summary>The popups shown and not yet dismissed.</summary>
        public static IReadOnlyList<Popup> OpenPopups
        {
            get { lock (open) return open.ToArray(); }
        }

        public static void ShowPopup(this INavigation navigation, Popup popup)
        {
            lock (open)
                open.Add(popup);
        }

        public static Task<object> ShowPopupAsync(this INavigation navigation, Popup popup)
        {
            ShowPopup(navigation, popup);
            return popup.Result;
        }

        internal static void Close(Popup popup)
        {
            lock (open)
                open.Remove(popup);
        }
    }
}
