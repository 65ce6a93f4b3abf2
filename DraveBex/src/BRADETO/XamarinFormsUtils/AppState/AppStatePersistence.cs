/*
 * Snapshots the app's page tree into a JSON file and rebuilds it later. Save walks from MainPage,
 * recording each page's type, a bag of strings from its view model, bags from persistent view
 * models held by its views, and the child pages of navigation stacks or of a flyout and detail.
 * RestoreAsync first rebuilds every page from the saved types and installs them as MainPage, and
 * only then hands the bags back in the same walk order. Any failure while restoring deletes the
 * file and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.AppState
{
    /// <summary>
    /// Stores the page tree of the main page (navigation stacks, flyout and detail) with the bag of each
    /// page's view model in a JSON file, and rebuilds it from there. Pages are rebuilt by their
    /// parameterless constructors; a page that its parent's constructor already made is kept.
    /// </summary>
    public class AppStatePersistence : IAppStatePersistence
    {
        /// <summary>
        /// Set this before Save or RestoreAsync to use another file.
        /// </summary>
        public string FilePath { get; set; } = Path.Combine(FileSystem.AppDataDirectory, "appstate.json");

        public async Task Save()
        {
            var root = Application.Current?.MainPage;
            if (root == null)
                return;
            // With no main page nothing is written, and any earlier file stays as it is.
            var state = await SavePageAsync(root, null);
            // The folder is created first in case it does not exist yet; WriteAllText replaces any
            // earlier snapshot.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(state));
        }

        public async Task<bool> RestoreAsync()
        {
            if (!File.Exists(FilePath))
                return false;
            try
            {
                var state = JsonSerializer.Deserialize<PageState>(File.ReadAllText(FilePath));
                var page = await BuildPageAsync(state, null);
                Application.Current.MainPage = page;
                await RestoreBagsAsync(state, page);
                return true;
            }
            catch (Exception)
            {
                // State of another version, or a view model that refused it: start afresh.
                Reset();
                // After Reset, later calls find no file and also return false.
                return false;
            }
        }

        public void Reset()
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }

        /// <summary>
        /// The saved form of one page: Type is an assembly-qualified name loaded back with
        /// Type.GetType, Bag stays null when this page did not save a view model, Parts holds its
        /// views' bags in FindParts order, and Stack or Flyout and Detail hold the child pages.
        /// </summary>
        public class PageState
        {
            public string Type { get; set; }
            public Dictionary<string, string> Bag { get; set; }
            public List<Dictionary<string, string>> Parts { get; set; } = new List<Dictionary<string, string>>();
            public List<PageState> Stack { get; set; } = new List<PageState>();
            public PageState Flyout { get; set; }
            public PageState Detail { get; set; }
        }

        // A page inside another shares its binding context unless it has its own; only the owner saves it.
        private static async Task<PageState> SavePageAsync(Page page, object parentContext)
        {
            var state = new PageState { Type = page.GetType().AssemblyQualifiedName };
            // A view model is saved only by the highest page in the walk that carries it, so a
            // child sharing its parent's context object gets no Bag. An IPersistentViewModel is
            // asked directly; any other object is saved only if it has a public DefaultSave taking
            // the dictionary, after which an optional Save adds to the same bag.
            if (page.BindingContext is IPersistentViewModel viewModel && viewModel != parentContext)
            {
                state.Bag = new Dictionary<string, string>();
                await viewModel.Save(state.Bag);
            }
            else if (Default(page.BindingContext, "DefaultSave") is MethodInfo defaultSave && page.BindingContext != parentContext)
            {
                state.Bag = new Dictionary<string, string>();
                defaultSave.Invoke(page.BindingContext, new object[] { state.Bag });
                Default(page.BindingContext, "Save")?.Invoke(page.BindingContext, new object[] { state.Bag });
            }
            foreach (var part in FindParts(page))
            {
                var bag = new Dictionary<string, string>();
                await part.Save(bag);
                state.Parts.Add(bag);
            }
            if (page is NavigationPage navigationPage)
            {
                // The stack is kept in order from root to top, so entry 0 is the root on restore.
                foreach (var child in navigationPage.Navigation.NavigationStack)
                    state.Stack.Add(await SavePageAsync(child, page.BindingContext));
            }
            else if (page is FlyoutPage flyoutPage)
            {
                state.Flyout = await SavePageAsync(flyoutPage.Flyout, page.BindingContext);
                state.Detail = await SavePageAsync(flyoutPage.Detail, page.BindingContext);
            }
            return state;
        }

        private static async Task<Page> BuildPageAsync(PageState state, Page existing)
        {
            // A type that cannot be loaded throws here and ends the restore in the catch. A new
            // page comes from the parameterless constructor unless the parent already made one of
            // the same type.
            var type = System.Type.GetType(state.Type, true);
            var page = existing != null && existing.GetType() == type ? existing : (Page)Activator.CreateInstance(type);
            if (page is NavigationPage navigationPage && state.Stack.Count > 0)
            {
                // A NavigationPage made by its own constructor may already hold a root, which is
                // offered for reuse when the saved root has the same type.
                var existingRoot = navigationPage.Navigation.NavigationStack.FirstOrDefault();
                var root = await BuildPageAsync(state.Stack[0], existingRoot);
                // An empty navigation page gets the rebuilt root pushed without animation; if the
                // existing root was not reused, a new NavigationPage is built around the new root
                // and returned in place of the constructed one.
                if (existingRoot == null)
                    await navigationPage.PushAsync(root, false);
                else if (root != existingRoot)
                    navigationPage = new NavigationPage(root);
                // Every saved page above the root is built fresh and pushed in order.
                foreach (var child in state.Stack.Skip(1))
                    await navigationPage.PushAsync(await BuildPageAsync(child, null), false);
                page = navigationPage;
            }
            else if (page is FlyoutPage flyoutPage)
            {
                // The flyout and detail set by the FlyoutPage's constructor are offered for reuse
                // and replaced when their types differ.
                flyoutPage.Flyout = await BuildPageAsync(state.Flyout, flyoutPage.Flyout);
                flyoutPage.Detail = await BuildPageAsync(state.Detail, flyoutPage.Detail);
            }
            return page;
        }

        private static async Task RestoreBagsAsync(PageState state, Page page)
        {
            // A bag goes back the way it came out: to IPersistentViewModel.RestoreAsync, or to
            // DefaultRestoreAsync and then an optional RestoreAsync, each awaited as a Task.
            if (state.Bag != null && page.BindingContext is IPersistentViewModel viewModel)
                await viewModel.RestoreAsync(state.Bag);
            else if (state.Bag != null && Default(page.BindingContext, "DefaultRestoreAsync") is MethodInfo defaultRestore)
            {
                await (Task)defaultRestore.Invoke(page.BindingContext, new object[] { state.Bag });
                if (Default(page.BindingContext, "RestoreAsync") is MethodInfo restore)
                    await (Task)restore.Invoke(page.BindingContext, new object[] { state.Bag });
            }
            // Parts are paired with saved bags by position; Zip stops at the shorter list, so
            // extra parts or extra bags are skipped.
            foreach (var (part, bag) in FindParts(page).Zip(state.Parts))
                await part.RestoreAsync(bag);
            if (page is NavigationPage navigationPage)
            {
                // The stack is copied to a list first, and its pages are paired with saved states
                // by position.
                foreach (var (child, childState) in navigationPage.Navigation.NavigationStack.ToList().Zip(state.Stack))
                    await RestoreBagsAsync(childState, child);
            }
            else if (page is FlyoutPage flyoutPage)
            {
                await RestoreBagsAsync(state.Flyout, flyoutPage.Flyout);
                await RestoreBagsAsync(state.Detail, flyoutPage.Detail);
            }
        }

        // Any other view model keeps the parameter of its InitializeAsync through its DefaultSave and DefaultRestoreAsync,
        // and what it keeps besides through its own Save and RestoreAsync where it has them.
        private static MethodInfo Default(object viewModel, string name) =>
            viewModel?.GetType().GetMethod(name, new[] { typeof(IDictionary<string, string>) });

        // Persistent view models held by bindable properties of the page's views (not of pages inside it).
        private static List<IPersistentViewModel> FindParts(Page page)
        {
            var parts = new List<IPersistentViewModel>();
            void Walk(Element element)
            {
                // Takes the public static BindableProperty fields of the element's type and its
                // base types whose return type can hold a persistent view model, and reads each
                // one from the element.
                foreach (var property in element.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                    .Where(f => f.FieldType == typeof(BindableProperty)).Select(f => (BindableProperty)f.GetValue(null))
                    .Where(p => typeof(IPersistentViewModel).IsAssignableFrom(p.ReturnType)))
                {
                    // A part equal to the page's own view model, or already found, is skipped, so
                    // each one is saved once per page.
                    if (element.GetValue(property) is IPersistentViewModel part && part != page.BindingContext && !parts.Contains(part))
                        parts.Add(part);
                }
                // The walk goes depth first through logical children but does not enter pages,
                // since those save their own parts; the resulting order is the one
                // RestoreBagsAsync pairs with the saved bags.
                foreach (var child in ((IElementController)element).LogicalChildren)
                {
                    if (!(child is Page))
                        Walk(child);
                }
            }
            Walk(page);
            return parts;
        }
    }
}
