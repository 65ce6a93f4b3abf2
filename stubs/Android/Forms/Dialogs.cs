// Stand-in for the dialogs of Xamarin.Forms.Platform.Android (its popup manager): the alerts and action
// sheets that the pages of the activity's application ask for. No one is there to tap, so each is
// recorded in Shown (its title and message) and answered at once: an alert with AlertAccept, an action
// sheet with ActionSheetChoice (a button's text; the cancel button when it is null).
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Dialogs
    {
        public static List<string> Shown { get; } = new List<string>();

        public static bool AlertAccept { get; set; } = true;

        public static string ActionSheetChoice { get; set; }

        internal static void Subscribe(object activity, Application application)
        {
            bool Mine(Page page)
            {
                Element e = page;
                while (e != null && !(e is Application))
                    e = e.RealParent;
                return e == application;
            }
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, args) =>
            {
                if (!Mine(page))
                    return;
                Shown.Add(args.Title + ": " + args.Message);
                args.SetResult(AlertAccept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (page, args) =>
            {
                if (!Mine(page))
                    return;
                Shown.Add(args.Title);
                args.SetResult(ActionSheetChoice ?? args.Cancel);
            });
        }
    }
}
