/*
 * Lists the saved user libraries other than the signed-in one so the user can switch accounts,
 * plus a default profile entry when login is not required. LoginAsUser always logs out first, then
 * chooses by the email value: an anonymous return, the add-account login page, or automatic login
 * as the chosen user. A successful logout sets needUpdate, so OnComeBack rebuilds the list once
 * when the page is shown again. Removing a library forces loginRequired to true and rebuilds the
 * list through InitializeAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Cloud;
using DraveBex.Models;
using DraveBex.Navigation;
using DraveBex.Resources;
using DraveBex.ViewModels.Arrange;
using ValdaNex;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DraveBex.ViewModels.Login
{
    public partial class SwitchUserViewModel : ViewModelBase
    {
        private readonly ICloud cloud;
        /// <summary>
        /// Set after a successful logout and cleared when OnComeBack refreshes the list.
        /// </summary>
        private bool needUpdate;
        /// <summary>
        /// When true, the default profile entry with an empty email is left out of the menu.
        /// </summary>
        private bool loginRequired;

        [ObservableProperty]
        private IList<UsersMenuItem> menuItems;

        [RelayCommand]
        private async Task LoginAsUser(string email)
        {
            var login = new DraveBex.Cloud.Login(cloud);
            if (await login.LogoutAsync())
            {
                needUpdate = true;
            }

            // An empty email is the default profile entry built in Initialize; the literal "add"
            // opens the login page with that value as its parameter; anything else is used as a
            // library email.
            if (string.IsNullOrEmpty(email))
            {
                cloud.CurrentUserIsAnonymous = true;
                await NavigationService.GoBackToAsync<FlyoutViewModel>();
            }
            else if ("add".Equals(email))
            {
                cloud.CurrentUserIsAnonymous = true;
                await NavigationService.NavigateToAsync<LoginViewModel>(email);
            }
            else
            {
                cloud.CurrentUserIsAnonymous = false;
                await NavigationService.TryAutoLogin(email, false);
            }
        }

        public SwitchUserViewModel(ICloud cloud)
        {
            this.cloud = cloud;
        }

        public override Task InitializeAsync(object parameter)
        {
            // The parameter is a boxed bool, or its text when the page is restored; the base keeps
            // it for DefaultSave.
            loginRequired = System.Convert.ToBoolean(parameter);
            Initialize();

            return base.InitializeAsync(parameter);
        }

        private void Initialize()
        {
            // Each library email becomes an item whose display name is the email itself.
            var enumerable = cloud.GetLibraries().Select(email => new UsersMenuItem
            {
                Email = email,
                Name = email
            });
            if (cloud.CurrentLibrary.IsUserLoggedIn)
            {
                // The filter reads CurrentLibrary lazily, at the moment the list copy below
                // enumerates it.
                enumerable = enumerable.Where(u => u.Email != cloud.CurrentLibrary.Email);
            }

            var menuItems = new List<UsersMenuItem>(enumerable);
            if (!loginRequired)
            {
                // This empty Email is the value LoginAsUser treats as the default profile.
                menuItems.Add(new UsersMenuItem
                {
                    Email = "",
                    Name = Lang.DefaultProfileLibrary
                });
            }

            MenuItems = menuItems;
        }

        public async Task RemoveLibraryDataAsync(string email)
        {
            if (await cloud.RemoveLibraryAsync(email))
            {
                // The assignment both sets the field and passes a boxed true as the parameter, so
                // after a removal the default entry is hidden and Convert.ToBoolean reads true
                // again.
                await InitializeAsync(loginRequired = true);
            }
        }

        public override void OnComeBack()
        {
            // The flag is cleared before rebuilding, so each logout triggers at most one refresh.
            if (needUpdate)
            {
                needUpdate = false;
                Initialize();
            }
        }
    }
}
