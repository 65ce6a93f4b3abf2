// Stand-in for the screen side of Xamarin.Forms.Platform.Android (its Platform and page renderers):
// the page in front, with a navigation page's current page and a flyout page's flyout and detail,
// is laid out to the screen that the device reports (a navigation page's pages below its 56 dp bar,
// the flyout in a drawer 56 dp short of the screen's width), and a page sends Appearing when it
// comes on the screen and Disappearing when it leaves it: a push or pop, a new detail or main page,
// a modal page over it. Changes are looked at once the main thread is free, as the next frame would.
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Xamarin.Essentials;

namespace Xamarin.Forms.Platform.Android
{
    class Platform
    {
        const double BarHeight = 56;

        readonly Application application;
        List<Page> shown = new List<Page>();
        bool posted;

        public Platform(Application application)
        {
            this.application = application;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Post(); };
            application.DescendantAdded += (s, e) => Post();
            application.DescendantRemoved += (s, e) => Post();
            application.ModalPopped += (s, e) => Post();
            Post();
        }

        void Post()
        {
            if (posted)
                return;
            posted = true;
            new Handler(Looper.MainLooper).Post(Show);
        }

        void Show()
        {
            posted = false;
            var display = DeviceDisplay.MainDisplayInfo;
            var screen = new Rectangle(0, 0, display.Width / display.Density, display.Height / display.Density);
            var front = application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
            var now = new List<Page>();
            if (front != null)
                Lay(front, screen, now);
            foreach (var page in shown.Where(p => !now.Contains(p)).Reverse())
                page.SendDisappearing();
            foreach (var page in now.Where(p => !shown.Contains(p)))
                page.SendAppearing();
            shown = now;
        }

        static void Lay(Page page, Rectangle area, List<Page> now)
        {
            now.Add(page);
            var inside = new Rectangle(0, 0, area.Width, area.Height);
            if (page is NavigationPage navigation && navigation.CurrentPage != null)
            {
                var bar = NavigationPage.GetHasNavigationBar(navigation.CurrentPage) ? BarHeight : 0;
                ((IPageController)page).ContainerArea = inside = new Rectangle(0, bar, area.Width, area.Height - bar);
                page.Layout(area);
                Lay(navigation.CurrentPage, inside, now);
            }
            else if (page is FlyoutPage flyout && flyout.Flyout != null && flyout.Detail != null)
            {
                var controller = (IFlyoutPageController)flyout;
                controller.FlyoutBounds = new Rectangle(0, 0, area.Width - BarHeight, area.Height);
                controller.DetailBounds = inside;
                page.Layout(area);
                Lay(flyout.Flyout, controller.FlyoutBounds, now);
                Lay(flyout.Detail, inside, now);
            }
            else
                page.Layout(area);
        }
    }
}
