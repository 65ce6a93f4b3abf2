/*
 * Lists the view model's cut actions and, each time the page appears, selects the one GetCutAction
 * returns.
 */
using DraveBex.ViewModels.MatActTool;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.MatActTool
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActView : ContentPage
    {
        ActViewModel viewModel;
        public ActView()
        {
            InitializeComponent();
            // InitializeComponent must run first so the XAML can set an ActViewModel as
            // BindingContext.
            viewModel = (ActViewModel)BindingContext;
            ActionList.ItemsSource = viewModel.CutActions;
        }

        protected override void OnAppearing()
        {
            ActionList.SelectedItem = viewModel.GetCutAction();
            base.OnAppearing();
        }
    }
}
