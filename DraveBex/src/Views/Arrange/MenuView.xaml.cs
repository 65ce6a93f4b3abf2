/*
 * Loads the menu page from XAML, exposes its list control through a public field, and fills the
 * XAML-declared view model with menu items from the page resources.
 */
using DraveBex.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Arrange
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuView : ContentPage
    {
        private ViewModels.Arrange.MenuViewModel viewModel;

        public ListView ListView;

        public MenuView()
        {
            InitializeComponent();

            // This must follow InitializeComponent, since the XAML sets BindingContext.
            viewModel = (ViewModels.Arrange.MenuViewModel)BindingContext;

            ListView = MenuItemsListView;

            // The "MenuItems" resource also comes from the XAML load.
            viewModel.MenuItems = (IEnumerable<LibraryMenuItem>)Resources["MenuItems"];
        }
    }
}
