/*
 * Points the base navigation service at the stack held in the Detail of a FlyoutPage, which sits
 * as the current page of the app's root NavigationPage, and subscribes to that Detail's Popped
 * event on start.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using ValdaNex;
using Application = Xamarin.Forms.Application;

namespace DraveBex.Navigation
{
    internal class MasterDetailNavigationService : NavigationService
    {
        public MasterDetailNavigationService(ICloud cloud) : base(cloud) { }

        protected override NavigationPage NavigationPage
        {
            get
            {
                // The casts assume that page shape: if the root or its current page has another
                // type, member access on null throws, while a Detail of another type yields null.
                return ((Application.Current.MainPage as NavigationPage).CurrentPage as FlyoutPage).Detail as NavigationPage;
            }

            set => ((Application.Current.MainPage as NavigationPage).CurrentPage as FlyoutPage).Detail = value;
        }

        public override void OnStart()
        {
            // Pattern checks make this a no-op when the page shape differs.
            if ((Application.Current.MainPage as NavigationPage)?.CurrentPage is FlyoutPage flyout)
                if (flyout.Detail is NavigationPage detail)
                    detail.Popped += NavigationPage_Popped;
        }
    }
}
