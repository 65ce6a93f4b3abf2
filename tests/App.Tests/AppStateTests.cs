/*
 * Checks that AppStatePersistence saves the navigation stack and the persistent view models to a
 * JSON file, and rebuilds them under a new Application. Each test builds pages on
 * Application.Current, saves them to a file in a random temp folder, swaps in a new Application,
 * and restores from the same path. The nested types give the persistence three things to find: a
 * page whose binding context is persistent, a view that exposes its own state through a bindable
 * property, and a flyout whose constructor already builds its menu and detail. A file naming a
 * type that can't be built makes RestoreAsync return false and removes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BRADETO.XamarinFormsUtils.AppState;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    [Collection("Forms")]
    public class AppStateTests
    {
        /// <summary>
        /// Save writes only the "note" key, and RestoreAsync reads it back by indexer. Restores
        /// counts restore calls, so a test can check that a view model was restored exactly once.
        /// </summary>
        public class NoteViewModel : IPersistentViewModel
        {
            public string Note { get; set; }
            public int Restores { get; private set; }

            public Task Save(IDictionary<string, string> bag)
            {
                bag.Add("note", Note);
                return Task.CompletedTask;
            }

            public Task RestoreAsync(IDictionary<string, string> bag)
            {
                Restores++;
                Note = bag["note"];
                return Task.CompletedTask;
            }
        }

        // A view that hands its own persistent state out through a bindable property, as the scene view does.
        public class SceneView : ContentView
        {
            /// <summary>
            /// With OneWayToSource, the value the constructor sets flows out to any bound source
            /// instead of being replaced by one. The default stays null until the constructor runs.
            /// </summary>
            public static readonly BindableProperty StateProperty = BindableProperty.Create(
                nameof(State), typeof(IPersistentViewModel), typeof(SceneView), null, BindingMode.OneWayToSource);

            public SceneView() => State = new NoteViewModel();

            public IPersistentViewModel State { get => (IPersistentViewModel)GetValue(StateProperty); set => SetValue(StateProperty, value); }
        }

        public class HomePage : ContentPage { }

        public class NotePage : ContentPage
        {
            public NotePage()
            {
                BindingContext = new NoteViewModel();
                Content = new StackLayout { Children = { new SceneView() } };
            }

            public NoteViewModel ViewModel => (NoteViewModel)BindingContext;
            /// <summary>
            /// Only works while Content is a StackLayout whose first child is a SceneView; any
            /// other layout fails the casts.
            /// </summary>
            public NoteViewModel Scene => (NoteViewModel)((SceneView)((StackLayout)Content).Children[0]).State;
        }

        // Like the app's flyout: its constructor makes the menu and a navigation page for the detail.
        public class MainFlyout : FlyoutPage
        {
            public MainFlyout()
            {
                BindingContext = new NoteViewModel();
                Flyout = new HomePage { Title = "Menu" };
                Detail = new NavigationPage(new HomePage());
            }
        }

        /// <summary>
        /// A random folder name per test instance keeps tests from sharing a file. The folder isn't
        /// created here, so the third test creates it before writing.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "appstate.json");

        /// <summary>
        /// A new Application per test keeps a MainPage set by an earlier test in the collection
        /// from leaking in.
        /// </summary>
        public AppStateTests()
        {
            FormsPlatform.Init();
            Application.Current = new Application();
        }

        [Fact]
        public async Task PageStackAndViewModelsComeBackAfterTheProcessDies()
        {
            var top = new NotePage();
            top.ViewModel.Note = "hello";
            top.Scene.Note = "scene";
            var navigation = new NavigationPage(new HomePage());
            Application.Current.MainPage = navigation;
            await navigation.PushAsync(top);
            await new AppStatePersistence { FilePath = path }.Save();

            // From here on only the file carries state, as it would after the process died.
            Application.Current = new Application();
            var persistence = new AppStatePersistence { FilePath = path };
            Assert.True(await persistence.RestoreAsync());

            var stack = ((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack;
            Assert.Equal(2, stack.Count);
            Assert.IsType<HomePage>(stack[0]);
            var restored = Assert.IsType<NotePage>(stack[1]);
            Assert.Equal("hello", restored.ViewModel.Note);
            Assert.Equal("scene", restored.Scene.Note);

            // After Reset there is nothing left to restore, so RestoreAsync returns false.
            persistence.Reset();
            Assert.False(await persistence.RestoreAsync());
        }

        [Fact]
        public async Task FlyoutKeepsItsOwnPagesAndGetsItsDetailStackBack()
        {
            var flyout = new MainFlyout();
            ((NoteViewModel)flyout.BindingContext).Note = "logged in";
            Application.Current.MainPage = new NavigationPage(flyout);
            var note = new NotePage();
            note.ViewModel.Note = "detail";
            await ((NavigationPage)flyout.Detail).PushAsync(note);
            await new AppStatePersistence { FilePath = path }.Save();

            Application.Current = new Application();
            Assert.True(await new AppStatePersistence { FilePath = path }.RestoreAsync());

            var restored = (MainFlyout)((NavigationPage)Application.Current.MainPage).CurrentPage;
            var viewModel = (NoteViewModel)restored.BindingContext;
            Assert.Equal("logged in", viewModel.Note);
            // A count of 1 shows that the flyout's view model received its saved bag once.
            Assert.Equal(1, viewModel.Restores);
            // The detail stack comes back inside the restored flyout's Detail, with HomePage first
            // and the saved NotePage second.
            var detail = ((NavigationPage)restored.Detail).Navigation.NavigationStack;
            Assert.IsType<HomePage>(detail[0]);
            Assert.Equal("detail", Assert.IsType<NotePage>(detail[1]).ViewModel.Note);
        }

        [Fact]
        public async Task StateThatCannotBeRestoredIsDropped()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The JSON names a type App.Tests.NoSuchPage, which isn't defined in this file, so the
            // restore can't build the page.
            File.WriteAllText(path, "{\"Type\":\"App.Tests.NoSuchPage, App.Tests\"}");
            var persistence = new AppStatePersistence { FilePath = path };

            Assert.False(await persistence.RestoreAsync());
            Assert.False(File.Exists(path));
        }
    }
}
