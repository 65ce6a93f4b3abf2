/*
 * Drives page navigation for the app. A view model type is mapped by name to a page type, the page
 * is created, and it is either pushed onto the NavigationPage held in Application.Current.MainPage
 * or made the new main page. The page's view model, and for a FlyoutPage also the flyout and
 * detail view models, then get InitializeAsync. Going back walks the NavigationStack and removes
 * pages below the top before a single pop. The Popped handler calls OnComeBack on the view model
 * now on top. The login helpers pick the switch-user, login, splash or flyout screen from the
 * state of the cloud libraries.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

using Xamarin.Forms;

using ValdaNex;
using DraveBex.ViewModels;
using DraveBex.Cloud;
using DraveBex.ViewModels.Login;
using DraveBex.ViewModels.Arrange;
using DraveBex.ViewModels.Intro;

namespace DraveBex.Navigation
{
    public class NavigationService : INavigationService
    {
        private readonly ICloud cloud;

        /// <summary>
        /// Reads as null when the main page is not a NavigationPage; setting it replaces the whole
        /// main page, so the old stack goes with it.
        /// </summary>
        protected virtual NavigationPage NavigationPage
        {
            get {
                return Application.Current.MainPage as NavigationPage;
            }
            set
            {
                Application.Current.MainPage = value;
            }
        }
        public ViewModelBase CurrentPageViewModel => GetTopViewModel(0);
        public ViewModelBase PreviousPageViewModel => GetTopViewModel(1);
        public ViewModelBase GetTopViewModel(int level = 0)
        {
            var page = NavigationPage;
            // Level 0 is the top page and level 1 the page under it; with three pages, level 1
            // reads index 3 - 1 - 1 = 1. The level must stay below the stack count, and a
            // NavigationPage must exist.
            return page.Navigation.NavigationStack[page.Navigation.NavigationStack.Count - 1 - level].BindingContext as ViewModelBase;
        }

        public ViewModelBase FlyoutPageViewModel
        {
            get {
                // Null when the current page is not a FlyoutPage.
                return(NavigationPage.CurrentPage as FlyoutPage)?.Flyout.BindingContext as ViewModelBase;
            }
        }

        public NavigationService(ICloud cloud)
        {
            this.cloud = cloud;
        }

        public async Task NavigateToLoginAsync(bool cloudLoginRequired)
        {
            // Any known library, or a most-recently-used one with an email, leads to the
            // switch-user screen, which is pushed with cloudLoginRequired as its parameter;
            // otherwise the plain login screen is pushed.
            if (!string.IsNullOrEmpty(cloud.MostRecentlyUsedLibrary?.Email) || cloud.GetLibraries().Any())
            {
                await NavigateToAsync<SwitchUserViewModel>(cloudLoginRequired, false);
            }
            else
            {
                await NavigateToAsync<LoginViewModel>();
            }
        }

        public async Task TryAutoLogin(string email, bool startup)
        {
            DraveBex.Cloud.Login cloudLogin = new DraveBex.Cloud.Login(cloud);

            ICloudLibrary library = null;
            bool ok = false;
            // For null or "new", the most recently used library is taken: "new" accepts it
            // outright, null accepts it only if it is auto-logged-in. Any other value is looked up
            // as a library name.
            if (email == null || "new".Equals(email)) {            
                library = cloud.MostRecentlyUsedLibrary;
                if (library != null) {
                    ok = library.IsAutoLoggedIn || "new".Equals(email);
                }
            } else {
                library = cloud.FindLibraryByName(email.ToString());
                ok = library != null;
            }
            // A login is tried only with a stored password; otherwise a non-startup call just
            // returns to the flyout screen.
            if (ok && !string.IsNullOrEmpty(library.Password))
            {
                await NavigateToAsync<SplashViewModel>();
                bool okLogin = await cloudLogin.LoginAsync(library, true, false);
                if (okLogin)
                {
                    if (!startup)
                    {
                        // On success at startup nothing happens here; control reaches the final
                        // step, which replaces the splash with the flyout as main page.
                        await GoBackToAsync<FlyoutViewModel>();
                    }
                } else
                {
                    if (startup)
                    {
                        await NavigateToAsync<FlyoutViewModel>(null, true);
                        // Returning here keeps the final startup step from building the flyout
                        // main page a second time.
                        return;
                    } else
                    {
                        // The failed Login object becomes the login screen's parameter.
                        await NavigateToAsync<LoginViewModel>(cloudLogin, false);
                    }
                }
            } else
            {
                if (!startup) {
                    await GoBackToAsync<FlyoutViewModel>();
                }
            }
            // At startup the flyout always ends up as the root of a new NavigationPage, once per
            // call.
            if( startup )
            {
                await NavigateToAsync<FlyoutViewModel>(null, true);
            }
        }

        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsync(typeof(TViewModel), null, false);
        }

        public Task NavigateToAsync<TViewModel>(object parameter, bool setMainPage) where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsync(typeof(TViewModel), parameter, setMainPage);
        }

        public Task GoBackAsync()
        {
            var page = NavigationPage;
            if (page != null)
            {
                return page.PopAsync();
            }
            return Task.FromResult(true);
        }

        public Task GoBackToAsync<TViewModel>()
        {
            var page = NavigationPage;
            if (page != null)
            {
                // The search starts one below the top, so the top page itself is never matched.
                int last = page.Navigation.NavigationStack.Count - 2; 
                for (int i = last; i >= 0; i--)
                {
                    Page pp = page.Navigation.NavigationStack[i];
                    if (pp.BindingContext is TViewModel)
                    {
                        // Pages between the match and the top are removed one by one, re-reading
                        // the count after each removal; the top is then popped so the user goes
                        // straight to the match. With stack [A, B, C, D] and a match at A, C and
                        // then B are removed, and popping D shows A. Without a match the stack is
                        // left alone.
                        while (last > i)
                        {
                            pp = page.Navigation.NavigationStack[last];
                            page.Navigation.RemovePage(pp);
                            last = page.Navigation.NavigationStack.Count - 2;
                        }
                        return page.PopAsync();
                    }
                }
            }
            return Task.FromResult(true);
        }

        public TViewModel FindViewModel<TViewModel>(int anchestorLevel)
        {
            var page = NavigationPage;
            if (page != null)
            {
                int last = page.Navigation.NavigationStack.Count - 2;
                // anchestorLevel above 0 limits the search to that many pages under the top: with
                // 5 pages, last is 3 and level 2 gives a limit of 2, so indices 3 and 2 are
                // searched. Zero or less searches down to index 0. No match yields
                // default(TViewModel).
                int i_lower_limit = (anchestorLevel > 0 && last >= 0) ? Math.Max(0, last - anchestorLevel + 1) : 0;
                for (int i = last; i >= i_lower_limit; i--)
                {
                    object bc = page.Navigation.NavigationStack[i].BindingContext;
                    if (bc is TViewModel )
                    {
                        return (TViewModel)bc;
                    }
                }
            }
            return default(TViewModel);
        }

        public Task RemoveBackStackAsync()
        {
            var page = NavigationPage;
            if (page != null)
            {
                // The count is taken once because the stack shrinks; removing index 0 count times
                // leaves only the top page.
                int count = page.Navigation.NavigationStack.Count - 1;
                for (int i = 0; i < count; i++)
                {
                    var p = page.Navigation.NavigationStack[0];
                    page.Navigation.RemovePage(p);
                }
            }
            return Task.FromResult(true);
        }

        private async Task InternalNavigateToAsync(Type viewModelType, object parameter, bool setMainPage)
        {
            ViewModelBase.TrackNavigationEvent(viewModelType, "nav");

            // The page's BindingContext must be a ViewModelBase once it is constructed, for
            // example through ViewModelLocator's AutoWireViewModel property.
            Page page = CreatePage(viewModelType);

            // Captured before any assignment, since setting NavigationPage replaces the main page.
            var olNavigationPage = NavigationPage;
            if (setMainPage)
            {
                NavigationPage = new NavigationPage(page);
                // Removing and then adding keeps the handler attached exactly once. When there is
                // no previous page and no new main page is requested, the handler is not attached.
                NavigationPage.Popped -= NavigationPage_Popped;
                NavigationPage.Popped += NavigationPage_Popped;
            }
            else if (olNavigationPage is object)
            {
                await olNavigationPage.PushAsync(page);
                NavigationPage.Popped -= NavigationPage_Popped;
                NavigationPage.Popped += NavigationPage_Popped;
            }
            else
            {
                NavigationPage = new NavigationPage(page);
            }

            // Initialization runs after the page is already shown or pushed.
            await (page.BindingContext as ViewModelBase).InitializeAsync(parameter);

            if (page is FlyoutPage masterDetailPage)
            {
                await (masterDetailPage.Flyout.BindingContext as ViewModelBase).InitializeAsync(null);
                // The Detail must be a NavigationPage whose current page has a ViewModelBase
                // context.
                var detailPage = masterDetailPage.Detail as NavigationPage;
                await (detailPage.CurrentPage.BindingContext as ViewModelBase).InitializeAsync(null);
            }
        }

        protected void NavigationPage_Popped(object sender, NavigationEventArgs e)
        {
            NavigationPage navigationPage = sender as NavigationPage;  // Should equal to NavigationPage
            // CurrentPage is the page uncovered by the pop, so its view model is the one told it
            // came back.
            Page page = navigationPage.CurrentPage;
            if (page is object)
            {
                ViewModelBase vm = page.BindingContext as ViewModelBase;
                if (vm is object) {
                    ViewModelBase.TrackNavigationEvent(vm.GetType(), "back");
                    vm.OnComeBack();
                }
            }
        }

        private Type GetPageTypeForViewModel(Type viewModelType)
        {
            // Every "Model" in the full name is removed, which also turns the namespace into
            // Views. For example, DraveBex.ViewModels.Login.LoginViewModel becomes
            // DraveBex.Views.Login.LoginView in the same assembly.
            var viewName = viewModelType.FullName.Replace("Model", string.Empty);
            // Qualifying the name with the view model's assembly lets Type.GetType find the view
            // there; it yields null when no such type exists.
            var viewAssemblyName = viewModelType.GetTypeInfo().Assembly.FullName;
            var viewType = Type.GetType(string.Format(CultureInfo.InvariantCulture, "{0}, {1}", viewName, viewAssemblyName));
            return viewType;
        }

        private Page CreatePage(Type viewModelType)
        {
            Type pageType = GetPageTypeForViewModel(viewModelType);
            if (pageType == null)
            {
                throw new Exception($"Cannot locate page type for {viewModelType}");
            }

            Page page = null;
            try
            {
                // A page type without a parameterless constructor throws here. A type that is not
                // a Page yields null.
                page = Activator.CreateInstance(pageType) as Page;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // Exceptions thrown inside the page constructor arrive wrapped; the inner one is
                // rethrown with its original stack trace.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            return page;
        }

        public virtual void OnStart()
        {
            // Attaches Popped to the navigation page present at startup; ViewModelLocator.OnStart
            // calls this for each registered navigation service.
            NavigationPage navigationPage = NavigationPage;  // Should equal to NavigationPage
            if (navigationPage != null)
            {
                navigationPage.Popped += NavigationPage_Popped;
            }
        }
    }
}
