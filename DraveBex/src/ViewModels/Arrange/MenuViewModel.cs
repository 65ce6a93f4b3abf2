/*
 * Holds the side menu's state: version text, login status and the menu items to show. Initialize
 * reads the current user from the cloud and, when asked, filters MenuItems by platform,
 * restriction and login state, so MenuItems must be assigned first. Coming back to the view
 * filters again only when the login state or user has changed, and restoring simply initializes
 * again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraveBex.Models;
using DraveBex.Settings;
using ValdaNex;
using BRADETO.XamarinFormsUtils.AppState;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraveBex.ViewModels.Arrange
{
    public partial class MenuViewModel : ViewModelBase, IPersistentViewModel
    {
        readonly ICloud cloud;
        readonly ISettings settings;

        public MenuViewModel(ICloud cloud, ISettings settings)
        {
            this.cloud = cloud;
            this.settings = settings;
            // A name such as "2.1 (15, abc)" splits into "2.1 ", "15, abc" and "", giving Version
            // "2.1 (15)" and BuildNumber "abc"; with no comma inside the parentheses, only the
            // text before them is kept.
            var versionParts = DependencyService.Get<BRADETO.XamarinFormsUtils.ICrossPackageInfo>().VersionName.Split('(', ')');
            Version = versionParts[0].Trim();
            if (versionParts.Length > 1)
            {
                versionParts = versionParts[1].Split(new char[] { ',' }, 2);
                if (versionParts.Length > 1)
                {
                    Version = $"{Version} ({versionParts[0]})";
                    BuildNumber = versionParts[1].Trim();
                }
            }
        }

        public string Version { get; private set; }
        public string BuildNumber { get; private set; }

        [ObservableProperty]
        private bool loggedIn;
        [ObservableProperty]
        private string loggedUser = "";

        public IEnumerable<LibraryMenuItem> MenuItems { get; set; }

        [ObservableProperty]
        private IEnumerable<LibraryMenuItem> visibleMenuItems;

        public override Task InitializeAsync(object parameter)
        {
            Initialize(true);
            return Task.CompletedTask;
        }

        public void Initialize(bool all)
        {
            var library = cloud.CurrentLibrary;
            LoggedIn = !cloud.CurrentUserIsAnonymous;
            if (LoggedIn)
                LoggedUser = library.Email;
            else
                LoggedUser = "";
            if (all)
                VisibleMenuItems = FilterMenuItems(MenuItems);
        }

        public IEnumerable<LibraryMenuItem> FilterMenuItems(IEnumerable<LibraryMenuItem> items)
        {
            // OnlyIfNotRestricted items are always dropped and OnlyOnAndroid items only on iOS;
            // the login-dependent items follow the current LoggedIn value, so LoggedIn must be set
            // before this runs.
            if(Device.RuntimePlatform == Device.iOS)
                items = items.Where(i => i.IsVisible != LibraryMenuItem.Visibility.OnlyOnAndroid);
            items = items.Where(i => i.IsVisible != LibraryMenuItem.Visibility.OnlyIfNotRestricted);
            if (LoggedIn)
                return items.Where(i => i.IsVisible != LibraryMenuItem.Visibility.OnlyIfLoggedOut);
            else
                return items.Where(i => i.IsVisible != LibraryMenuItem.Visibility.OnlyIfLoggedIn);
        }

        public async Task Save(IDictionary<string, string> bag)
        {
        }

        public Task RestoreAsync(IDictionary<string, string> bag)
        {
            return InitializeAsync(null);
        }

        public override void OnComeBack()
        {
            // The login fields are refreshed every time, but the list is filtered again only when
            // LoggedIn no longer matches the anonymous flag or the signed-in email has changed.
            Initialize(LoggedIn == cloud.CurrentUserIsAnonymous || (LoggedIn && LoggedUser != cloud.CurrentLibrary.Email));
        }
    }
}
