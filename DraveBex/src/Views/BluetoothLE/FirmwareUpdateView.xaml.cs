/*
 * Page for a firmware update that lets the bound view model decide what the hardware back button
 * does.
 */
using DraveBex.ViewModels.BluetoothLE;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.BluetoothLE {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class FirmwareUpdateView : ContentPage {
    public FirmwareUpdateView() {
      InitializeComponent();
    }

    protected override bool OnBackButtonPressed() {
      // Returning true blocks the default back navigation; the cast throws unless BindingContext
      // is a FirmwareUpdateViewModel.
      return ((FirmwareUpdateViewModel)BindingContext).RequestCancellation();
    }
  }
}
