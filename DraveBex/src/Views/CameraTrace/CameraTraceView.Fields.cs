using ColorPicker;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace DraveBex.Views.CameraTrace
{
    // The named elements that CameraTraceView.Layout.cs builds in code (there is no .xaml to generate them).
    public partial class CameraTraceView
    {
        private SKCanvasView CameraTraceGraphicsView;
        private ImageButton UseImageBackgroundButton;
        private Button FillColorButton;
        private Frame ColorPickerFrame;
        private ColorWheel TraceFillColorWheel;
        private Frame TraceFillHexFrame;
        private Label TraceFillHexLabel;
    }
}
