/*
 * Backs a Xamarin.Forms page whose layout comes from compiled XAML, adding no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Send
{
    [SuppressMessage("ReSharper", "UnknownXmlNamespace")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkingTestView : ContentPage
    {
        public WorkingTestView()
        {
            // Builds the controls declared in the XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
