/*
 * A Grid-based control whose layout comes from compiled XAML markup.
 */
namespace DraveBex.Views.Controls
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CutButton : Grid
    {
        public CutButton()
        {
            // Builds the markup's child elements; named elements are unset until this runs.
            this.InitializeComponent();
        }

        private void Button_Toggled(object sender, ToggledEventArgs e)
        {
        }
    }
}
