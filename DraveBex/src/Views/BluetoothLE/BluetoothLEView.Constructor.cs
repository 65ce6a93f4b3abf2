/*
 * Defines a XAML-compiled content page whose constructor only loads its markup layout.
 */
using DraveBex.ViewModels;
using BRADETO.XamarinFormsUtils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.BluetoothLE
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothLEView : ContentPage
    {
        public BluetoothLEView()
        {
            // Controls named in the XAML stay null until this call runs.
            InitializeComponent();
        }
    }
}
