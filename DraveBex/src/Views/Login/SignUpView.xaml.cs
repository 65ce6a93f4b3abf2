/*
 * Code-behind for a sign-up page. The constructor shrinks the logo on small screens. One click
 * handler toggles password masking for both password entries, choosing the entry by the button's
 * ClassId. On each text change it compares the two passwords, showing a mismatch error and
 * enabling or disabling the sign-up button. Completing the confirm field calls Submit on
 * submitButton.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TextChangedEventArgs = Xamarin.Forms.TextChangedEventArgs;

namespace DraveBex.Views.Login
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SignUpView : ContentPage
  {
    public SignUpView()
    {
      this.InitializeComponent();

      // Reads the main page size, so Application.Current.MainPage must already be set and
      // measured; on a 360x640 phone the logo becomes 144 wide and 128 high.
      double width = Application.Current.MainPage.Width;
      double height = Application.Current.MainPage.Height;

      if(width < 400 && height < 700)
      {
        Logo.WidthRequest = DeviceInfo.Idiom == DeviceIdiom.Phone ? width * 0.4 : width * 0.3;
        Logo.HeightRequest = height * 0.2;
        Logo.Margin = new Thickness(0, 15);
      }
    }
    private void ConfirmPassword_Completed(object sender, EventArgs e)
    {
      submitButton.Submit();
    }
    private void ImageButton_Clicked(object sender, EventArgs e)
    {
      if(sender is ImageButton imageButton)
      {
        ShowHidePass(imageButton);
      }
    }
    private void ShowHidePass(ImageButton imageButton)
    {
      // Any ClassId other than these two leaves everything unchanged.
      switch(imageButton.ClassId)
      {
        case "PassImage":
          if(Password.IsPassword)
          {
            imageButton.Source = ImageSource.FromFile("ShowPass.png");
            Password.IsPassword = false;
          }
          else
          {
            imageButton.Source = ImageSource.FromFile("HidePass.png");
            Password.IsPassword = true;
          }
          break;
        case "ConfirmPassImage":
          if(ConfirmPassword.IsPassword)
          {
            imageButton.Source = ImageSource.FromFile("ShowPass.png");
            ConfirmPassword.IsPassword = false;
          }
          else
          {
            imageButton.Source = ImageSource.FromFile("HidePass.png");
            ConfirmPassword.IsPassword = true;
          }
          break;
      }
    }
    private void PasswordText_Changed(object sender, TextChangedEventArgs e)
    {
      // string.Equals treats two null texts as equal, so two untouched fields count as matching.
      if(string.Equals(Password.Text, ConfirmPassword.Text))
      {
        ConfirmPasswordValidatorError.IsVisible = false;
        // Only this branch sets the validators to valid; a mismatch leaves their state unchanged.
        PasswordValidator.IsValid = true;
        ConfirmPasswordValidator.IsValid = true;
        SignUpButton.IsEnabled = true;
      }
      else
      {
        ConfirmPasswordValidatorError.IsVisible = true;
        SignUpButton.IsEnabled = false;
      }
    }
  }
}
