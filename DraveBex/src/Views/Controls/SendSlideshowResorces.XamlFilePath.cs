using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePath("Views\\Controls\\SendSlideshowResorces.xaml")]
    public partial class SendSlideshowResorces : global::Xamarin.Forms.ResourceDictionary {
        }
   }
