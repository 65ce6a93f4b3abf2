/*
 * Binds the color wheel, fill button, picker frame and hex label to view-model members by name,
 * resolved against the page's binding context.
 */
using ColorPicker;
using DraveBex.ViewModels.CameraTrace;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.CameraTrace
{
    public partial class CameraTraceView : ContentPage
    {
        void ApplyBindings ()
        {
            // Two-way, so turning the wheel writes TraceFillColor back.
            TraceFillColorWheel.SetBinding (ColorWheel.SelectedColorProperty, nameof (CameraTraceViewModel.TraceFillColor), BindingMode.TwoWay);
            FillColorButton.SetBinding (Button.CommandProperty, nameof (CameraTraceViewModel.ShowFillColorPopupCommand));
            // Two-way: hiding the frame also clears IsFillColorPopupVisible.
            ColorPickerFrame.SetBinding (IsVisibleProperty, nameof (CameraTraceViewModel.IsFillColorPopupVisible), BindingMode.TwoWay);
            TraceFillHexLabel.SetBinding (Label.TextProperty, nameof (CameraTraceViewModel.TraceFillColorHEX), BindingMode.TwoWay);
        }
    }
}
