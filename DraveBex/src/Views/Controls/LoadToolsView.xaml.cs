/*
 * Code-behind for a Xamarin.Forms content view whose layout is compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoadToolsView : ContentView
	{
		public LoadToolsView()
		{
			// Builds the XAML-declared content before the view is used.
			InitializeComponent();
		}
	}
}
