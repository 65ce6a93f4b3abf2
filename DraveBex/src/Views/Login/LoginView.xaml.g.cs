using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADETO.XamarinFormsUtils.Localization;


namespace DraveBex.Views.Login {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LoginView : global::Xamarin.Forms.ContentPage {
        
        public LoginView() {
            this.InitializeComponent();
            double WindowWidth = Application.Current.MainPage.Width;
            double WindowHeight = Application.Current.MainPage.Height;
            if (WindowWidth < 400 && WindowHeight < 700)
            {
                this.Logo.WidthRequest = DeviceInfo.Idiom == DeviceIdiom.Phone ? WindowWidth * 0.4 : WindowWidth * 0.5;
                this.Logo.HeightRequest = WindowHeight * 0.20;
                this.Logo.Margin = new Thickness(0, 15, 0, 15);
            }
        }

        public async void LoginButtonClicked(object sender, EventArgs args)
        {
            if (this.Signin.IsEnabled)
            {
                await (this.BindingContext as ViewModels.Login.LoginViewModel).LoginAsync();
            }
        }

        private async void ForgotPassword_Pressed(object sender, EventArgs e)
        {
            await (this.BindingContext as ViewModels.Login.LoginViewModel).GoToForgotPasswordAsync();
        }
		
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            ImageButton imageButton = sender as ImageButton;
            if (this.Password.IsPassword)
            {
                imageButton.Source = ImageSource.FromFile("ShowPass.png");
                this.Password.IsPassword = false;
            }    
            else
            {
                imageButton.Source = ImageSource.FromFile("HidePass.png");
                this.Password.IsPassword = true;
            }                             
        }
    }
}
