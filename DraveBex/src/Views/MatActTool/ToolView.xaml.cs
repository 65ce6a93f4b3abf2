/*
 * Page that reads its view model from the binding context and, on each appearance, selects the
 * tool it reports in ToolList.
 */
using DraveBex.ViewModels.MatActTool;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.MatActTool
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolView : ContentPage
    {
        private ToolViewModel _viewModel;

        public ToolView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which builds the page from XAML; the cast throws if
            // BindingContext is another type.
            _viewModel = (ToolViewModel)BindingContext;
        }

        protected override void OnAppearing()
        {
            ToolList.SelectedItem = _viewModel.GetToolType();
            base.OnAppearing();
        }
    }
}
