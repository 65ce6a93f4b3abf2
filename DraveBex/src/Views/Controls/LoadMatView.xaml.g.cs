#pragma warning disable 1591

namespace DraveBex.Views.Controls {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LoadMatView : global::Xamarin.Forms.ContentView {
        public LoadMatView() {
            InitializeComponent();
        }
    }
}
