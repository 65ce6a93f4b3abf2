/*
 * Code-behind that turns arrow press and release events into "ArrowPressed" messages and nudge
 * calls on the bound view model.
 */
using System;
using DraveBex.ViewModels.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetectMediaThicknessView : ContentView
	{
		public DetectMediaThicknessView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The sender's ClassId becomes the nudge argument; BindingContext must be a
		/// DetectMediaThicknessViewModel or the cast throws.
		/// </summary>
		void ArrowPressed(object sender, System.EventArgs e)
		{
			MessagingCenter.Send(this, "ArrowPressed", true);
			((DetectMediaThicknessViewModel)BindingContext).Nudge(((Element)sender).ClassId);
		}

		/// <summary>
		/// Release sends false and nudges "stop".
		/// </summary>
		void ArrowReleased(object sender, System.EventArgs e)
		{
			MessagingCenter.Send(this, "ArrowPressed", false);
			((DetectMediaThicknessViewModel)BindingContext).Nudge("stop");
		}
	}
}
