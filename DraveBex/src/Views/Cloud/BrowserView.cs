using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraveBex.ViewModels.Cloud;
using DraveBex.ViewModels;
using BRADETO.XamarinFormsUtils.Utils;

namespace DraveBex.Views.Cloud {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserView : ContentPage {
    }
}
