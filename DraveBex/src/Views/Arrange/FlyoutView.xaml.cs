/*
 * Routes each selection in the flyout menu either to a popup or to the view model's menu command,
 * then closes the flyout and clears the selection.
 */
using DraveBex.Views.Intro;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Arrange;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FlyoutView : FlyoutPage
{
    public FlyoutView()
    {
        InitializeComponent();
        MasterPage.ListView.ItemSelected += MenuItemsListView_ItemSelected;
        // The navigation bar is shown only on iOS with a major version of 18 or higher.
        NavigationPage.SetHasNavigationBar(this, (Device.RuntimePlatform == Device.iOS) && DeviceInfo.Version.Major >= 18);
    }

    private void MenuItemsListView_ItemSelected(object? sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is not null)
        {
            // Assumes every menu item is a LibraryMenuItem and the binding context is a
            // FlyoutViewModel.
            if (((Models.LibraryMenuItem)e.SelectedItem).Id == "DefaultMachine")
                Navigation.ShowPopup(new ChoosePopupView());
            else
                ((ViewModels.Arrange.FlyoutViewModel)BindingContext).RunMenuCommandAsync(e.SelectedItem);

            IsPresented = false;
            // Clearing the selection lets the same item be chosen again and raises this handler
            // with null, which the check above ignores.
            MasterPage.ListView.SelectedItem = null;
        }
    }
}
