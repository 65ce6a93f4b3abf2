using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using DraveBex.Models;
using DraveBex.ViewModels;
using DraveBex.ViewModels.Arrange;
using DraveBex.ViewModels.Cloud;
using DraveBex.ViewModels.Login;
using DraveBex.Views.Arrange;
using DraveBex.Views.Cloud;
using DraveBex.Views.Login;
using ValdaNex;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    /// <summary>A library run: a new user on the cloud service, signed in from the start through the menu; signed out after.</summary>
    public abstract class LibraryRun : AppRun
    {
        protected const string Password = "secret1";
        protected readonly string email = $"lib{Guid.NewGuid():N}@example.com";

        protected LibraryRun()
        {
            File.Delete(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "appstate.json"));
            UserDialogs.PromptText = null;
            UserDialogs.ConfirmAnswer = true;
            var (_, reply) = Cloud.Service.Handle(new CloudRequest("create_user", new CoudRequestMethodParameters { Email = email, Password = Password }
                .Add("name", "Ann").Add("news", false)).ToString(), Cloud.Url);
            Assert.True((bool)reply["success"]);
        }

        // read on the main thread (in Until and Main)
        protected static ICloudLibrary Library => ViewModelLocator.Resolve<ICloud>().CurrentLibrary;

        protected static Page Shown => Front(Application.Current.MainPage);

        private static Page Front(Page page) => page is NavigationPage nav ? Front(nav.CurrentPage) : page is FlyoutPage flyout ? Front(flyout.Detail) : page;

        protected static ArrangeViewModel Arrange => (ArrangeViewModel)((ArrangeView)Shown).BindingContext;

        protected static void Run(Func<System.Threading.Tasks.Task> action) => Assert.True(Main(action).Wait(20000), "timed out");

        // the other tests of the run start with no one signed in, as after a new install
        public override void Dispose()
        {
            try
            {
                SignOut();
            }
            finally
            {
                base.Dispose();
            }
        }

        // a signed-in user switches to the default profile through the menu's Switch user
        protected static void SignOut()
        {
            if (Main(() => Library.IsUserLoggedIn))
            {
                SelectMenu("SwitchUser");
                Until(() => Shown is SwitchUserView);
                Main(() => ((SwitchUserViewModel)Shown.BindingContext).LoginAsUserCommand.Execute(""));
                Until(() => !Library.IsUserLoggedIn);
            }
        }

        protected static void SelectMenu(params string[] ids) => Main(() =>
        {
            var menu = ((MenuView)((FlyoutView)((NavigationPage)Application.Current.MainPage).RootPage).Flyout).ListView;
            menu.SelectedItem = menu.ItemsSource.Cast<LibraryMenuItem>().First(i => ids.Contains(i.Id));
        });

        // From the start to Arrange, then signs in through the menu's Sign in and the login page.
        protected void SignIn()
        {
            LaunchToArrange();
            // a user signed in before switches to the new one
            SelectMenu("SignIn", "SwitchUser");
            Until(() => Shown is LoginView || Shown is SwitchUserView);
            if (Top is SwitchUserView switchUser)
            {
                Main(() => ((SwitchUserViewModel)switchUser.BindingContext).LoginAsUserCommand.Execute("add"));
                Until(() => Shown is LoginView);
            }
            var login = (LoginView)Top;
            Main(() =>
            {
                login.FindByName<Entry>("Email").Text = email;
                login.FindByName<Entry>("Password").Text = Password;
            });
            Click(login, "Signin");
            Until(() => Shown is ArrangeView && Library.Email == email && Library.IsUserLoggedIn);
        }

        // Arrange's Insert from library opens the library page
        protected static BrowserViewModel OpenLibrary()
        {
            Main(() => Arrange.InsertFromLibraryCommand.Execute(null));
            Until(() => Shown is BrowserView view && ((BrowserViewModel)view.BindingContext).IsReady);
            return Main(() => (BrowserViewModel)Shown.BindingContext);
        }

        // the library's filter view, a filter chosen: the names it lists
        protected static string[] Filter(BrowserViewModel library, string filter)
        {
            Run(() => library.SetFilterViewCommand.ExecuteAsync(null));
            Main(() => library.SelectedFilter = filter);
            Run(() => library.SelectedFilterChangedCommand.ExecuteAsync(null));
            return Main(() => library.Items.Select(i => i.Name).ToArray());
        }
    }
}
