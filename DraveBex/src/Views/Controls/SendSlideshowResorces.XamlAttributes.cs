using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls {
	using Xamarin.Forms;
	
	
	[Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\Controls\\SendSlideshowResorces.xaml")]
	[Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class SendSlideshowResorces : Xamarin.Forms.ResourceDictionary {
	}
}
