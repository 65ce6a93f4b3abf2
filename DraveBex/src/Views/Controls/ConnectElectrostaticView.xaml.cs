/*
 * Code-behind for a Xamarin.Forms view whose layout is XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectElectrostaticView : ContentView
    {
        public ConnectElectrostaticView()
        {
            // Builds the XAML-defined content; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
