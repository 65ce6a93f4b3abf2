/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using DraveBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Intro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverView : ContentPage
    {
        public OverView()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
