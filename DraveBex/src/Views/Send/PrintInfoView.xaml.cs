/*
 * Code-behind for a Xamarin.Forms page that takes its view model from the XAML binding context and
 * hands the back button to it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    using ViewModels.Send;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintInfoView : ContentPage
    {
        readonly PrintInfoViewModel viewModel;

        public PrintInfoView()
        {
            this.InitializeComponent();

            // Must follow InitializeComponent, which sets BindingContext; a context of another
            // type makes the cast throw.
            this.viewModel = (PrintInfoViewModel)this.BindingContext;
        }

        async void Back_Pressed(System.Object sender, System.EventArgs e)
        {
            viewModel.BackToArrange();
        }
    }
}
