/*
 * Page code-behind: pressing the enabled send button asks the bound view model to send the email.
 */
using DraveBex.ViewModels.Login;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Login
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPasswordView : ContentPage
	{
		public ForgotPasswordView()
		{
			InitializeComponent();
		}

		private async void SendButton_Pressed(object sender, EventArgs e)
		{
			// Presses while disabled are ignored; BindingContext must be a
			// ForgotPasswordViewModel, or the as-cast yields null.
			if (SendButton.IsEnabled)
				await (BindingContext as ForgotPasswordViewModel).SendEmailAsync();

		}
	}
}
