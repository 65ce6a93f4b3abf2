/*
 * Runs the app through a simulated Android host that launches it, pauses and resumes it, and
 * reports the pages it has shown. The constructor starts Forms, keeps Device's platform services
 * and info so Dispose can put them back, and deletes the state file so each test starts without
 * saved state. Until polls a condition on the app's main thread every 20 ms for up to 20 seconds.
 * The second test walks from the intro to the terms page, checks that pause writes the state file
 * and resume deletes it, then starts a fresh host and expects the page stack and the scene to come
 * back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DraveBex.DroidHost;
using DraveBex.Models;
using DraveBex.Views.Arrange;
using DraveBex.Views.Intro;
using DraveBex.Views.Login;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static App.Tests.SceneTestShapes;
using Lang = DraveBex.Resources.Translator;

namespace App.Tests
{
    // The start as Android makes it: examples/DroidHost drives MainActivity through its life cycle.
    [Collection("Forms")]
    public class StartTests : IDisposable
    {
        private readonly IPlatformServices services;
        private readonly DeviceInfo info;
        /// <summary>
        /// Pause writes the saved app state to this file in the Essentials app data directory, and
        /// the tests watch for it there.
        /// </summary>
        private readonly string statePath = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "appstate.json");

        public StartTests()
        {
            FormsPlatform.Init();
            services = Device.PlatformServices;
            info = Device.Info;
            // An earlier test can leave this file behind, and it would then satisfy the
            // File.Exists waits too early.
            File.Delete(statePath);
        }

        // The other tests of the collection run on FormsPlatform's services again.
        public void Dispose()
        {
            Device.PlatformServices = services;
            Device.Info = info;
            DependencyService.Register<ISystemResourcesProvider, FormsPlatform.SystemResources>();
        }

        // Waits for the app, looking from its main thread; a crash of the app fails at once.
        private static void Until(Func<bool> done)
        {
            // Each pass runs done on the main thread and adds 20 to waited, so about 1000 tries
            // pass before the 20000 check fails.
            for (var waited = 0; !AndroidSystem.OnMain(done); waited += 20)
            {
                Assert.True(waited < 20000, "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void HostShowsSplashThenIntro()
        {
            var system = new AndroidSystem(TextWriter.Null);
            system.Launch();
            Until(() => system.Shown.Last() is IntroView);
            // Assert.Collection needs exactly two pages in this order, so any extra page shown in
            // between fails the test.
            Assert.Collection(system.Shown, p => Assert.IsType<SplashView>(p), p => Assert.IsType<IntroView>(p));
        }

        [Fact]
        public void PauseSavesStackViewModelsAndSceneNewStartRestoresThemResumeResets()
        {
            var system = new AndroidSystem(TextWriter.Null);
            system.Launch();
            Until(() => system.Shown.Last() is IntroView);
            // OnMain takes a Func<bool>, so actions that only act return true.
            AndroidSystem.OnMain(() => { ((IButtonController)system.Shown.Last().FindByName<Button>("Skip")).SendClicked(); return true; });
            Until(() => system.Shown.Last() is ArrangeView);
            // A single known rectangle lets the restored scene be recognised later by a child
            // count of exactly one.
            AndroidSystem.OnMain(() => { DraveBex.App.mainscene.Reset(); DraveBex.App.mainscene.Shapes.AddChild(Rect(10, 10, 30, 30)); return true; });
            AndroidSystem.OnMain(() =>
            {
                // The menu is reached through the navigation page's root FlyoutView, whose flyout
                // is a MenuView.
                var menu = ((MenuView)((FlyoutView)((NavigationPage)Application.Current.MainPage).RootPage).Flyout).ListView;
                // Single throws unless exactly one menu item has the TermsOfUse id.
                menu.SelectedItem = menu.ItemsSource.Cast<LibraryMenuItem>().Single(i => i.Id == "TermsOfUse");
                return true;
            });
            Until(() => system.Shown.Last() is HtmlView);

            system.Pause();
            Until(() => File.Exists(statePath));
            system.Resume();
            // Resume deletes the saved state, so the second pause below must write it again before
            // it can be read.
            Assert.False(File.Exists(statePath));
            system.Pause();
            Until(() => File.Exists(statePath));
            var saved = File.ReadAllText(statePath);
            // The login flag is stored as the string "False", not as a JSON boolean.
            Assert.Contains("\"IsUserLoggedIn\":\"False\"", saved);
            Assert.Contains("\"file\":", saved);

            // The process dies in the background; a new one starts with an empty scene.
            AndroidSystem.OnMain(() => { DraveBex.App.mainscene.Reset(); return true; });
            var again = new AndroidSystem(TextWriter.Null);
            again.Launch();
            // Both conditions are checked together, since the page and the scene's shapes may be
            // restored at different moments.
            Until(() => again.Shown.Last() is HtmlView && DraveBex.App.mainscene.Shapes.Children.Count == 1);
            Assert.IsType<SplashView>(again.Shown[0]);
            var root = AndroidSystem.OnMain(() => ((NavigationPage)Application.Current.MainPage).RootPage);
            Assert.IsType<FlyoutView>(root);
            var terms = (HtmlView)again.Shown.Last();
            Assert.Equal(Lang.GetString("TermsTitle"), AndroidSystem.OnMain(() => terms.Title));
            // The terms page shows its text through a single WebView whose source is an
            // HtmlWebViewSource.
            Assert.Equal(Lang.GetString("TermsHtml"), AndroidSystem.OnMain(() => ((HtmlWebViewSource)terms.Descendants().OfType<WebView>().Single().Source).Html));
        }
    }
}
