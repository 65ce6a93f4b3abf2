/*
 * Code-behind for an intro page's Google Fonts consent dialog: taps outside the dialog shake it,
 * and its buttons store the choice and the remember checkbox in the page's view model and hide the
 * popup.
 */
namespace DraveBex.Views.Intro
{
    using System;
    using DraveBex.Resources.Animations;
    using DraveBex.ViewModels.Intro;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroView : ContentPage
    {
        private readonly IntroViewModel viewModel;

        public IntroView()
        {
            this.InitializeComponent();
            // Read after InitializeComponent so a BindingContext set in XAML exists; any other
            // type throws InvalidCastException.
            this.viewModel = (IntroViewModel)this.BindingContext;
        }

        private void OnTappedOutsideGoogleFontsConsentDialog(object sender, EventArgs e)
        {
            // Taps on the frame itself do nothing.
            if (sender != this.GoogleFontsConsentDialogFrame)
            {
                LayoutAnimations.ShakeAnimation(this.GoogleFontsConsentDialogFrame, e);
            }
        }

        private void GoogleFontsConsentDialogButton_Clicked(object sender, EventArgs e)
        {
            // Any ClassId other than "Accept" counts as declining.
            var googleFontsGranted = ((Button)sender).ClassId.Equals("Accept");
            this.viewModel.UseGoogleFonts = googleFontsGranted;
            this.viewModel.ShowGoogleFontsConsentPopup = false;
            this.viewModel.RememberFontsConsent = this.Remember.IsChecked;
        }

        private void DoNothing(object sender, EventArgs e)
        {
        }
    }
}
