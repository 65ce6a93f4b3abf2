/*
 * Code-behind for a compiled XAML view that derives from ConnectedView and only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BRADETO.XamarinFormsUtils;

namespace DraveBex.Views.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestSettingsView : ConnectedView
    {
        public TestSettingsView()
        {
            // Builds the elements declared in the paired XAML, so it must run before they are
            // used.
            InitializeComponent();
        }
    }
}
