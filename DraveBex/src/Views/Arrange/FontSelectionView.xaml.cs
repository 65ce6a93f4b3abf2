/*
 * Code-behind for a compiled XAML page that keeps its binding context as a typed view model and
 * hosts two button handlers.
 */
using DraveBex.ViewModels.Arrange;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Arrange
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FontSelectionView : ContentPage
    {
        private FontSelectionViewModel _viewModel;

        public FontSelectionView()
        {
            InitializeComponent();

            // Must run after InitializeComponent, which loads the XAML; a null BindingContext
            // stays null, while another type throws InvalidCastException.
            _viewModel = (FontSelectionViewModel)BindingContext;
        }

        private void Install_Pressed(object sender, System.EventArgs e)
        {
        }

        private void Continue_Pressed(object sender, System.EventArgs e)
        {
        }
    }
}
