using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using DraveBex.Models;
using DraveBex.ViewModels;
using DraveBex.ViewModels.Arrange;
using DraveBex.ViewModels.Cloud;
using DraveBex.ViewModels.Login;
using DraveBex.Views.Arrange;
using DraveBex.Views.Cloud;
using DraveBex.Views.Login;
using SkiaSharp;
using ValdaNex;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    // A design bought in the store, from the start: the buyer opens it from the library and its shapes reach Arrange's scene.
    public class StoreDesignTests : AppRun
    {
        private const string Password = "secret1";
        private readonly string email = $"store{Guid.NewGuid():N}@example.com";

        public StoreDesignTests()
        {
            File.Delete(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "appstate.json"));
            UserDialogs.ConfirmAnswer = true;
            var (_, reply) = Cloud.Service.Handle(new CloudRequest("create_user", new CoudRequestMethodParameters { Email = email, Password = Password }
                .Add("name", "Bea").Add("news", false)).ToString(), Cloud.Url);
            Assert.True((bool)reply["success"]);
        }

        private static ICloudLibrary Library => ViewModelLocator.Resolve<ICloud>().CurrentLibrary;

        private static Page Shown => Front(Application.Current.MainPage);

        private static Page Front(Page page) => page is NavigationPage nav ? Front(nav.CurrentPage) : page is FlyoutPage flyout ? Front(flyout.Detail) : page;

        private static ArrangeViewModel Arrange => (ArrangeViewModel)((ArrangeView)Shown).BindingContext;

        private static void Run(Func<System.Threading.Tasks.Task> action) => Assert.True(Main(action).Wait(20000), "timed out");

        private static void SelectMenu(params string[] ids) => Main(() =>
        {
            var menu = ((MenuView)((FlyoutView)((NavigationPage)Application.Current.MainPage).RootPage).Flyout).ListView;
            menu.SelectedItem = menu.ItemsSource.Cast<LibraryMenuItem>().First(i => ids.Contains(i.Id));
        });

        // the other tests of the run start with no one signed in
        public override void Dispose()
        {
            try
            {
                if (Main(() => Library.IsUserLoggedIn))
                {
                    SelectMenu("SwitchUser");
                    Until(() => Shown is SwitchUserView);
                    Main(() => ((SwitchUserViewModel)Shown.BindingContext).LoginAsUserCommand.Execute(""));
                    Until(() => !Library.IsUserLoggedIn);
                }
            }
            finally
            {
                base.Dispose();
            }
        }

        [Fact]
        public void PurchasedDesign_OpensFromTheLibraryIntoTheScene()
        {
            Assert.True(new HttpClient().PostAsync($"{Cloud.Url}/admin/purchase?email={Uri.EscapeDataString(email)}&design=1001", null).Result.IsSuccessStatusCode);

            // from the start to Arrange, signed in through the menu and the login page
            LaunchToArrange();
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
            Main(() => DraveBex.App.mainscene.Reset());

            // Insert from library, the Purchased filter, the design opened
            Main(() => Arrange.InsertFromLibraryCommand.Execute(null));
            Until(() => Shown is BrowserView view && ((BrowserViewModel)view.BindingContext).IsReady);
            var library = Main(() => (BrowserViewModel)Shown.BindingContext);
            Run(() => library.SetFilterViewCommand.ExecuteAsync(null));
            Main(() => library.SelectedFilter = "PurchasedDesigns");
            Run(() => library.SelectedFilterChangedCommand.ExecuteAsync(null));
            var item = Main(() => library.Items.Single());
            Assert.Equal("flower_card.studio3", item.Name);
            Run(() => library.Open(item));

            Until(() => Shown is ArrangeView && !Arrange.IsMergingFiles && DraveBex.App.mainscene.Shapes.Children.Count == 1);
            Assert.Equal(new SKRect(10, 10, 40, 40), Main(() => DraveBex.App.mainscene.Shapes.Children[0].Path.Path.Bounds));
            Assert.NotNull(Main(() => ViewModelLocator.Resolve<ICloud>().Cache.Designs.GetAsync("1001")).Result);
        }
    }
}
