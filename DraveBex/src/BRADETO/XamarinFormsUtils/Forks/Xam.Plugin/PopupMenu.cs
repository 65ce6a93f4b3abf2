using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Forks.Xam.Plugin
{
    public delegate void ItemSelectedEventHandler(string item);

    /// <summary>
    /// A menu of ItemsSource's texts shown for an anchor view (as the page's action sheet); the chosen text
    /// goes to OnItemSelected, and nothing does when the menu is dismissed.
    /// </summary>
    public class PopupMenu : BindableObject
    {
        public IList ItemsSource { get; set; }

        public event ItemSelectedEventHandler OnItemSelected;

        public async void ShowPopup(View anchor)
        {
            Element element = anchor;
            while (element != null && !(element is Page))
                element = element.Parent;
            var page = element as Page ?? Application.Current?.MainPage;
            if (page == null || ItemsSource == null)
                return;
            var items = ItemsSource.Cast<object>().Select(item => item?.ToString()).ToArray();
            var choice = await page.DisplayActionSheet(null, null, null, items);
            if (choice != null && items.Contains(choice))
                OnItemSelected?.Invoke(choice);
        }
    }
}
