/*
 * Page whose repeat button asks its view model to print again.
 */
using DraveBex.ViewModels.Send;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintingView : ContentPage
    {
        private readonly PrintingViewModel viewModel;

        public PrintingView()
        {
            InitializeComponent();
            // Must follow InitializeComponent so BindingContext holds the PrintingViewModel;
            // another type makes this cast throw.
            viewModel = (PrintingViewModel)BindingContext;
        }

        private void Repeat_Pressed(object sender, System.EventArgs e)
        {
            // The button handler only forwards to the view model.
            viewModel.RepeatPrint();
        }
    }
}
